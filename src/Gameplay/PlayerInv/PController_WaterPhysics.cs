/*
 * Drives swimming: it claims physics control whenever the knees are not in air, reads Move and
 * Rise as movement controller or one-shot overrideInputs otherwise, and moves the manager's
 * physics proxy camera-relatively, scaled by a repeating stroke curve, copying the proxy's
 * position back to the player.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// the thing that controls physics inputs on the player
// also controls movement inputs, since then they're essentially swapped atomically
public class PController_WaterPhysics : PController
{
    // settings
    public Transform headCameraTransform;
    public Transform kneesTransform;

    // state
    private InputAction moveAction;
    private InputAction riseAction;
    private float waterMoveStartTime;
    public bool inWater;
    public Vector3 subRelativePos;
    public Vector3 overrideInputs;

    private void OnEnable()
    {
        moveAction = InputSystem.actions.FindAction("Move");
        riseAction = InputSystem.actions.FindAction("Rise");
    }

    public override bool ShouldControlPhysics()
    {
        // Also caches the result in inWater, which ShouldMovementInputBeActive reads, so this must
        // run first for that answer to be current.
        var kneesInWater = !SubBehaviour.AnyAirAt(kneesTransform.position);
        inWater = kneesInWater;
        return kneesInWater;
    }

    public override bool ShouldRun() => IsController;

    public override bool ShouldMovementInputBeActive()
    {
        return inWater && !Seat.anyActiveSeats;
    }

    public override void Perform()
    {
        var isMovementController = mgr.activeMovementInputController == this;
        var isPhysicsController = mgr.activePhysicsController == this;

        var movementInput = isMovementController
            ? moveAction.ReadValue<Vector2>()
            : new Vector2(overrideInputs.x, overrideInputs.z);
        var riseInput = isMovementController
            ? riseAction.ReadValue<Vector2>().y
            : overrideInputs.y;
        // Cleared after reading, so each set of overrides applies to one Perform only.
        overrideInputs = Vector3.zero;

        // physics
        if (isPhysicsController)
        {
            // Normalizing keeps combined axes from moving faster than a single one.
            var input = (headCameraTransform.right * movementInput.x
                         + headCameraTransform.forward * movementInput.y
                         + headCameraTransform.up * riseInput).normalized;
            if (input.magnitude > 0)
            {
                // compute stroke phase
                var strokeWaveVal = Mathf.Clamp01((Time.time - waterMoveStartTime) / waterStrokeDuration);
                // After a full stroke, or a pause longer than one, a new stroke begins at full
                // speed.
                if (strokeWaveVal == 1)
                {
                    waterMoveStartTime = Time.time;
                    strokeWaveVal = 0;
                }

                // Speed falls linearly from 1.0 at stroke start to 0.3 at its end; 0.75 s into a
                // 1.5 s stroke gives 0.65.
                var strokeSpeedModifier = (1f - strokeWaveVal) * 0.7f + 0.3f;

                var move = input * Time.deltaTime * strokeSpeedModifier * swimSpeedModifier;
                mgr.physicsProxy.Move(move);
                transform.position = mgr.physicsProxy.transform.position;
            }
        }
    }

    // config
    public float swimSpeedModifier = 0.4f;
    public float waterStrokeDuration = 1.5f;
}
