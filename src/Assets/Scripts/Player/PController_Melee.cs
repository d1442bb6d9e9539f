using UnityEngine;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine.InputSystem;

/// <summary>
/// Controls hand animation during melee swings and stabs.
///
/// OWNER side: reads input (Select to aim and swing, ADS to stab), moves the
///   right hand along the aimed swing line, orients the held item to follow
///   it, and sends the swing state to the server.
///
/// REMOTE side: applies the replicated swing state received from the server
///   by moving the right hand through PController_HandSync.
/// </summary>
public class PController_Melee : PController
{
    /// <summary>
    /// Holds the locally owned instance; OnOwnershipClient sets it on gaining ownership and clears
    /// it only if it still points here.
    /// </summary>
    public static PController_Melee me;

    /// <summary>True while a swing is in progress on the owner.</summary>
    public bool IsSwinging => isSwinging;

    /// <summary>True while the player is aiming (holding Select button).</summary>
    public bool IsAiming => isAiming;

    /// <summary>True while a stab is in progress on the owner.</summary>
    public bool IsStabbing => isStabbing;

    [Header("Melee Config")]
    public float forwardOffset = 0.4f;
    public float verticalOffset = -0.3f;
    public bool showDebugGizmos = true;

    [Header("Wrist Roll")]
    [Tooltip("Degrees the blade tilts backward at swing start (wind-up).")]
    public float wristLeadAngle = 40f;
    [Tooltip("Degrees the blade tilts forward at swing end (follow-through).")]
    public float wristFollowAngle = -30f;

    // ---- Synced state ----

    /// <summary>
    /// Current swing progress in [0, 1]. 0 = idle.
    /// Set to a small epsilon (1e-3) at swing start so observers see
    /// the swing as active right away.
    /// </summary>
    public readonly SyncVar<float> networkSwingProgress =
        new SyncVar<float>();

    /// <summary>
    /// Start angle of the current swing in radians.
    /// 0 = strike from right, π = strike from left.
    /// </summary>
    public readonly SyncVar<float> networkSwingAngle =
        new SyncVar<float>();

    /// <summary>True while the synced state is a stab rather than a swing.</summary>
    public readonly SyncVar<bool> networkIsStabbing =
        new SyncVar<bool>();

    // ---- Cached components ----
    private PController_HandSync       handSync;
    private P_PlayerInvController       inv;
    private PController_HeldItemRenderer heldItemRenderer;
    private InputAction                slashAction;
    private InputAction                stabAction;

    // ---- Owner state ----
    private bool      isSwinging = false;
    private float     swingStartTime;
    private float     swingAngleRad;
    private MeleeData activeMeleeData;

    // ---- Owner aiming state ----
    private bool  isAiming            = false;
    private float currentAimAngleDeg  = 0f;

    // ---- Owner stab state ----
    private bool  isStabbing          = false;
    private float stabStartTime;

    // ------------------------------------------------------------------------

    void OnEnable()
    {
        handSync = GetComponent<PController_HandSync>();
        inv      = GetComponent<P_PlayerInvController>();
        heldItemRenderer = GetComponent<PController_HeldItemRenderer>();
        slashAction    = InputSystem.actions.FindAction("Select");
        stabAction     = InputSystem.actions.FindAction("ADS");
    }

    /// <summary>
    /// Clearing only when me == this keeps a release on one instance from wiping another instance's
    /// claim.
    /// </summary>
    public override void OnOwnershipClient(FishNet.Connection.NetworkConnection prevOwner)
    {
        if (base.IsOwner)
            me = this;
        else if (me == this)
            me = null;
    }

    /// <summary>
    /// Runs for the owner and for every observer.
    /// </summary>
    public override bool ShouldRun() => true;

    /// <summary>
    /// While aiming we need mouse delta for the UI; signal manager to keep looking.
    /// </summary>
    public override bool ShouldLookInputBeActive() => isAiming;

    // ------------------------------------------------------------------------
    // Owner API

