/*
 * While a seat is in use, walks the controlling player onto their seat spot and turns their view
 * to face along it, writing override inputs for the physics and look controllers. It also moves
 * the hands onto the seat's hand spots.
 */
using UnityEngine;
using FishNet.Connection;

public class PController_BrainInput : PController
{
    /// <summary>
    /// The instance owned by the local client. It is cleared only if it still points here, so an
    /// instance set by another ownership change is kept.
    /// </summary>
    public static PController_BrainInput me;

    private PController_GroundedPhysics groundedPhysics;
    private PController_WaterPhysics waterPhysics;
    private PController_HandSync handSync;
    private PController_Look look;

    public Vector2 dbg_overrideLook;

    private void OnEnable()
    {
        groundedPhysics = GetComponent<PController_GroundedPhysics>();
        waterPhysics = GetComponent<PController_WaterPhysics>();
        handSync = GetComponent<PController_HandSync>();
        look = GetComponent<PController_Look>();
    }

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        if (IsOwner)
            me = this;
        else if (me == this)
            me = null;
    }

    public override bool ShouldRun() => IsController;
    /// <summary>
    /// Both kinds of input are claimed only while Seat.anyActiveSeats is true; GroundedPhysics
    /// claims movement in the opposite case.
    /// </summary>
    public override bool ShouldLookInputBeActive() => Seat.anyActiveSeats;
    public override bool ShouldMovementInputBeActive() => Seat.anyActiveSeats;

    public float walkSpeed = 3f;

    public override void Perform()
    {
        Seat s = Seat.MySeat();
        if (s?.spot == null) return;

        Vector3 dif = s.spot.position - transform.position;
        if (dif.magnitude > 0.025f && mgr.activeMovementInputController == this)
        {
            // Speed is ten times the distance, capped at walkSpeed: 0.1 away gives 1, and 0.5 away
            // gives 5, capped to 3. Steering stops within 0.025 of the spot.
            Vector3 input = dif.normalized * Mathf.Min(dif.magnitude * 10f, walkSpeed);
            groundedPhysics.overrideInputs = input;
            waterPhysics.overrideInputs = input;
        }

        // Yaw input is zero once the head's right axis is perpendicular to the seat's facing, and
        // pitch pushes the view toward level. Both are scaled by 100.
        look.overrideInput = dbg_overrideLook = new Vector2(Vector3.Dot(mgr.headTransform.right, s.spot.forward), -mgr.headTransform.forward.y) * 100f;

        if (mgr.activeLookInputController == this)
        {
            if (s.rightHandSpot != null) handSync.MoveRightHandTo(s.rightHandSpot.position);
            if (s.leftHandSpot != null) handSync.MoveLeftHandTo(s.leftHandSpot.position);
        }
    }
}
