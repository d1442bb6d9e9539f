// Stand-in for FishNet's InstanceFinder: the managers of the first NetworkManager.
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Transporting;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager => NetworkManager.first;
        public static ServerManager ServerManager => NetworkManager?.ServerManager;
        public static ClientManager ClientManager => NetworkManager?.ClientManager;
        public static TransportManager TransportManager => NetworkManager?.TransportManager;
    }
}