    /// <summary>
    /// Starts a swing with the selected melee item from the given aimed
    /// angle in degrees.
    /// </summary>
    public void StartSwing(float angleDegrees)
    {
        // Only the owner starts swings; observers get swing state solely through the synced values
        // written by SetSwingState.
        if (!base.IsOwner) return;
        ItemDefinition heldItem = inv.UsableSelectedItem?.def;
        if (heldItem?.Get<UseData>()?.useType != "melee") return;
        MeleeData data = heldItem.Get<MeleeData>();
        if (data == null) return;

        // The swing keeps the data it started with; OwnerPerform reads duration, radius and easing
        // from it every frame and cancels if the item stops being melee.
        activeMeleeData = data;

        swingAngleRad  = angleDegrees * Mathf.Deg2Rad;
        swingStartTime = Time.time;
        isSwinging     = true;

        // Immediately set networkSwingAngle and kick progress off with epsilon.
        SetSwingState(swingAngleRad, 1e-3f);
    }

    /// <summary>
    /// Sent by the owner and applied on the server, which writes the SyncVars for observers. stab
    /// defaults to false, so the swing and reset calls also leave stab mode.
    /// </summary>
    [ServerRpc]
    void SetSwingState(float angle, float progress, bool stab = false)
    {
        networkSwingAngle.Value    = angle;
        networkSwingProgress.Value = progress;
        networkIsStabbing.Value    = stab;
    }

    // ------------------------------------------------------------------------
    // Public API

    public override void Perform()
    {
        // Input is read first so a press or release takes effect this same frame. Only one mode
        // runs at a time: aiming, then stab, then swing.
        if (base.IsOwner)
        {
            HandleAimingInput();
            if (isAiming)
                OwnerAimPerform();
            else if (isStabbing)
                OwnerStabPerform();
            else
                OwnerPerform();
        }
        else
        {
            // Observers pick the path from the replicated stab flag, not from local state.
            if (networkIsStabbing.Value)
                RemoteStabPerform();
            else
                RemotePerform();
        }
    }

    void HandleAimingInput()
    {
        ItemDefinition heldItem = inv.UsableSelectedItem?.def;
        bool hasMeleeItem = heldItem?.Get<UseData>()?.useType == "melee";

        // Aiming starts only when no swing, stab or aim is running, Select was pressed this frame,
        // the active look controller's priority is not above this one's, and a melee item is held.
        if (!isSwinging && !isStabbing && !isAiming &&
            slashAction.WasPressedThisFrame() &&
            mgr.activeLookInputController.priority <= priority &&
            hasMeleeItem)
        {
            StartAiming();
        }

        // Releasing Select ends aiming and swings at the last aimed angle in the same frame.
        if (isAiming && slashAction.WasReleasedThisFrame())
            FinishAiming();

        // Runs after the aim check, so if Select and ADS are pressed in the same frame aiming
        // wins, because isAiming is already true.
        if (!isSwinging && !isStabbing && !isAiming &&
            stabAction.WasPressedThisFrame() &&
            mgr.activeLookInputController.priority <= priority &&
            hasMeleeItem)
        {
            StartStab();
        }
    }

    void StartAiming()
    {
        isAiming           = true;
        // Each aim starts at angle 0. Without the aim UI or a mouse the angle stays 0 and the
        // swing goes from that point.
        currentAimAngleDeg = 0f;
        if (MeleeAimUI.instance != null)
            MeleeAimUI.instance.Show();
    }

    void FinishAiming()
    {
        isAiming = false;
        if (MeleeAimUI.instance != null)
            MeleeAimUI.instance.Hide();
        // If the held item is no longer melee or has no MeleeData, StartSwing returns and aiming
        // just ends with no swing.
        StartSwing(currentAimAngleDeg);
    }

    void OwnerAimPerform()
    {
        // Drive reticle with raw mouse delta.
        if (MeleeAimUI.instance != null)
        {
            Mouse mouse = Mouse.current;
            if (mouse != null)
            {
                Vector2 rawDelta = mouse.delta.ReadValue();
                MeleeAimUI.instance.UpdateAimPosition(rawDelta);
                currentAimAngleDeg = MeleeAimUI.instance.GetCurrentAngle();
            }
        }

        // Show hand at the current aimed position as a preview.
        MeleeData data = inv.UsableSelectedItem?.def?.Get<MeleeData>();
        if (data != null)
        {
            // The preview shows the swing's start point (t = 0) with the wind-up roll. Nothing is
            // sent to the server while aiming, so observers see no preview.
            float aimRad      = currentAimAngleDeg * Mathf.Deg2Rad;
            Vector3 handPos   = ComputeHandPosition(aimRad, data.swingRadius, 0f);
            handSync.MoveRightHandTo(handPos);
            SetHeldItemForward(ComputeSwingDirection(aimRad), 0f);
        }
    }

