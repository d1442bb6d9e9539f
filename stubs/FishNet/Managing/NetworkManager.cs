// Stand-in for FishNet's NetworkManager with its TransportManager: one per process, kept across scene loads.
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Transporting;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.StandIn;

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        internal static NetworkManager first;

        static NetworkManager() { Engine.onReset += () => first = null; }

        ServerManager serverManager;
        ClientManager clientManager;
        TransportManager transportManager;

        /// <summary>
        /// Managers here are plain objects made on first access; FishNet's are components on the
        /// NetworkManager's GameObject.
        /// </summary>
        public ServerManager ServerManager => serverManager ??= new ServerManager(this);
        public ClientManager ClientManager => clientManager ??= new ClientManager(this);
        public TransportManager TransportManager => transportManager ??= new TransportManager(this);

        public bool IsServerStarted => ServerManager.Started;
        public bool IsClientStarted => ClientManager.Started;

        void Awake()
        {
            if (first != null && first != this)
            {
                Destroy(gameObject);
                return;
            }
            first = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnDestroy()
        {
            if (first == this) first = null;
        }
    }
}

namespace FishNet.Managing.Transporting
{
    public class TransportManager
    {
        readonly NetworkManager networkManager;
        Transport transport;

        internal TransportManager(NetworkManager networkManager) { this.networkManager = networkManager; }

        /// <summary>
        /// With no transport component this gives null; FishNet adds a Tugboat transport instead.
        /// </summary>
        public Transport Transport
        {
            get
            {
                if (transport == null)
                    transport = networkManager.GetComponent<global::FishNet.Transporting.Multipass.Multipass>();
                if (transport == null)
                    transport = networkManager.GetComponent<Transport>();
                return transport;
            }
        }
    }
}
