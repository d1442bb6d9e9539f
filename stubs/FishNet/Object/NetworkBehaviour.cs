// Stand-in for FishNet's NetworkBehaviour: network state of its NetworkObject, spawning, ownership and the network callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object.Synchronizing.Internal;
using UnityEngine;

namespace FishNet.Object
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        static readonly Dictionary<Type, FieldInfo[]> syncFields = new Dictionary<Type, FieldInfo[]>();

        NetworkObject networkObject;
        SyncBase[] syncTypes;

        public NetworkObject NetworkObject => networkObject != null ? networkObject : (networkObject = GetComponentInParent<NetworkObject>());
        public NetworkManager NetworkManager => InstanceFinder.NetworkManager;
        public int ObjectId => NetworkObject != null ? NetworkObject.ObjectId : -1;
        public NetworkConnection Owner => NetworkObject != null ? NetworkObject.Owner : null;
        public int OwnerId => NetworkObject != null ? NetworkObject.OwnerId : -1;
        public NetworkConnection LocalConnection => NetworkObject != null ? NetworkObject.LocalConnection : Managing.Client.ClientManager.Empty;
        public bool IsServerInitialized => NetworkObject != null && NetworkObject.IsServerInitialized;
        public bool IsClientInitialized => NetworkObject != null && NetworkObject.IsClientInitialized;
        public bool IsServerStarted => NetworkObject != null && NetworkObject.IsServerStarted;
        public bool IsClientStarted => NetworkObject != null && NetworkObject.IsClientStarted;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsController => NetworkObject != null && NetworkObject.IsController;

        internal int ComponentIndex => Array.IndexOf(NetworkObject.Behaviours, this);

        public static implicit operator NetworkObject(NetworkBehaviour nb) => nb == null ? null : nb.NetworkObject;

        public virtual void OnStartNetwork() { }
        public virtual void OnStopNetwork() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnSpawnServer(NetworkConnection connection) { }
        public virtual void OnOwnershipServer(NetworkConnection prevOwner) { }
        public virtual void OnOwnershipClient(NetworkConnection prevOwner) { }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
        {
            var nob = go != null ? go.GetComponent<NetworkObject>() : null;
            if (nob == null) Debug.LogError($"Spawn: {go?.name} has no NetworkObject.");
            else Spawn(nob, ownerConnection);
        }

        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null)
        {
            if (NetworkManager != null) NetworkManager.ServerManager.Spawn(nob, ownerConnection);
        }

        public void Despawn(GameObject go)
        {
            if (go != null) Despawn(go.GetComponent<NetworkObject>());
        }

        public void Despawn(NetworkObject nob)
        {
            if (nob != null && NetworkManager != null) NetworkManager.ServerManager.Despawn(nob);
        }

        public void GiveOwnership(NetworkConnection newOwner) => NetworkObject.GiveOwnership(newOwner);

        /// <summary>
        /// Sync types are found here by reflection over the fields declared from the concrete type
        /// up to NetworkBehaviour, with the field list cached per type and null fields skipped;
        /// FishNet sets them up through its code generation instead.
        /// </summary>
        internal void BindSyncTypes()
        {
            if (syncTypes != null) return;
            var type = GetType();
            if (!syncFields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => typeof(SyncBase).IsAssignableFrom(f.FieldType)));
                syncFields[type] = fields = list.ToArray();
            }
            syncTypes = fields.Select(f => (SyncBase)f.GetValue(this)).Where(s => s != null).ToArray();
            foreach (var s in syncTypes) s.behaviour = this;
        }

        internal void InvokeSyncTypesOnStartClient()
        {
            foreach (var s in syncTypes ?? Array.Empty<SyncBase>()) s.OnStartClient();
        }
    }
}
