// Stand-in for FishNet's ClientManager: the local client, which connects only to the server of this process.
using System;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Transporting;
using UnityEngine.StandIn;

namespace FishNet.Managing.Client
{
    public class ClientManager
    {
        internal static readonly NetworkConnection Empty = new NetworkConnection(-1, false);
        static readonly Dictionary<int, NetworkConnection> noClients = new Dictionary<int, NetworkConnection>();

        readonly NetworkManager networkManager;
        bool busy;

        public NetworkConnection Connection { get; private set; } = Empty;
        public bool Started { get; private set; }
        /// <summary>
        /// While started this returns the server's own dictionary, so changes there show here at
        /// once; FishNet's client keeps its own dictionary, filled from what the server sends.
        /// </summary>
        public Dictionary<int, NetworkConnection> Clients => Started ? networkManager.ServerManager.Clients : noClients;
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;

        internal ClientManager(NetworkManager networkManager) { this.networkManager = networkManager; }

        // The connection completes (Started, or Stopped with no server here) a few frames later, as a transport's handshake does.
        public bool StartConnection()
        {
            if (Started || busy) return false;
            busy = true;
            Raise(LocalConnectionState.Starting);
            connectFrame = UnityEngine.Time.frameCount + 3;
            Engine.onBeforeUpdate += Connect;
            return true;
        }

        int connectFrame;
        void Connect()
        {
            if (UnityEngine.Time.frameCount < connectFrame) return;
            Engine.onBeforeUpdate -= Connect;
            if (networkManager == null) return;
            var server = networkManager.ServerManager;
            if (!server.Started)
            {
                busy = false;
                Raise(LocalConnectionState.Stopped);
                return;
            }
            var conn = server.AddLocalClient();
            Connection = conn;
            Started = true;
            busy = false;
            Raise(LocalConnectionState.Started);
            if (Started && Connection == conn) server.SpawnAllFor(conn);
        }

        public bool StopConnection()
        {
            if (!Started || busy) return false;
            busy = true;
            Raise(LocalConnectionState.Stopping);
            networkManager.ServerManager.RemoveClient(Connection);
            Connection = Empty;
            Started = false;
            busy = false;
            Raise(LocalConnectionState.Stopped);
            return true;
        }

        void Raise(LocalConnectionState state) => OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(state));
    }
}
