/*
 * Moves the player on foot through mgr.physicsProxy. It uses Move and Sprint input while it is the
 * movement controller, and otherwise uses overrideInputs, which last one frame. Perform
 * sphere-casts down to update grounded, moves the proxy, then copies the proxy's position back to
 * this transform. FixedPerform builds up fall speed while airborne, resets it when grounded or on
 * a ladder, then clears onLadder until a ladder trigger sets it again.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_GroundedPhysics : PController
{
    public float walkingSpeed = 1f;
    public float runningSpeed = 3f;
    public float gravity = 10f;

    public float groundSphereRadius = .5f;
    public bool debugShowGroundDetectionSphere = true;
    public float groundDetectRange = 1;
    public float groundOffset = .5f;
    public float groundDetectStartY = .5f;

    private InputAction moveAction;
    private InputAction runAction;

    public float accumulatedGravity;
    public bool grounded;
    private float groundedTime;

    private GameObject dbgSphere;
    public Material debugGroundSphereMat;

    public bool onLadder;

    public Vector3 overrideInputs;

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.GetComponent<Prototype_Ladder>())
            onLadder = true;
    }

    private void OnEnable()
    {
        moveAction = InputSystem.actions.FindAction("Move");
        runAction = InputSystem.actions.FindAction("Sprint");

        if (debugShowGroundDetectionSphere)
        {
            dbgSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            dbgSphere.transform.parent = transform;
            dbgSphere.transform.localPosition = Vector3.up * .25f;
            // Scaled to the cast sphere's diameter. The collider is removed and the material
            // copied, so the per-frame recoloring affects only this sphere.
            dbgSphere.transform.localScale = Vector3.one * 2f * groundSphereRadius;

            Renderer r = dbgSphere.GetComponent<Renderer>();
            r.material = debugGroundSphereMat = Instantiate(r.material);
            Destroy(dbgSphere.GetComponent<Collider>());
        }
    }

    private void OnDisable()
    {
        if (dbgSphere)
        {
            Destroy(dbgSphere);
            Destroy(debugGroundSphereMat);
        }
    }

    public override bool ShouldRun() => IsController;
    public override bool ShouldMovementInputBeActive() => !Seat.anyActiveSeats;
    public override bool ShouldControlPhysics() => true;

    public override void Perform()
    {
        Vector3 move = Vector3.zero;
        if (mgr.activeMovementInputController == this)
        {
            Vector2 input = moveAction.ReadValue<Vector2>();
            if (!onLadder)
                move = (transform.right * input.x + transform.forward * input.y) * (runAction.IsPressed() ? runningSpeed : walkingSpeed);
            else
                move = (mgr.headTransform.right * input.x + mgr.headTransform.forward * input.y) * (runAction.IsPressed() ? runningSpeed : walkingSpeed);
        }
        else
        {
            move = overrideInputs;
        }

        // Cleared every frame, so another controller must write it each frame to keep the player
        // moving.
        overrideInputs = Vector3.zero;

        // The proxy is turned off during the ground cast so the cast does not hit it.
        mgr.physicsProxy.enabled = false;

        Color rayColor = Color.yellow;
        Ray r = new Ray(transform.position + Vector3.up * groundDetectStartY, Vector3.down);
        // With the defaults, the cast starts 0.5 above the position and travels 1.5, reaching 1
        // below it.
        if (Physics.SphereCast(r, groundSphereRadius, out _, groundDetectRange + groundDetectStartY))
        {
            grounded = true;
            groundedTime = Time.time;
            rayColor = Color.green;
        }
        else if (groundedTime < Time.time - 0.1f)
        {
            // Reached only 0.1 s after the last hit. A hit at 5.00 followed by a miss at 5.05
            // stays grounded (yellow), while a miss at 5.11 clears it (red).
            grounded = false;
            groundedTime = 0f;
            rayColor = Color.red;
        }

        if (debugShowGroundDetectionSphere)
        {
            dbgSphere.transform.localScale = Vector3.one * 2f * groundSphereRadius;
            dbgSphere.transform.position = r.origin;
            debugGroundSphereMat.color = rayColor;
        }

        mgr.physicsProxy.enabled = true;
        if (mgr.activePhysicsController == this)
        {
            // Downward speed is at least a tenth of gravity, 1 by default, even when grounded.
            // While falling with 0.02 s fixed steps it grows by 0.2 each step.
            Vector3 gravityMove = Vector3.down * Mathf.Max(accumulatedGravity, gravity * .1f);
            if (onLadder) gravityMove = Vector3.zero;
            mgr.physicsProxy.Move((move + gravityMove) * Time.deltaTime);
            // The position the proxy reaches after Move becomes the player's position.
            transform.position = mgr.physicsProxy.transform.position;
        }
    }

    public override void FixedPerform()
    {
        if (mgr.activePhysicsController == this && (grounded || onLadder) == false)
            accumulatedGravity += gravity * Time.fixedDeltaTime;
        else
            accumulatedGravity = 0f;
        onLadder = false;
    }
}
