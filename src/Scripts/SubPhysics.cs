/*
 * Drives a networked submarine's motion by steering a separately spawned proxy Rigidbody and
 * copying its pose back onto this object. Each client's Update reads its own input actions only
 * while seated in the driver's seat, sends them to the server, and keeps a local copy for
 * immediate use. The controlling instance turns the active inputs, water load, drag, bobbing and a
 * surface pull into velocity changes on the proxy. Its FixedUpdate watches for sudden velocity
 * jumps after a collision, plays a crash sound and spawns holes in nearby hull tiles.
 */
using System;
using System.Collections.Generic;
using FishNet.Object;
using GameKit.Dependencies.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using FishNet.Object.Synchronizing;
using FishNet.Connection;
using FishNet.Managing;

public class SubPhysics : NetworkBehaviour
{
    /// <summary>
    /// Transform of the proxy spawned by ServerInit; every peer reads the Rigidbody and the piece
    /// root from it.
    /// </summary>
    public readonly SyncVar<Transform> rbProxy = new();
    public Vector3 linearDrag;
    public float bobStrength = 1;
    public Vector3 acceleration;
    public Vector3 lastAccel; //debug
    /// <summary>
    /// World height used as the water surface: above it vertical thrust is dropped and a downward
    /// pull is added.
    /// </summary>
    public static readonly float WATER_SURFACE_Y = 1249.8951f;
    private static readonly bool ALLOW_YAW = true;
    public Seat driversSeat;
    InputAction wasdAction;
    InputAction riseAction;
    InputAction rotateAction;
    InputAction resetAction;
    public Rigidbody rb;
    public GameObject rbProxyPrefab;
    
    /// <summary>
    /// In persistent mode x follows the input directly, while y, z and w move toward it by at most
    /// Time.deltaTime per frame and hold their value when the input is zero.
    /// </summary>
    [NonSerialized] public Vector4 localPersistentInputs = Vector4.zero; //0: rotation, 1: rise/drop, 2: forward/backward

    public readonly SyncVar<Vector4> inputs = new();
    private Vector4? lastSentInputs = null;
    private Vector4? localInputs = null;
    private int lastSitter;
    private bool wasDriver;

    public Vector4 debugInputs;

    Vector3 lastVel;
    private float lastCrashAudio = -100f;
    public readonly SyncVar<float> riseOffsetFromWater = new();
    private SubBehaviour subBehavior;
    public List<AudioClip> crashClips;
    private SubCollisionDetector subCollisionDetector;
    public AudioSource crashAudioSource;
    public readonly SyncVar<bool> persistentMode = new();
    public readonly SyncVar<Vector4> persistentInputs = new();

    [ServerRpc(RequireOwnership = false)]
    public void SetPersistentMode(bool v)
    {
        persistentMode.Value = v;
    }

    /// <summary>
    /// Cached on first lookup; stays null until the proxy exists.
    /// </summary>
    private Transform _piecePhysRoot;

    public Transform PiecePhysRoot
    {
        get
        {
            if (_piecePhysRoot == null && rbProxy.Value != null)
            {
                _piecePhysRoot = rbProxy.Value.Find("Piece Phys Root");
            }

            return _piecePhysRoot;
        }
    }

    /// <summary>
    /// The seated local client reads its own latest inputs rather than the synced value, which
    /// changes only after the server applies SetInputs.
    /// </summary>
    public Vector4 RawInputs
    {
        get
        {
            if (driversSeat?.sitterConnId?.Value == LocalConnection.ClientId && localInputs != null)
            {
                return (Vector4)localInputs;
            }
            return inputs.Value;
        }
    }

    /// <summary>
    /// Persistent mode swaps in the ramped values: the local driver's copy on the driver's machine,
    /// the synced copy everywhere else.
    /// </summary>
    public Vector4 Inputs
    {
        get
        {
            if (!persistentMode.Value)
            {
                return RawInputs;
            }
            else
            {
                if (driversSeat?.sitterConnId?.Value == LocalConnection.ClientId)
                {
                    return localPersistentInputs;
                }
                return persistentInputs.Value;
            }
        }
    }

    void OnEnable()
    {
        wasdAction = InputSystem.actions.FindAction("Move");
        riseAction = InputSystem.actions.FindAction("Rise");
        rotateAction = InputSystem.actions.FindAction("Rotate");
        resetAction = InputSystem.actions.FindAction("Reset");
        subBehavior = GetComponentInParent<SubBehaviour>();
    }

    private bool serverInited = false;

