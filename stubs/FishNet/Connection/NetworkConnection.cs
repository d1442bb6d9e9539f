// Stand-in for FishNet's NetworkConnection: a client's id and whether it is connected.
namespace FishNet.Connection
{
    public class NetworkConnection
    {
        public int ClientId { get; }
        public bool IsActive { get; internal set; }
        public bool IsLocalClient { get; }

        internal NetworkConnection(int clientId, bool isLocalClient)
        {
            ClientId = clientId;
            IsLocalClient = isLocalClient;
        }

        public override string ToString() => $"Id [{ClientId}] Address [{(IsLocalClient ? "Local" : "Remote")}]";
    }
}
