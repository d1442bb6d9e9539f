// Stand-in for FishNet's NetworkObject: spawn state and owner of an object, and the network callbacks of its NetworkBehaviours.
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing;
using UnityEngine;
using UnityEngine.StandIn;

namespace FishNet.Object
{
    public class NetworkObject : MonoBehaviour
    {
        internal bool isSceneObject;
        readonly HashSet<NetworkConnection> spawnedFor = new HashSet<NetworkConnection>();
        NetworkBehaviour[] behaviours;

        public int ObjectId { get; internal set; } = -1;
        /// <summary>
        /// Null here when unowned, unlike FishNet, whose Owner is never null and gives an empty
        /// connection with ClientId -1 instead.
        /// </summary>
        public NetworkConnection Owner { get; internal set; }
        public int OwnerId => Owner != null ? Owner.ClientId : -1;
        public bool IsServerInitialized { get; private set; }
        public bool IsClientInitialized { get; private set; }
        public NetworkManager NetworkManager => InstanceFinder.NetworkManager;
        public bool IsServerStarted => NetworkManager != null && NetworkManager.IsServerStarted;
        public bool IsClientStarted => NetworkManager != null && NetworkManager.IsClientStarted;
        public NetworkConnection LocalConnection => NetworkManager != null ? NetworkManager.ClientManager.Connection : Managing.Client.ClientManager.Empty;
        public bool IsOwner => IsClientInitialized && Owner != null && Owner.IsActive && Owner == LocalConnection;
        public bool IsController => IsOwner || (IsServerInitialized && Owner == null);

        internal NetworkObject ParentNetworkObject => transform.parent != null ? transform.parent.GetComponentInParent<NetworkObject>() : null;

        internal NetworkBehaviour[] Behaviours =>
            behaviours ??= GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.NetworkObject == this).ToArray();

        void Awake()
        {
            isSceneObject = Engine.isBuilding;
        }

        void OnDestroy()
        {
            if (IsServerInitialized && NetworkManager != null) NetworkManager.ServerManager.Despawn(this, true);
        }

        public void GiveOwnership(NetworkConnection newOwner) => GiveOwnership(newOwner, true);

        /// <summary>
        /// Ownership is set here even on an object that is not server-initialized, only without
        /// callbacks; FishNet gives ownership only from a started server.
        /// </summary>
        public void GiveOwnership(NetworkConnection newOwner, bool includeNested)
        {
            var targets = includeNested ? GetComponentsInChildren<NetworkObject>(true) : new[] { this };
            foreach (var n in targets)
            {
                var prev = n.Owner;
                if (prev == newOwner) continue;
                n.Owner = newOwner;
                if (!n.IsServerInitialized) continue;
                foreach (var b in n.Behaviours) b.OnOwnershipServer(prev);
                if (n.IsClientInitialized)
                    foreach (var b in n.Behaviours) b.OnOwnershipClient(prev);
            }
        }

        internal void StartServer()
        {
            IsServerInitialized = true;
            foreach (var b in Behaviours) b.BindSyncTypes();
            foreach (var b in Behaviours) b.OnStartNetwork();
            foreach (var b in Behaviours) b.OnStartServer();
            foreach (var b in Behaviours) b.OnOwnershipServer(null);
        }

        internal void SpawnServerFor(NetworkConnection conn)
        {
            if (!IsServerInitialized || !spawnedFor.Add(conn)) return;
            foreach (var b in Behaviours) b.OnSpawnServer(conn);
        }

        internal void StartClient()
        {
            if (IsClientInitialized) return;
            IsClientInitialized = true;
            foreach (var b in Behaviours) b.OnStartClient();
            foreach (var b in Behaviours) b.OnOwnershipClient(null);
            foreach (var b in Behaviours) b.InvokeSyncTypesOnStartClient();
        }

        internal void StopClient()
        {
            if (!IsClientInitialized) return;
            foreach (var b in Behaviours) b.OnStopClient();
            IsClientInitialized = false;
            spawnedFor.RemoveWhere(c => !c.IsActive || c == LocalConnection);
        }

        internal void StopAll()
        {
            StopClient();
            foreach (var b in Behaviours) b.OnStopServer();
            foreach (var b in Behaviours) b.OnStopNetwork();
            IsServerInitialized = false;
            spawnedFor.Clear();
            Owner = null;
            ObjectId = -1;
        }
    }
}