    void OwnerPerform()
    {
        if (!isSwinging) return;

        // Cancel if the item was switched mid-swing.
        ItemDefinition heldItem = inv.UsableSelectedItem?.def;
        if (heldItem?.Get<UseData>()?.useType != "melee")
        {
            CancelSwing();
            return;
        }

        float elapsed = Time.time - swingStartTime;
        // t is the linear time fraction, clamped so it holds at 1 after the duration. Example:
        // swingDuration 0.5 s and 0.25 s elapsed gives t 0.5, and EaseInOut also gives 0.5.
        float t       = Mathf.Clamp01(elapsed / activeMeleeData.swingDuration);
        float easedT  = ApplyEasing(t, activeMeleeData.swingEasing);

        Vector3 worldTarget = ComputeHandPosition(swingAngleRad,
                                                   activeMeleeData.swingRadius,
                                                   easedT);
        handSync.MoveRightHandTo(worldTarget);

        // Keep updating orientation during swing so it stays in sync.
        SetHeldItemForward(ComputeSwingDirection(swingAngleRad), easedT);

        // Keep broadcasting so a late-joining observer sees the current state.
        // Epsilon floor prevents progress from hitting exactly 0 mid-swing.
        SetSwingState(swingAngleRad, Mathf.Max(1e-3f, easedT));

        // The end test uses raw t, so the swing lasts exactly swingDuration. The final (0, 0)
        // state follows the last progress update sent this frame and returns observers to idle.
        if (t >= 1f)
        {
            isSwinging      = false;
            activeMeleeData = null;
            SetSwingState(0f, 0f);
        }
    }

    // ------------------------------------------------------------------------
    // Remote observer

    void RemotePerform()
    {
        // The owner floors active progress at 1e-3, so only idle or a reset reads as 0 here.
        float progress = networkSwingProgress.Value;

        // 0 = idle: leave the hand to HandSync.
        if (progress <= 0f) return;

        MeleeData data   = inv.UsableSelectedItem?.def?.Get<MeleeData>();
        // Radius comes from this client's view of the swinging player's selected item, with 0.4 as
        // the fallback.
        float     radius = data != null ? data.swingRadius : 0.4f;

        // Progress arrives already eased by the owner, so no easing is applied again.
        Vector3 target = ComputeHandPosition(networkSwingAngle.Value, radius, progress);
        handSync.MoveRightHandTo(target);

        SetHeldItemForward(ComputeSwingDirection(networkSwingAngle.Value), progress);
    }

    // ------------------------------------------------------------------------
    // Hand computation

    /// <summary>
    /// The view the hand moves in front of: the owner's camera, or the
    /// swinging player's own head where an observer shows the swing.
    /// </summary>
    Transform View => IsOwner ? Camera.main?.transform : mgr.headTransform;

    /// <summary>
    /// Writes overrideFwd and overrideUp to the held item renderer so the mesh
    /// follows the swing with a wrist roll: the roll goes from the lead angle
    /// at wind-up to the follow angle at the end. The roll axis is
    /// perpendicular to the swing direction and the camera forward.
    /// </summary>
    void SetHeldItemForward(Vector3 swingDir, float t)
    {
        if (heldItemRenderer == null) return;
        Transform cam = View;
        if (cam == null) return;

        // Example: lead 40 and follow -30 give a roll of 40 at t 0, 5 at t 0.5 and -30 at t 1.
        float roll   = Mathf.Lerp(wristLeadAngle, wristFollowAngle, t);
        // swingDir lies in the view's right/up plane, so it is perpendicular to the view forward
        // and the cross product is not zero.
        Vector3 axis = Vector3.Cross(swingDir, cam.transform.forward).normalized;
        Quaternion rot = Quaternion.AngleAxis(roll, axis);

        Vector3 rolledFwd = rot * swingDir;
        Vector3 rolledUp  = rot * cam.transform.forward;

        heldItemRenderer.overrideFwd = mgr.SubLocalDir(rolledFwd);
        heldItemRenderer.overrideUp  = mgr.SubLocalDir(rolledUp);
    }

