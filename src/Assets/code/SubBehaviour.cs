/*
 * Runs a networked sub: the server gives each sub an id, seeds its synced piece list from the
 * inspector list and spawns two proxy network objects, and each instance registers itself in a
 * static id map. Update calls the one-shot server and client setup on every frame. On a non-host
 * client the setup subscribes once, and the server answers with the whole water state and then
 * sends single segment updates whenever the controller's water tick marks them dirty. FixedUpdate
 * also builds interior colliders once floor heights are known. Static helpers check for air or a
 * sub at a world point, and SubCollisionDetector keeps the latest collision.
 */
using System;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using FishNet.Object.Synchronizing.Internal;
using UnityEngine.UI;


public class SubBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Filled by each instance's id change handler and by ServerInit, and emptied in OnDisable. Ids
    /// start at 1, so a sub never has id 0, the value SubAt returns when it finds no sub.
    /// </summary>
    public static Dictionary<int, SubBehaviour> idToSub = new();
    static int nextSubId = 1;

    public readonly SyncVar<int> id = new();

    public Vector3Int interiorStart;

    public List<SubTiler.TilerPiece> initialPieces = new();
    public readonly SyncList<SubTiler.TilerPiece> pieces = new();

    public WaterGrid waterGrid = new();

    public readonly SyncVar<Vector3Int> subGridOffset = new();

    public readonly SyncVar<Vector3> centerOfMass = new();
    public readonly SyncVar<bool> isPlayerSub = new();

    public Transform pieceTriggerRoot;
    SyncVar<int>.OnChanged onIdChange;

    /// <summary>
    /// Scans the map in its own order and returns the first sub flagged as the player's, or null if
    /// none is. If more than one is flagged, which one is returned is not fixed.
    /// </summary>
    public static SubBehaviour PlayerSub
    {
        get
        {
            foreach (SubBehaviour subMono in idToSub.Values)
            {
                if (subMono.isPlayerSub.Value)
                    return subMono;
            }

            return null;
        }
    }

    void OnEnable()
    {
        // The handler is kept in a field so that OnDisable can remove the same delegate.
        id.OnChange += onIdChange = (prev, next, asServer) => { idToSub[next] = this; };
        tiler = GetComponent<SubTiler>();
        physics = GetComponent<SubPhysics>();
        waterRenderer = GetComponentInChildren<WaterGridRenderer>();
        if (pieceTriggerRoot != null)
            return; // made once: it holds the interior triggers

        GameObject go = new GameObject();
        go.name = "Piece Trigger Root";
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        this.pieceTriggerRoot = go.transform;
    }

    public readonly SyncVar<NetworkObject> velSync = new();
    public readonly SyncVar<NetworkObject> accelSync = new();
    public readonly SyncVar<string> debug_label = new();
    public readonly SyncHashSet<int> disabledLightChannels = new();

    void OnDisable()
    {
        idToSub.Remove(id.Value);
        id.OnChange -= onIdChange;
        // Only an instance that ran ServerInit despawns the proxies. Clearing the flag lets
        // ServerInit run again after the component is re-enabled.
        if (serverInited)
        {
            serverInited = false;

            Despawn(velSync.Value);
            velSync.Value = null;
            Despawn(accelSync.Value);
            accelSync.Value = null;
        }
    }

    [HideInInspector]
    public SubTiler tiler;
    [HideInInspector]
    public SubPhysics physics;
    [HideInInspector]
    public WaterGridRenderer waterRenderer;
    public Texture3D dbg_HoleMap;

    bool interiorCollidersInitialized = false;

    void Update()
    {
        ServerInit();
        ClientInit();
        tiler.CombineStatics();

        // The controller writes the rigidbody velocity and the last acceleration into the proxies'
        // positions, so these vectors replicate as transform positions.
        if (IsController && velSync.Value != null)
        {
            if (physics?.rb != null)
            {
                velSync.Value.transform.position = physics.rb.linearVelocity;
                accelSync.Value.transform.position = physics.lastAccel;
            }
        }
    }

    bool serverInited = false;
    bool clientInited = false;

    void ServerInit()
    {
        if (serverInited || !IsServerStarted)
            return;

        serverInited = true;
        // Post-increment: the first sub gets 1 and the next gets 2.
        this.id.Value = nextSubId++;
        idToSub[id.Value] = this;
        foreach (var p in this.initialPieces)
            pieces.Add(p);
        tiler.InitializePieces();
        waterGrid.MarkAllSegments();

        // Both proxies are spawned with this sub's owner, so that owner can drive their
        // transforms.
        velSync.Value =
            Instantiate(Stuff.NetworkTransformProxyPrefab)
            .GetComponent<NetworkObject>();
        Spawn(velSync.Value.gameObject, this.Owner);
        accelSync.Value =
            Instantiate(Stuff.NetworkTransformProxyPrefab)
            .GetComponent<NetworkObject>();
        Spawn(accelSync.Value.gameObject, this.Owner);
    }

    void ClientInit()
    {
        // A host skips this because its server side already holds the water state.
        if (IsServerStarted || clientInited)
            return;

        clientInited = true;

        SubscribeToWaterChanges();
    }

    void FixedUpdate()
    {
        // Both roots are moved by the negated synced center of mass on each step; a center of
        // (2,0,1) puts them at (-2,0,-1).
        pieceTriggerRoot.transform.localPosition = -centerOfMass.Value;
        tiler.pieceRoot.transform.localPosition = -centerOfMass.Value;


        // Runs once, when floor heights first exist; on clients they arrive through
        // NotifyClientWaterInit. Each floor tile gets a solid box under PiecePhysRoot, only if
        // that root exists, and a trigger under pieceTriggerRoot. Floor (3,0,5) with height 4
        // gives center (3,2,5) and size (1,4,1).
        if (waterRenderer.floorToHeight?.Count > 0 && !interiorCollidersInitialized)
        {
            interiorCollidersInitialized = true;
            foreach (var kv in waterRenderer.floorToHeight)
            {
                Vector3Int floor = kv.Key;
                int height = kv.Value;

                if (physics?.PiecePhysRoot)
                {
                    var go = new GameObject($"Phys interior {floor} - {height}");
                    go.transform.parent = physics.PiecePhysRoot;
                    go.transform.localPosition = (Vector3)floor + Vector3.up * height / 2f;
                    go.layer = physics.PiecePhysRoot.gameObject.layer;
                    var boxCollider = go.AddComponent<BoxCollider>();
                    boxCollider.size = new Vector3(1f, height, 1f);
                }

                var go2 = new GameObject($"Phys interior {floor}");
                go2.transform.parent = pieceTriggerRoot;
                go2.transform.localPosition = (Vector3)floor + Vector3.up * height / 2f;
                go2.layer = pieceTriggerRoot.gameObject.layer;
                var trigger = go2.AddComponent<BoxCollider>();
                trigger.size = new Vector3(1f, height, 1f);
                trigger.isTrigger = true;
            }
        }


        if (!IsController)
            return;

        // Segments are scanned only on ticks that report a change. Each dirty flag is cleared
        // before its water value is sent to the subscribers.
        if (!waterGrid.TickWater())
            return;

        for (int i = 0; i < waterGrid.segments.Count; i += 1)
        {
            var s = waterGrid.segments[i];
            if (!s.waterDirty)
                continue;

            s.waterDirty = false;
            foreach (var connection in waterSubscribers)
            {
                // Inactive connections are skipped but stay in the list.
                if (connection.IsActive)
                    NotifyClientSegmentWater(connection, i, waterGrid.segments[i].water);
            }
        }
    }

    List<NetworkConnection> waterSubscribers = new List<NetworkConnection>();

    /// <summary>
    /// Without an ownership requirement, any client may call this, and FishNet fills conn with the
    /// calling connection.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void SubscribeToWaterChanges(NetworkConnection conn = null)
    {
        Debug.Log($"Got a subscriber, initial data");
        waterSubscribers.Add(conn);
        NotifyClientWaterInit(
            conn,
            waterGrid.interior,
            waterRenderer.floorToHeight,
            waterGrid.segments,
            waterGrid.tileToSegmentId,
            waterGrid.tileToFlags
        );
    }

    /// <summary>
    /// Replaces the client's grid collections and floor heights wholesale with the received ones
    /// instead of merging them.
    /// </summary>
    [TargetRpc]
    void NotifyClientWaterInit(NetworkConnection conn, HashSet<Vector3Int> interior, Dictionary<Vector3Int, int> floorToHeight, List<WaterGrid.SegmentData> segments, Dictionary<Vector3Int, int> tileToSegmentId, Dictionary<Vector3Int, byte> tileToFlags)
    {
        this.waterGrid.interior = interior;
        this.waterGrid.segments = segments;
        this.waterGrid.tileToSegmentId = tileToSegmentId;
        this.waterGrid.tileToFlags = tileToFlags;
        this.waterRenderer.floorToHeight = floorToHeight;
        Debug.Log($"Init water client waterGrid2.interior.Count={waterGrid.interior.Count} waterGrid2.segments.Count={waterGrid.segments.Count} waterRenderer2.floorToHeight.Count={waterRenderer.floorToHeight.Count} tileToFlags.Count={tileToFlags.Count}");
    }


    [TargetRpc]
    void NotifyClientSegmentWater(NetworkConnection conn, int segment, int water)
    {
        // Drops updates for segment indices the client does not have, for example ones that arrive
        // before the init data.
        if (segment < 0 || segment >= waterGrid.segments.Count)
            return;

        waterGrid.segments[segment].water = water;
    }

    /// <summary>
    /// A point above the water surface constant always counts as air. Otherwise each sub found by a
    /// 0.2 cube overlap test gets the point in its local space, and air is reported if that point
    /// is not under the sub's water surface. It returns false when no overlapping sub reports air.
    /// </summary>
    public static bool AnyAirAt(Vector3 position)
    {
        if (position.y > SubPhysics.WATER_SURFACE_Y)
            return true;

        // The non-alloc query fills at most the 100 slots of the shared buffer, so any further
        // hits are ignored.
        int n = Physics.OverlapBoxNonAlloc(position, Vector3.one * .1f, anyAirAtResults);
        for (int i = 0; i < n; i += 1)
        {
            SubBehaviour sub = anyAirAtResults[i].gameObject.GetComponentInParent<SubBehaviour>();
            if (sub?.waterRenderer == null)
                continue;

            var lo = sub.transform.worldToLocalMatrix.MultiplyPoint(position);
            if (!sub.waterRenderer.UnderSurface(lo))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the id of the sub that owns the first overlapping collider, or 0 when no collider
    /// belongs to a sub.
    /// </summary>
    public static int SubAt(Vector3 position)
    {
        int n = Physics.OverlapBoxNonAlloc(position, Vector3.one * .1f, subAtResults);
        for (int i = 0; i < n; i += 1)
        {
            SubBehaviour sub = subAtResults[i].gameObject.GetComponentInParent<SubBehaviour>();
            if (sub == null)
                continue;

            return sub.id.Value;
        }

        return 0;
    }

    /// <summary>
    /// Static buffers shared by every call to the two queries, so the queries allocate no memory.
    /// </summary>
    static Collider[] anyAirAtResults = new Collider[100];
    static Collider[] subAtResults = new Collider[100];
}

/// <summary>
/// Keeps the most recent collision and its Time.time, in seconds since startup, so other code can
/// read when this object last touched something.
/// </summary>
public class SubCollisionDetector : MonoBehaviour
{
    public Collision lastCollision;
    public float lastCollideTime;

    public void OnCollisionEnter(Collision collision)
    {
        lastCollision = collision;
        lastCollideTime = Time.time;
    }
}