    /// <summary>
    /// Runs once on the server: the flag is set before the player-sub check, so other subs skip the
    /// proxy setup for good.
    /// </summary>
    private void ServerInit()
    {
        if (!IsServerInitialized || serverInited)
        {
            return;
        }

        serverInited = true;
        if (!subBehavior.isPlayerSub.Value)
        {
            return;
        }

        // The proxy is placed at this object's pose before Spawn so clients receive it already in
        // place.
        rbProxy.Value = Instantiate(rbProxyPrefab).transform;
        rbProxy.Value.transform.position = transform.position;
        rbProxy.Value.transform.rotation = transform.rotation;
        Spawn(rbProxy.Value.gameObject);
        rb = rbProxy.Value.GetComponent<Rigidbody>();

        rb.useGravity = false;
        rb.angularDamping = 0.5f;
        // Only yaw stays free, so the hull never pitches or rolls.
        rb.constraints =
            RigidbodyConstraints.FreezeRotationX |
            RigidbodyConstraints.FreezeRotationZ |
            (ALLOW_YAW ? 0 : RigidbodyConstraints.FreezeRotationY);
        rb.inertiaTensorRotation = Quaternion.identity;
        
        subCollisionDetector = rb.GetComponent<SubCollisionDetector>();
    }

    private float? yAtBobStart;
    void Update()
    {
        // Called every frame because the server state may not be ready when the object is first
        // enabled.
        ServerInit();
        debugInputs = Inputs;
        if (driversSeat == null)
        {
            // The first frame without a seat only looks it up; physics starts on the next frame.
            driversSeat = GetComponentInChildren<DriversSeat>();
            return;
        }

        // Moving the piece root by the negated center of mass puts that point at the proxy's
        // origin.
        PiecePhysRoot.transform.localPosition = -subBehavior.centerOfMass.Value;
        bool isDriver = driversSeat.sitterConnId.Value == LocalConnection.ClientId;
        // Changing seat status clears the last sent inputs, so the next reading is treated as new.
        if (isDriver != wasDriver)
        {
            wasDriver = isDriver;
            lastSentInputs = null;
        }
        if (isDriver)
        {
            Vector2 wasdValue = wasdAction.ReadValue<Vector2>();
            Vector2 riseValue = riseAction.ReadValue<Vector2>();
            Vector2 rotateValue = rotateAction.ReadValue<Vector2>();
            // Layout: x from Rotate's horizontal axis, y from Rise, z from Move's vertical axis, w
            // from Move's horizontal axis.
            Vector4 newInputs = new Vector4(rotateValue.x, riseValue.y, wasdValue.y, wasdValue.x);
            if (newInputs != lastSentInputs)
            {
                SetInputs(newInputs);
                localInputs = newInputs;
            }

            // Reset zeroes the server's persistent inputs and both local copies at once.
            if (resetAction.WasPressedThisFrame())
            {
                ResetInputs();
                localInputs = Vector4.zero;
                localPersistentInputs = Vector4.zero;
            }
            
            if (persistentMode.Value)
            {
                // Example of the ramp: prev.z 0.2, input 1, deltaTime 0.02 gives 0.22; with input
                // -1 and prev 0.5 the step is -0.02, giving 0.48.
                Vector4 current = (Vector4)localInputs;
                Vector4 prev = localPersistentInputs;
                Vector4 diff = current - prev;
                localPersistentInputs = new Vector4(
                    current.x,
                    current.y == 0 ? prev.y : Mathf.Clamp(prev.y + Mathf.Sign(diff.y) * Mathf.Min(Time.deltaTime, Mathf.Abs(diff.y)), -1, 1),
                    current.z == 0 ? prev.z : Mathf.Clamp(prev.z + Mathf.Sign(diff.z) * Mathf.Min(Time.deltaTime, Mathf.Abs(diff.z)), -1, 1),
                    current.w == 0 ? prev.w : Mathf.Clamp(prev.w + Mathf.Sign(diff.w) * Mathf.Min(Time.deltaTime, Mathf.Abs(diff.w)), -1, 1)
                );
            }
        }
        else
        {
            // Non-drivers mirror the synced persistent values so they are correct if they take the
            // seat.
            localPersistentInputs = persistentInputs.Value;
        }

        if (IsController)
        {
            // A new sitter clears the cached local inputs so the previous driver's values are not
            // reused.
            if (lastSitter != driversSeat.sitterConnId.Value)
            {
                lastSitter = driversSeat.sitterConnId.Value;
                localInputs = null;
            }

            Vector4 inp = RawInputs;
            if (persistentMode.Value)
            {
                Vector4 prev = persistentInputs.Value;
                Vector4 diff = inp - prev;
                // Same ramp as the driver's local copy, so both should track each other when fed
                // the same inputs.
                persistentInputs.Value = new Vector4(
                    inp.x,
                    inp.y == 0 ? prev.y : Mathf.Clamp(prev.y + Mathf.Sign(diff.y) * Mathf.Min(Time.deltaTime, Mathf.Abs(diff.y)), -1, 1),
                    inp.z == 0 ? prev.z : Mathf.Clamp(prev.z + Mathf.Sign(diff.z) * Mathf.Min(Time.deltaTime, Mathf.Abs(diff.z)), -1, 1),
                    inp.w == 0 ? prev.w : Mathf.Clamp(prev.w + Mathf.Sign(diff.w) * Mathf.Min(Time.deltaTime, Mathf.Abs(diff.w)), -1, 1)
                );
                inp = persistentInputs.Value;
            }
            else
            {
                // Leaving persistent mode clears the stored values, so re-entering starts from
                // zero.
                persistentInputs.Value = Vector4.zero;
            }

            int area = 0;
            int water = 0;
            // Totals cell capacity and water across the sub's water grid.
            foreach (WaterGrid.SegmentData seg in subBehavior.waterGrid.segments)
            {
                area += seg.volume;
                water += seg.water;
            }

            int buoyancyRequired = 32;
            // The first 32 units of area do not count. Example: area 132 holding 50 cells' worth
            // of water gives 50/100 = 0.5.
            float railAdj = Mathf.Clamp01(water / (float)(Mathf.Max(1, area - buoyancyRequired) * WaterGrid.MAX_PER_CELL));
            // Water in the hull subtracts from the rise input, up to a full -1 when flooded.
            riseOffsetFromWater.Value = -railAdj;

            inp.y = Mathf.Clamp(inp.y + riseOffsetFromWater.Value, -1, 1);

            
            float realYaw = ALLOW_YAW ? inp.w : 0;
            // Yaw turns 5 degrees per second at full input.
            float rotAmt = realYaw * Time.deltaTime * 5;
            Quaternion rotation = Quaternion.Euler(0, rotAmt, 0);
            rb.MoveRotation((rb.rotation * rotation));
            // x pushes along transform.right, y along up, z along forward, each scaled by its
            // acceleration component.
            Vector3 rawAccel = transform.right * acceleration.x * inp.x + transform.up * acceleration.y * inp.y +
                               transform.forward * acceleration.z * inp.z;
            if (transform.position.y > WATER_SURFACE_Y)
            { //don't apply up/down accel when above water surface
                rawAccel = rawAccel.WithY(0);
            }
            // Drag opposes velocity with strength 0.2 per unit of speed, capped at 0.5: speed 1
            // gives 0.2, speed 2.5 or more gives 0.5.
            Vector3 drag = -Mathf.Clamp(rb.linearVelocity.magnitude * 0.2f, 0, 0.5f) * rb.linearVelocity.normalized;
            // Drag applies only on axes with no thrust, so thrust is never slowed by it.
            Vector3 accel = new Vector3(
                rawAccel.x != 0 ? rawAccel.x : drag.x,
                rawAccel.y != 0 ? rawAccel.y : drag.y,
                rawAccel.z != 0 ? rawAccel.z : drag.z
            );
            lastAccel = accel;
            
            // Bobbing is anchored to the height where the sub came to rest with low input and
            // vertical speed under 0.5, and released once input exceeds 0.5.
            if (inp.magnitude > 0.5f)
            {
                if (yAtBobStart != null)
                {
                    yAtBobStart = null;
                }
            }
            else
            {
                if (yAtBobStart == null && Mathf.Abs(rb.linearVelocity.y) < 0.5f)
                {
                    yAtBobStart = transform.position.y;
                }
            }
            
            // A sine with an 8-second period.
            float bob =  Mathf.Sin(Time.time * Mathf.PI * 0.25f);
            // The bob doubles when it pushes back toward the anchor height, e.g. below the anchor
            // while the sine is positive.
            if (Mathf.Sign((yAtBobStart ?? transform.position.y) - transform.position.y) == Mathf.Sign(bob)) {
                bob *= 2;
            }
            // Rotating the velocity with the yaw keeps momentum aligned with the heading. The last
            // term pulls down only above the surface, growing over the first unit of height and
            // with vertical speed.
            rb.linearVelocity = rotation * rb.linearVelocity
                                + Time.deltaTime * accel
                                + Time.deltaTime * (yAtBobStart != null ? 1 : 0) * bob * Vector3.up * bobStrength
                                + Time.deltaTime * -Mathf.Clamp01(transform.position.y - WATER_SURFACE_Y) * Mathf.Max(1f, 1 + Mathf.Abs(rb.linearVelocity.y)) * (Vector3.up);
        }
    }

