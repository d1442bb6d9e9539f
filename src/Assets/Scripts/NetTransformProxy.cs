/*
 * Carries an object's pose over the network through two spawned dummy NetworkTransforms: one in
 * world coordinates and one relative to a SubBehaviour. ServerCreate spawns both dummies for the
 * caller's owner and assigns an id that TryGet resolves on any peer. The owner calls Set with its
 * sub and world pose, which updates both dummies and syncs the sub. WorldPos and WorldRot pick
 * local or world data through StableSub, which delays reacting to sub changes for three fixed
 * ticks.
 */
using FishNet.Component.Transforming;
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Serializing;
using FishNet.Broadcast;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using UnityEngine;

public class NetTransformProxy : NetworkBehaviour
{
    public GameObject dummyPrefab;

    /// <summary>
    /// Server-side counter; ids start at 1 and grow by one per Init.
    /// </summary>
    static int nextID = 1;
    public readonly SyncVar<int> id = new SyncVar<int>();
    public readonly SyncVar<NetworkTransform> wpDummy = new SyncVar<NetworkTransform>();
    public readonly SyncVar<NetworkTransform> lpDummy = new SyncVar<NetworkTransform>();
    public readonly SyncVar<SubBehaviour> sub = new SyncVar<SubBehaviour>();
    public readonly SyncVar<SubBehaviour> lastSub = new SyncVar<SubBehaviour>();

    /// <summary>
    /// Owner-side copies written directly by Set; on the owner, StableSub reads these instead of
    /// the synced values.
    /// </summary>
    private SubBehaviour ownerLastSub;
    private SubBehaviour ownerSub;
    /// <summary>
    /// Set to 3 on any sub change and lowered by one each FixedUpdate; while above 0 the change
    /// counts as unsettled.
    /// </summary>
    private int ticksUntilStable = 0;

    private static Dictionary<int, NetTransformProxy> idToProxy = new Dictionary<int, NetTransformProxy>();


    void OnEnable()
    {
        id.OnChange += (pval, nval, asServer) =>
        {
            // Runs when the id arrives and reads both dummy references, so they must already be
            // assigned.
            idToProxy[nval] = this;
            wpDummy.Value.gameObject.name = $"WPDummy {nval}";
            lpDummy.Value.gameObject.name = $"LPDummy {nval}";
            gameObject.name = $"Net Transform Proxy {nval}";
        };

        sub.OnChange += (pval, nval, server) =>
        {
            ticksUntilStable = 3;
        };
    }

    public override void OnStopNetwork()
    {
        idToProxy.Remove(id.Value);
    }

    public static bool TryGet(int id, out NetTransformProxy proxy)
    {
        return idToProxy.TryGetValue(id, out proxy);
    }

    /// <summary>
    /// Ownership changes on the proxy are passed on, so the proxy's owner also owns both dummies.
    /// </summary>
    public override void OnOwnershipServer(NetworkConnection prevOwner)
    {
        if (wpDummy.Value != null)
        {
            wpDummy.Value.GiveOwnership(Owner);
        }
        if (lpDummy.Value != null)
        {
            lpDummy.Value.GiveOwnership(Owner);
        }
    }

    public void ServerDestroy()
    {
        if (wpDummy.Value != null)
        {
            Despawn(wpDummy.Value);
            wpDummy.Value = null;
        }
        if (lpDummy.Value != null)
        {
            Despawn(lpDummy.Value);
            lpDummy.Value = null;
        }
        Despawn(this);
    }

    /// <summary>
    /// Runs before the proxy itself is spawned in ServerCreate, so the dummies and id are set by
    /// then.
    /// </summary>
    void Init(NetworkBehaviour caller)
    {
        wpDummy.Value = Instantiate(dummyPrefab).GetComponent<NetworkTransform>();
        caller.Spawn(wpDummy.Value.gameObject, caller.Owner);
        lpDummy.Value = Instantiate(dummyPrefab).GetComponent<NetworkTransform>();
        caller.Spawn(lpDummy.Value.gameObject, caller.Owner);
        id.Value = nextID++;
    }