    /// <summary>
    /// Direction the hand travels during the swing: from the start point
    /// at startAngleRad toward the opposite side of the circle.
    /// </summary>
    Vector3 ComputeSwingDirection(float startAngleRad)
    {
        Transform cam = View;
        Vector3 camR = cam.transform.right;
        Vector3 camU = cam.transform.up;
        // Example: angle 0 gives -right, so the hand moves from the right side toward the left. An
        // angle of π/2 gives -up, a downward strike.
        return -(Mathf.Cos(startAngleRad) * camR + Mathf.Sin(startAngleRad) * camU).normalized;
    }
    /// <summary>
    /// World position of the right hand at swing progress t.
    ///
    /// The hand moves in a straight line from the point at startAngleRad on a
    /// camera-facing circle, through its center, to the opposite point.
    /// </summary>
    Vector3 ComputeHandPosition(float startAngleRad, float radius, float t)
    {
        Transform cam  = View;
        // The forward offset follows the view's pitch, but the vertical offset uses world up. With
        // the defaults the center sits 0.4 ahead and 0.3 below the view.
        Vector3 center = cam.transform.position
                       + cam.transform.forward * forwardOffset
                       + Vector3.up * verticalOffset;

        Vector3 right = cam.transform.right;
        Vector3 up    = cam.transform.up;

        Vector3 startDir = Mathf.Cos(startAngleRad) * radius * right
                         + Mathf.Sin(startAngleRad) * radius * up;

        // A straight line through the center, not an arc: t 0 is the start point, t 0.5 is the
        // center, and t 1 is the opposite point, 2 × radius away.
        return center + Vector3.Lerp(startDir, -startDir, t);
    }

    // ------------------------------------------------------------------------

    void CancelSwing()
    {
        // Resetting the synced state stops observers from drawing a swing that ended early.
        isSwinging       = false;
        activeMeleeData  = null;
        SetSwingState(0f, 0f);
    }

    // ------------------------------------------------------------------------
    // Stab

    /// <summary>
    /// Starts a stab with the selected melee item.
    /// </summary>
    public void StartStab()
    {
        // Same guards as StartSwing. Angle 0 is sent because stabs ignore the angle.
        if (!base.IsOwner) return;
        ItemDefinition heldItem = inv.UsableSelectedItem?.def;
        if (heldItem?.Get<UseData>()?.useType != "melee") return;
        MeleeData data = heldItem.Get<MeleeData>();
        if (data == null) return;

        activeMeleeData = data;
        stabStartTime   = Time.time;
        isStabbing      = true;

        // Kick progress off with epsilon so observers see the stab as active.
        SetSwingState(0f, 1e-3f, true);
    }

    /// <summary>
    /// Moves the right hand forward along the camera forward by stabDistance.
    /// </summary>
    void OwnerStabPerform()
    {
        if (!isStabbing) return;

        ItemDefinition heldItem = inv.UsableSelectedItem?.def;
        if (heldItem?.Get<UseData>()?.useType != "melee")
        {
            CancelStab();
            return;
        }

        float elapsed = Time.time - stabStartTime;
        float t       = Mathf.Clamp01(elapsed / activeMeleeData.stabDuration);
        // Stabs always use EaseOut, whatever swingEasing the item has.
        float easedT  = ApplyEasing(t, SwingEasing.EaseOut);

        // Example: stabDistance 0.8 at t 0.5 eases to 0.75, putting the hand 0.6 ahead of the
        // center.
        Vector3 worldTarget = ComputeStabHandPosition(activeMeleeData.stabDistance, easedT);
        handSync.MoveRightHandTo(worldTarget);

        // Orient blade along camera right, with up along camera forward.
        SetStabOrientation();

        // The stab flag is resent every frame. The final reset uses the default false, so
        // observers leave stab mode.
        SetSwingState(0f, Mathf.Max(1e-3f, easedT), true);

        if (t >= 1f)
        {
            isStabbing      = false;
            activeMeleeData = null;
            SetSwingState(0f, 0f);
        }
    }

    void RemoteStabPerform()
    {
        float progress = networkSwingProgress.Value;
        if (progress <= 0f) return;

        MeleeData data = inv.UsableSelectedItem?.def?.Get<MeleeData>();
        // 0.8 is used when this client sees no MeleeData on the selected item.
        float stabDist = data != null ? data.stabDistance : 0.8f;

        Vector3 target = ComputeStabHandPosition(stabDist, progress);
        handSync.MoveRightHandTo(target);
        SetStabOrientation();
    }

