/*
 * Turns look input, or a one-tick override, into head pitch and body yaw for the controlling
 * instance. The animator keeps its world facing while the body turns, until it drifts too far or
 * the player moves; it is then turned back toward the body. The static me points at the locally
 * owned instance.
 */
using FishNet.Connection;
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_Look : PController
{
    public static PController_Look me;

    InputAction lookAction;

    public Transform headTransform;

    bool aligningYRot;

    public Vector2? overrideInput = null;

    void OnEnable()
    {
        lookAction = InputSystem.actions.FindAction("Look");
    }

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        if (IsOwner)
            me = this;
        else if (me == this)
            me = null;
    }

    public override bool ShouldRun() => IsController;

    public override bool ShouldLookInputBeActive() => (!Seat.anyActiveSeats && !DebugMenu.ShowDebugMenu);

    public override void Perform()
    {
        Vector2 lookValue = Vector2.zero;

        if (mgr.activeLookInputController == this && IsOwner)
            lookValue = lookAction.ReadValue<Vector2>();
        else if (overrideInput != null)
            lookValue = overrideInput.Value;

        // The override input lasts one tick and is cleared whether or not it was used.
        overrideInput = null;

        // x vert
        float xRot = headTransform.localEulerAngles.x - (headTransform.localEulerAngles.x > 180 ? 360 : 0);
        // The line above maps the stored 0 to 360 pitch to -180 to 180, so 350 becomes -10 before
        // clamping to ±89.
        float sense = EscapeMenuMouseSense.Sense;
        xRot = Mathf.Clamp(xRot - lookValue.y * sense, -89, 89);
        headTransform.localEulerAngles = new Vector3(xRot, 0, 0);

        // y horiz
        var oldAnimFwd = mgr.animator.transform.eulerAngles;
        transform.eulerAngles += Vector3.up * lookValue.x * sense;
        // Restoring the animator's world rotation keeps the model still while the body yaws
        // underneath it.
        mgr.animator.transform.eulerAngles = oldAnimFwd;

        // if too off locally then rotate back
        var relOff = mgr.animator.transform.localEulerAngles.y - (mgr.animator.transform.localEulerAngles.y > 180 ? 360 : 0);
        var relOffAbs = Mathf.Abs(relOff);
        // Realignment starts once the model is more than 60 degrees off or the player moves faster
        // than 0.1, and stops under 1 degree.
        if (relOffAbs > 60)
            aligningYRot = true;

        if (mgr.lastUpdateLocalMovementSpeed > 0.1f)
            aligningYRot = true;

        if (aligningYRot && relOffAbs < 1)
            aligningYRot = false;

        // Turns back at up to 360 degrees per second without overshooting: an offset of 70 with a
        // delta time of 0.02 moves 7.2 degrees this tick.
        if (aligningYRot)
            mgr.animator.transform.localEulerAngles -= Vector3.up * Mathf.Min(relOffAbs, Time.deltaTime * 360f) * Mathf.Sign(relOff);
    }
}
