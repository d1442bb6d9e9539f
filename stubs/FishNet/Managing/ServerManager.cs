// Stand-in for FishNet's ServerManager: the server of this process, its clients and its spawned objects.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FishNet.Managing.Server
{
    public class ServerManager
    {
        readonly NetworkManager networkManager;
        internal readonly SortedDictionary<int, NetworkObject> spawned = new SortedDictionary<int, NetworkObject>();
        int nextObjectId;
        int nextClientId;

        public Dictionary<int, NetworkConnection> Clients { get; } = new Dictionary<int, NetworkConnection>();
        public bool Started { get; private set; }
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        internal ServerManager(NetworkManager networkManager) { this.networkManager = networkManager; }

        public bool IsAnyServerStarted() => Started;

        /// <summary>
        /// Unlike FishNet, no transport is started: the server counts as started at once and spawns
        /// the loaded scene objects in this same call, then again on each later scene load.
        /// </summary>
        public bool StartConnection()
        {
            if (Started) return false;
            Started = true;
            SceneManager.sceneLoaded += SceneLoaded;
            SpawnSceneObjects();
            return true;
        }

        /// <summary>
        /// sendDisconnectMessage is ignored, unlike FishNet, where true tells clients before the
        /// server stops; here the process's own client is stopped directly and every spawned object
        /// is despawned, newest id first.
        /// </summary>
        public bool StopConnection(bool sendDisconnectMessage)
        {
            if (!Started) return false;
            networkManager.ClientManager.StopConnection();
            foreach (var nob in spawned.Values.Reverse().ToArray()) Despawn(nob);
            Started = false;
            SceneManager.sceneLoaded -= SceneLoaded;
            return true;
        }

        void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (Started && NetworkManager.first == networkManager) SpawnSceneObjects();
        }

        void SpawnSceneObjects()
        {
            foreach (var nob in UnityEngine.Object.FindObjectsByType<NetworkObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (nob.isSceneObject && nob.ParentNetworkObject == null) Spawn(nob, null);
        }

        internal void Spawn(NetworkObject nob, NetworkConnection owner)
        {
            if (!Started)
            {
                Debug.LogWarning($"Cannot spawn {nob?.name}: the server is not started.");
                return;
            }
            if (nob == null || nob.IsServerInitialized) return;
            if (!nob.gameObject.activeSelf) nob.gameObject.SetActive(true);
            var all = nob.GetComponentsInChildren<NetworkObject>(true).Where(n => !n.IsServerInitialized).ToArray();
            foreach (var n in all)
            {
                n.ObjectId = nextObjectId++;
                spawned[n.ObjectId] = n;
                n.Owner = owner;
                n.StartServer();
            }
            foreach (var conn in Clients.Values.ToArray())
                foreach (var n in all) n.SpawnServerFor(conn);
            if (networkManager.ClientManager.Started)
                foreach (var n in all) n.StartClient();
        }

        internal void Despawn(NetworkObject nob, bool destroying = false)
        {
            if (nob == null || !nob.IsServerInitialized) return;
            foreach (var n in nob.GetComponentsInChildren<NetworkObject>(true).Reverse())
            {
                if (!n.IsServerInitialized) continue;
                spawned.Remove(n.ObjectId);
                n.StopAll();
            }
            if (destroying) return;
            if (nob.isSceneObject) nob.gameObject.SetActive(false);
            else UnityEngine.Object.Destroy(nob.gameObject);
        }

        internal NetworkConnection AddLocalClient()
        {
            var conn = new NetworkConnection(nextClientId++, true) { IsActive = true };
            Clients[conn.ClientId] = conn;
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs(RemoteConnectionState.Started));
            return conn;
        }

        internal void SpawnAllFor(NetworkConnection conn)
        {
            var all = spawned.Values.ToArray();
            foreach (var n in all)
                if (conn.IsActive) n.SpawnServerFor(conn);
            foreach (var n in all)
                if (conn.IsActive && n.IsServerInitialized) n.StartClient();
        }

        internal void RemoveClient(NetworkConnection conn)
        {
            foreach (var n in spawned.Values.Reverse().ToArray()) n.StopClient();
            conn.IsActive = false;
            Clients.Remove(conn.ClientId);
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs(RemoteConnectionState.Stopped));
            foreach (var n in spawned.Values.ToArray())
                if (n.Owner == conn && n.ParentNetworkObject == null) Despawn(n);
        }
    }
}