    void SetStabOrientation()
    {
        if (heldItemRenderer == null) return;
        Transform cam = View;
        if (cam == null) return;
        // A fixed pose with no wrist roll: the blade points along view right, and its up points
        // along view forward.
        heldItemRenderer.overrideFwd = mgr.SubLocalDir(cam.transform.right);
        heldItemRenderer.overrideUp = mgr.SubLocalDir(cam.transform.forward);
    }

    /// <summary>
    /// Hand position pushed forward along the camera forward by stabDistance * t.
    /// </summary>
    Vector3 ComputeStabHandPosition(float stabDistance, float t)
    {
        Transform cam  = View;
        Vector3 center = cam.transform.position
                       + cam.transform.forward * forwardOffset
                       + Vector3.up * verticalOffset;
        return center + cam.transform.forward * (stabDistance * t);
    }

    void CancelStab()
    {
        isStabbing      = false;
        activeMeleeData = null;
        SetSwingState(0f, 0f);
    }

    // ------------------------------------------------------------------------

    static float ApplyEasing(float t, SwingEasing easing)
    {
        switch (easing)
        {
            case SwingEasing.EaseInOut:
                // Quadratic in then out. Example: t 0.25 gives 0.125, t 0.5 gives 0.5, and t 0.75
                // gives 1 − 0.5²/2 = 0.875.
                return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case SwingEasing.EaseOut:
                // Example: t 0.5 gives 0.75, so most of the distance is covered early.
                return 1f - (1f - t) * (1f - t);
            case SwingEasing.Constant:
            // Unlisted easing values fall back to linear.
            default:
                return t;
        }
    }

    // ------------------------------------------------------------------------

    void OnDrawGizmos()
    {
        if (!showDebugGizmos || !Application.isPlaying) return;

        Camera cam = Camera.main;
        if (cam == null) return;

        // With no active melee data the circle is drawn at radius 0.4.
        float radius = activeMeleeData != null ? activeMeleeData.swingRadius : 0.4f;
        Vector3 center = cam.transform.position
                       + cam.transform.forward * forwardOffset
                       + Vector3.up * verticalOffset;
        Vector3 right  = cam.transform.right;
        Vector3 up     = cam.transform.up;

        // Draw arc circle (faint).
        Gizmos.color = new Color(1f, 1f, 1f, 0.3f);
        int segments = 64;
        for (int i = 0; i < segments; i++)
        {
            // 64 segments, each spanning 2π/64 radians of the circle.
            float a0 = (i       / (float)segments) * Mathf.PI * 2f;
            float a1 = ((i + 1) / (float)segments) * Mathf.PI * 2f;
            Vector3 p0 = center + Mathf.Cos(a0) * radius * right + Mathf.Sin(a0) * radius * up;
            Vector3 p1 = center + Mathf.Cos(a1) * radius * right + Mathf.Sin(a1) * radius * up;
            Gizmos.DrawLine(p0, p1);
        }

        // Highlight current swing.
        if (isSwinging && activeMeleeData != null)
        {
            Vector3 meleeDir = Mathf.Cos(swingAngleRad) * radius * right
                               + Mathf.Sin(swingAngleRad) * radius * up;
            Vector3 startPos = center + meleeDir;
            Vector3 endPos   = center - meleeDir;

            Gizmos.color = Color.green;
            Gizmos.DrawLine(startPos, endPos);

            // Animated dot showing current hand position.
            float easedT = ApplyEasing(
                Mathf.Clamp01((Time.time - swingStartTime) / activeMeleeData.swingDuration),
                activeMeleeData.swingEasing);
            Vector3 handPos = Vector3.Lerp(startPos, endPos, easedT);
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(center, handPos);
            Gizmos.DrawSphere(handPos, 0.03f);

            // Start and end markers.
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(startPos, 0.025f);
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(endPos, 0.025f);
        }

        // Stab trajectory during stab.
        if (isStabbing && activeMeleeData != null)
        {
            float stabDist = activeMeleeData.stabDistance;
            Vector3 stabStart = center;
            Vector3 stabEnd   = center + cam.transform.forward * stabDist;

            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(stabStart, stabEnd);

            float easedT = ApplyEasing(
                Mathf.Clamp01((Time.time - stabStartTime) / activeMeleeData.stabDuration),
                SwingEasing.EaseOut);
            Vector3 handPos = Vector3.Lerp(stabStart, stabEnd, easedT);
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(handPos, 0.03f);
        }

        // Circle center.
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(center, 0.02f);
    }
}
