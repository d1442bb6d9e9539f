/*
 * While the Ping input is held, Perform aims a ray from the main camera and stores a point along
 * it as the ping target. LatePerform then moves the right hand to that point through the hand sync
 * component, and the target is dropped once the player moves away.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_Ping : PController
{
    InputAction pingAction;
    Vector3 posAtLastPing;
    Vector3? pingLocation;
    PController_HandSync handSync;

    void OnEnable()
    {
        pingAction = InputSystem.actions.FindAction("Ping");
        handSync = GetComponent<PController_HandSync>();
    }

    public override void Perform()
    {
        // Pings only when an active look controller exists whose priority value is lower than this
        // component's; the target is re-aimed on every frame the button stays down.
        if (mgr.activeLookInputController != null && mgr.activeLookInputController.priority < priority && pingAction.IsPressed())
        {
            var cameraRay = new Ray(Camera.main.transform.position, Camera.main.transform.forward);

            // The fallback equals the raycast range, so a miss puts the ping 50 units along the
            // view.
            float distToGround = 50;
            if (Physics.Raycast(cameraRay, out var hitInfo, 50, ~0, QueryTriggerInteraction.Ignore))
            {
                distToGround = hitInfo.distance;
            }

            // For example, a hit at 10 units gives the point 10 units along the ray, raised by
            // 0.25 units.
            pingLocation = cameraRay.origin + cameraRay.direction * distToGround + Vector3.up * 0.25f;

            posAtLastPing = transform.position;
        }

        if (pingLocation != null)
        {
            // Moving more than 0.1 units from where the ping was set clears it, which releases the
            // hand.
            if ((transform.position - posAtLastPing).magnitude > 0.1f)
            {
                pingLocation = null;
            }
        }
    }

    public override void LatePerform()
    {
        if (pingLocation != null)
        {
            handSync.MoveRightHandTo(pingLocation.Value);
        }
    }
}
