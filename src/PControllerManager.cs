/*
 * Tracks each networked player body and drives its stack of PController components through Unity's
 * update loops. OnEnable gathers the controllers on the same object, sorts them by priority and
 * spawns a separate CharacterController proxy. Update, FixedUpdate and LateUpdate then each call
 * ExecuteEvent. It first picks which controller owns movement, look and physics, and then runs the
 * matching Perform hook on each running controller. FixedUpdate samples the synced owner position
 * into a small ring buffer, which Update turns into a speed for the animator, while helper methods
 * convert between world space and the current sub's local space and teleports are routed through
 * the owner.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PControllerManager : NetworkBehaviour
{
    /// <summary>
    /// Points at the body owned by this client; it is set and cleared in OnOwnershipClient.
    /// </summary>
    public static PControllerManager me;

    /// <summary>
    /// Registry of enabled bodies, filled in OnEnable and emptied in OnDisable; TryGet scans it
    /// linearly.
    /// </summary>
    public static List<PControllerManager> ALL_PLAYER_BODIES = new List<PControllerManager>();

    public Animator animator;
    [HideInInspector] public PController_PosSync posSync;
    [HideInInspector] public PController_HandSync handSync;
    [HideInInspector] public PController_WaterPhysics waterPhysics;

    public SubBehaviour sub;

    private List<PController> controllers = new List<PController>();

    [EditorBrowsable(EditorBrowsableState.Advanced)] public GameObject physicsProxyPrefab;
    [HideInInspector] public CharacterController physicsProxy;

    public readonly SyncVar<PlayerCustomizationInfo> playerCustomization = new SyncVar<PlayerCustomizationInfo>();

    public float lastUpdateLocalMovementSpeed;
    public bool debugLogMovementChanges;

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        if (IsOwner)
        {
            me = this;
        }
        else if (me == this)
        {
            me = null;
        }

        // The animator's NetworkObject is handed to the same owner, so ownership of both objects
        // stays matched whenever this body's owner changes.
        animator.GetComponent<NetworkObject>().GiveOwnership(Owner);
    }

    /// <summary>
    /// Returns the first registered body whose OwnerId matches; with no match, player is null and
    /// the result is false.
    /// </summary>
    public static bool TryGet(int ownerId, out PControllerManager player)
    {
        foreach (PControllerManager b in ALL_PLAYER_BODIES)
        {
            if (b.OwnerId == ownerId)
            {
                player = b;
                return true;
            }
        }

        player = null;
        return false;
    }

    private void OnEnable()
    {
        ALL_PLAYER_BODIES.Add(this);

        GetComponents(controllers);
        HashSet<int> prios = new HashSet<int>();
        foreach (PController c in controllers)
        {
            // Duplicate priorities are only logged, not rejected, and both controllers stay in the
            // list; List.Sort is unstable, so the relative order of equal priorities is not fixed.
            if (prios.Contains(c.priority))
                Debug.LogError($"More than one input controller with priority {c.priority}");
            prios.Add(c.priority);
            c.mgr = this;
        }

        // Ascending order matters: in ExecuteEvent's first pass, later (higher-priority)
        // controllers overwrite the active picks, and its second pass walks backwards so the
        // highest priority runs first.
        controllers.Sort((a, b) => a.priority.CompareTo(b.priority));

        posSync = GetComponent<PController_PosSync>();
        handSync = GetComponent<PController_HandSync>();
        waterPhysics = GetComponent<PController_WaterPhysics>();

        // The proxy is instantiated without a parent, so it is destroyed explicitly in OnDisable.
        GameObject proxy = Instantiate(physicsProxyPrefab);

        physicsProxy = proxy.GetComponent<CharacterController>();
        // A CharacterController overrides transform moves while it is enabled, so it is switched
        // off before being placed at the body and switched back on afterwards; both teleport paths
        // repeat this pattern.
        physicsProxy.enabled = false;
        physicsProxy.transform.position = transform.position;
        physicsProxy.enabled = true;

        // Zeroes the animator's horizontal offset while keeping its height.
        animator.transform.localPosition = new Vector3(0, animator.transform.localPosition.y, 0);
    }

    private void OnDisable()
    {
        ALL_PLAYER_BODIES.Remove(this);

        if (physicsProxy != null && physicsProxy.gameObject != null)
            Destroy(physicsProxy.gameObject);
        if (IsServerInitialized)
        {
            foreach (PController c in controllers)
            {
                c.ServerDestroy();
            }

            Seat.MySeat()?.LeaveSeat();
        }

        // Cleared so that Update runs ServerInit again on every controller after the body is
        // re-enabled.
        serverInited = false;
    }

    /// <summary>
    /// eventType values 0 to 3 select EarlyPerform, Perform, LatePerform or FixedPerform.
    /// </summary>
    void ExecuteEvent(int eventType)
    {
        const int EVT_EARLY_PERFORM = 0;
        const int EVT_PERFORM = 1;
        const int EVT_LATE_PERFORM = 2;
        const int EVT_FIXED_PERFORM = 3;

        // Only controllers whose ShouldRun is true take part. The active fields are only ever
        // assigned here, never reset, so a role that no running controller claims keeps its
        // earlier pick.
        foreach (PController c in controllers)
        {
            if (c.ShouldRun())
            {
                if (c.ShouldMovementInputBeActive())
                {
                    activeMovementInputController = c;
                }

                if (c.ShouldLookInputBeActive())
                {
                    activeLookInputController = c;
                }

                if (c.ShouldControlPhysics())
                {
                    activePhysicsController = c;
                }
            }
        }

        // Runs from the highest priority to the lowest, checking ShouldRun again for each
        // controller.
        for (var i = controllers.Count - 1; i >= 0; i--)
        {
            PController c = controllers[i];
            if (c.ShouldRun())
            {
                Vector3 prevPos = transform.position;
                switch (eventType)
                {
                    case EVT_EARLY_PERFORM:
                        c.EarlyPerform();
                        break;
                    case EVT_PERFORM:
                        c.Perform();
                        break;
                    case EVT_LATE_PERFORM:
                        c.LatePerform();
                        break;
                    case EVT_FIXED_PERFORM:
                        c.FixedPerform();
                        break;
                }

                // Debug aid: logs the name of each controller whose hook moved the transform.
                if (debugLogMovementChanges && prevPos != transform.position)
                {
                    Debug.Log($"Controller changed position {c.Name} prevPos={prevPos} transform.position={transform.position}");
                }
            }
        }
    }

    [HideInInspector] public PController activeMovementInputController;
    [HideInInspector] public PController activeLookInputController;
    [HideInInspector] public PController activePhysicsController;

    public Vector3 SubLocalPos => SubLocal(transform.position);

    /// <summary>
    /// Maps a world point into the sub's local frame; with no sub, the coordinates pass through
    /// unchanged.
    /// </summary>
    public Vector3 SubLocal(Vector3 world)
    {
        return sub == null ? world : sub.transform.worldToLocalMatrix.MultiplyPoint(world);
    }

    public Vector3 SubWorldPos(Vector3 local)
    {
        return sub == null ? local : sub.transform.localToWorldMatrix.MultiplyPoint(local);
    }

    /// <summary>
    /// Directions use only the rotation, so the sub's position and scale do not affect them.
    /// </summary>
    public Vector3 SubLocalDir(Vector3 world)
    {
        return sub == null ? world : Quaternion.Inverse(sub.transform.rotation) * world;
    }

    public Vector3 SubWorldDir(Vector3 local)
    {
        return sub == null ? local : sub.transform.rotation * local;
    }

    public Transform headTransform;
    public CameraPoint headCameraPoint;
    /// <summary>
    /// Ring buffer of the last four fixed-step samples of posSync.ownerLocalPos with their times;
    /// recentPosIx marks the newest entry.
    /// </summary>
    private Vector3[] recentPos = new Vector3[4];
    private float[] recentPosTimes = new float[4];
    private int recentPosIx;

    private bool serverInited;

    void Update()
    {
        // Nothing in Update runs until the client side is initialized, including ServerInit and
        // the Early and normal Perform hooks.
        if (!IsClientInitialized)
        {
            return;
        }

        // ServerInit runs once per enable, on the first Update after the server side is ready.
        if (IsServerInitialized && !serverInited)
        {
            serverInited = true;
            foreach (PController c in controllers)
            {
                c.ServerInit();
            }
        }

        Vector3 curPos = recentPos[recentPosIx];
        float curTime = recentPosTimes[recentPosIx];

        // The slot after the newest entry holds the oldest sample, so speed is measured across the
        // whole buffer. For example, samples 0, 0.1, 0.2 and 0.3 at times 0, 0.02, 0.04 and 0.06
        // give 0.3 / 0.06 = 5.
        int lastIx = (recentPosIx + 1) % recentPos.Length;
        Vector3 lastPos = recentPos[lastIx];
        float moveDist = (lastPos - curPos).magnitude;

        // A gap of more than 0.5 between the oldest and newest samples counts as no movement
        // rather than as a burst of speed.
        if (moveDist > 0.5f) // Respawned
        {
            moveDist = 0;
        }

        float lastTime = recentPosTimes[lastIx];
        float timeDiff = curTime - lastTime;

        // A zero time span, such as a buffer just refilled by a teleport, yields a speed of 0
        // instead of a division by zero.
        float speed = timeDiff == 0 ? 0.0f : moveDist / timeDiff;

        // Animator parameters are only written on the controlling client.
        if (IsController)
        {
            animator?.SetFloat("Velocity", speed);
            animator?.SetFloat("VelClamp01", Mathf.Clamp01(speed));
            animator?.SetBool("Swimming", waterPhysics.inWater);
        }

        lastUpdateLocalMovementSpeed = speed;

        // Re-resolves sub whenever the synced parent id differs from the current sub's id,
        // treating no sub as id 0.
        if (posSync.ParentSubId != (sub?.id.Value ?? 0))
        {
            SubBehaviour.idToSub.TryGetValue(posSync.ParentSubId, out sub);
        }

        // EarlyPerform finishes for all controllers before any Perform runs.
        ExecuteEvent(0 /*EVT_EARLY_PERFORM*/);
        ExecuteEvent(1 /*EVT_PERFORM*/);
    }

    void FixedUpdate()
    {
        Vector3 pos = posSync.ownerLocalPos;

        // A move of more than 0.5 since the newest sample fills every slot with the new position
        // and time, so Update sees a zero time span and reports a speed of 0 instead of a spike.
        if ((recentPos[recentPosIx] - pos).magnitude > 0.5f)
        {
            // changed a LOT -- teleport
            for (int i = 0; i < recentPos.Length; i++)
            {
                recentPos[i] = pos;
                recentPosTimes[i] = Time.time;
            }
        }
        else
        {
            recentPosIx = (recentPosIx + 1) % recentPos.Length;
            recentPos[recentPosIx] = pos;
            recentPosTimes[recentPosIx] = Time.time;
        }

        ExecuteEvent(3 /*EVT_FIXED_PERFORM*/);
    }

    void LateUpdate()
    {
        ExecuteEvent(2 /*EVT_LATE_PERFORM*/);
    }
    
    /// <summary>
    /// The direction comes from the main camera through screen point sp, but the origin is moved to
    /// headTransform, so the ray starts at the head rather than at the camera.
    /// </summary>
    public Ray ScreenPointToRay(Vector2 sp)
    {
        Camera cam = Camera.main;

        Ray result = cam.ScreenPointToRay(sp);
        result.origin = headTransform.position;

        return result;
    }
    
    [TargetRpc]
    private void TeleportToRPC(NetworkConnection conn, Vector3 pos)
    {
        Debug.Log($"TeleportToRPC pos={pos}");
        transform.position = pos;

        // Proxy is synced to transform.position, so sync to that
        physicsProxy.enabled = false;
        physicsProxy.transform.position = pos;
        physicsProxy.enabled = true;
    }

    public void TeleportTo(Vector3 pos)
    {
        // Only the controlling side moves the body; any other side sends the position to the owner
        // through TeleportToRPC.
        if (IsController)
        { 
            // I'm the owner, update my local stuffs
            posSync.OnTeleport();

            transform.position = pos;

            // Proxy is synced to transform.position, so sync to that
            physicsProxy.enabled = false;
            physicsProxy.transform.position = pos;
            physicsProxy.enabled = true;
        }
        else
        {
            // Send RPC to owner to have them process it
            TeleportToRPC(Owner, pos);
        }
    }
}