    [TargetRpc]
    private void DEBUG_AdjustAccelClients(NetworkConnection conn, Vector3 accel)
    {
        acceleration = accel;
    }

    [ServerRpc(RequireOwnership = false)]
    public void DEBUG_AdjustAccel(Vector3 del)
    {
        // The server applies the change, then pushes the absolute value to each other connection.
        acceleration += del;
        foreach (var playerInfo in SessionInfo.instance.playerInfos)
        {
            if (playerInfo.conn != LocalConnection)
            {
                DEBUG_AdjustAccelClients(playerInfo.conn, acceleration);
            }
        }
    }

    [TargetRpc]
    private void DEBUG_AdjustDragClients(NetworkConnection conn, Vector3 drag)
    {
        linearDrag = drag;
    }

    [ServerRpc(RequireOwnership = false)]
    public void DEBUG_AdjustDrag(Vector3 del)
    {
        // Same pattern as DEBUG_AdjustAccel, for linearDrag.
        linearDrag += del;
        foreach (var playerInfo in SessionInfo.instance.playerInfos)
        {
            if (playerInfo.conn != LocalConnection)
            {
                DEBUG_AdjustDragClients(playerInfo.conn, linearDrag);
            }
        }
    }

    void FixedUpdate()
    {
        // Clients obtain the Rigidbody lazily once the synced proxy arrives.
        if (rb == null && rbProxy.Value != null)
        {
            rb = rbProxy.Value.GetComponent<Rigidbody>();
        }

        if (rb == null)
        {
            return;
        }
        
        // Every peer follows the proxy's pose.
        transform.position = rb.transform.position;
        transform.rotation = rb.transform.rotation;

        if (!IsController)
        {
            return;
        }
        
        float velChange = (rb.linearVelocity - lastVel).magnitude;
        lastVel = rb.linearVelocity;
            
        // A jump over 0.8 in one fixed step counts as a crash, at most once per 4 seconds, and
        // only when a collision was recorded in the last 0.25 seconds.
        if (velChange > 0.8f && lastCrashAudio < Time.time - 4f)
        {
            if (subCollisionDetector.lastCollideTime < Time.time - 0.25f)
            {
                return;
            }
            Debug.Log($"velChange={velChange}");
            lastCrashAudio = Time.time;
            Vector3 avgPos = Vector3.zero;
            // Averages the last collision's contact points to place the sound and centre the
            // damage.
            foreach (ContactPoint p in subCollisionDetector.lastCollision.contacts)
            {
                avgPos += p.point / subCollisionDetector.lastCollision.contactCount;
            }

            crashAudioSource.transform.position = avgPos;
            crashAudioSource.PlayOneShot(crashClips[UnityEngine.Random.Range(0, crashClips.Count)]);
        
            // Up to 10 holes over at most 3 shuffled passes, only in tiles with no hole.
            int amtToMake = 10;
            float radius = 15;
            for (int iter = 0; iter < 3 && amtToMake > 0; iter++)
            {
                Arrays.Shuffle(subBehavior.tiler.allTiles);
                foreach (RenderedSubTile r in subBehavior.tiler.allTiles)
                {
                    float dist = (r.transform.position - avgPos).magnitude;
                    // The chance of a hole is 0.8 - dist/15: 80% at the centre, 40% at distance 6,
                    // none from distance 12 outward.
                    if (r.TryGetComponent<Holeable>(out Holeable holeable) && holeable.holes.Count <= 0 && dist < radius &&
                        UnityEngine.Random.Range(0f, 1f) > 0.2f + dist / radius)
                    {
                        GameObject holeObj = Instantiate(Stuff.HolePrefab);
                        HoleBehavior hole = holeObj.GetComponent<HoleBehavior>();
                        // Wall holes are offset by half of the tile's forward plus the hole's up;
                        // floor holes sit at the tile position.
                        var offset = holeable.isFloor
                            ? Vector3.zero
                            : (holeable.transform.forward + hole.transform.up) * 0.5f;
                        var pos = holeable.transform.position + offset;
                        // One init call runs before Spawn and the other after it; the hole and
                        // tile are then linked both ways.
                        hole.InitHoleServerPreSpawn(pos, subBehavior, holeable);
                        Spawn(holeObj);
                        hole.InitHoleServer();
                        holeable.AddHole(hole);
                        hole.serverHoleables.Add(holeable);
                        amtToMake--;
                        if (amtToMake <= 0)
                        {
                            break;
                        }
                    }
                }
            }
            Debug.Log($"amtToMake={amtToMake}");
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    public void SetInputs(Vector4 v, NetworkConnection caller = null)
    {
        // The server only accepts inputs from the connection seated in the driver's seat.
        if (driversSeat.sitterConnId.Value == caller.ClientId)
        {
            inputs.Value = v;
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void ResetInputs()
    {
        // Clears only the server's persistent values; the caller clears its own local copies.
        persistentInputs.Value = Vector4.zero;
    }
}