    public static NetTransformProxy ServerCreate(NetworkBehaviour caller)
    {
        var go = Instantiate(Stuff.NetworkTransformProxyPrefabForReal);
        var proxy = go.GetComponent<NetTransformProxy>();
        proxy.Init(caller);
        caller.Spawn(go, caller.Owner);
        return proxy;
    }

    [ServerRpc]
    private void SetSubRPC(SubBehaviour sub)
    {
        SetSubServer(sub);
    }

    private void SetSubServer(SubBehaviour sub)
    {
        this.sub.Value = sub;
        if (sub != null)
        {
            this.lastSub.Value = sub;
        }
    }

    public void Set(SubBehaviour sub, Vector3 wp)
    {
        Set(sub, wp, Quaternion.identity);
    }

    public void Set(SubBehaviour sub, Vector3 wp, Quaternion rot)
    {
        // The host writes the synced values directly; a client sends them through SetSubRPC.
        if (IsServerInitialized)
        {
            SetSubServer(sub);
        }
        else
        {
            SetSubRPC(sub);
        }
        this.ownerSub = sub;
        if (sub != null)
        {
            this.ownerLastSub = sub;
        }

        var old = wpDummy.Value.transform.position;
        wpDummy.Value.transform.position = wp;
        wpDummy.Value.transform.rotation = rot;
        // A jump of more than 6 units teleports the dummy instead of letting it smooth across the
        // gap.
        if ((wp - old).magnitude > 6f)
        {
            wpDummy.Value.Teleport();
        }

        // With no current sub, the last known one keeps the local dummy updated, matching what
        // StableSub returns while settling.
        var usedSub = sub != null ? sub : ownerLastSub;
        if (usedSub != null)
        {
            old = lpDummy.Value.transform.position;
            // Example: sub at (10,0,0) with no rotation and wp (12,0,0) gives local (2,0,0);
            // WorldPos maps it back to (12,0,0).
            lpDummy.Value.transform.position = usedSub.transform.worldToLocalMatrix.MultiplyPoint(wp);
            lpDummy.Value.transform.rotation = Quaternion.Inverse(usedSub.transform.rotation) * rot;
            if ((lpDummy.Value.transform.position - old).magnitude > 6f)
            {
                lpDummy.Value.Teleport();
            }
        }
    }

    private void FixedUpdate()
    {
        ticksUntilStable = Mathf.Max(0, ticksUntilStable - 1);
    }

    /// <summary>
    /// Example: leaving a sub returns the last sub for three fixed ticks, so local data is still
    /// used. Entering one returns null for three ticks, so world data is used. Afterwards the
    /// current sub is returned.
    /// </summary>
    public SubBehaviour StableSub
    {
        get 
        {
            var sub = IsOwner ? ownerSub : this.sub.Value;
            if (ticksUntilStable > 0)
            {
                if (sub == null)
                {
                    sub = IsOwner ? ownerLastSub : lastSub.Value;
                }
                else
                {
                    // not stable yet and we're in a sub -> ignore it
                    sub = null;
                }
            }
            return sub;
        }
    }

    public bool StableInSub => StableSub != null;

    /// <summary>
    /// When stably in a sub, rebuilds the world pose from local data and the sub's current
    /// transform, so the pose follows the sub.
    /// </summary>
    public Vector3 WorldPos
    {
        get
        {
            var sub = StableSub;
            if (sub != null)
            {
                return sub.transform.localToWorldMatrix.MultiplyPoint(lpDummy.Value.transform.position);
            }
            return wpDummy.Value.transform.position;
        }
    }

    public Quaternion WorldRot
    {
        get
        {
            var sub = StableSub;
            if (sub != null)
            {
                return sub.transform.rotation * lpDummy.Value.transform.rotation;
            }
            return wpDummy.Value.transform.rotation;
        }
    }

    /// <summary>
    /// Raw dummy values, local or world depending on StableInSub.
    /// </summary>
    public Vector3 LocalOrWorldPos
    {
        get
        {
            if (StableInSub)
            {
                return lpDummy.Value.transform.position;
            }
            return wpDummy.Value.transform.position;
        }
    }

    public Quaternion LocalOrWorldRot
    {
        get
        {
            if (StableInSub)
            {
                return lpDummy.Value.transform.rotation;
            }
            return wpDummy.Value.transform.rotation;
        }
    }
}
