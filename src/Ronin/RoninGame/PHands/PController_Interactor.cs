/*
 * Each tick on the owning client, casts a ray from just ahead of the camera, or from an override
 * ray, and picks the nearest interactable that no solid collider hides. It also remembers the
 * nearest diegetic container hit. A click is passed to the hovered Interactable or NetInteractable
 * along with the current shift/ctrl modifier. The ray, range and disabled overrides last one tick:
 * each LatePerform clears them, so callers must set them again before every tick. The static me
 * points at the locally owned instance.
 */
using FishNet.Connection;
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_Interactor : PController
{
    public enum Mod { None, Ctl, Shift, ShiftCtl }

    public static PController_Interactor me;


    public float range = 3f;
    public Interactable hoveredInteractable;
    public NetInteractable hoveredNetInteractable;
    public LayerMask interactableLayerMask;
    public string nearestName = "";

    public float lastHoverTime = -1f;

    InputAction actionShift;
    InputAction actionCtl;
    InputAction actionClick;

    PController_HeldItemRenderer heldItemRenderer;

    public Ray? overrideRay;
    public float? overrideRange;

    public bool overrideDisabled;

    public Transform cam;


    DiegeticContainer lastDiegeticContainer;
    Vector3 lastDiegeticContainerPos;
    Vector3 lastDiegeticContainerForward;

    /// <summary>
    /// A container stays hovered only while the player is within 0.5 units of where it was last hit
    /// and still faces a direction whose dot product with the facing at that time is at least 0.7.
    /// </summary>
    public DiegeticContainer HoveredDiegeticContainer
    {
        get
        {
            // try to let people hover and take stuff out w/ inventory ui open
            if ((transform.position - lastDiegeticContainerPos).magnitude > 0.5f)
                return null;

            // only do this if we're still aiming in the same spot
            if (Vector3.Dot(transform.forward, lastDiegeticContainerForward) < 0.7f)
                return null;

            return lastDiegeticContainer;
        }
    }

    void OnEnable()
    {
        actionCtl = InputSystem.actions.FindAction("SelectCtl");
        actionShift = InputSystem.actions.FindAction("SelectShift");
        actionClick = InputSystem.actions.FindAction("Select");

        heldItemRenderer = GetComponent<PController_HeldItemRenderer>();
        cam = Camera.main.transform;
    }

    /// <summary>
    /// Keeps me pointing at the locally owned instance and clears it if this instance loses
    /// ownership.
    /// </summary>
    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        if (IsOwner)
            me = this;
        else if (me == this)
            me = null;
    }

    public Mod Modifier
    {
        get
        {
            // Both keys are checked first, otherwise the Ctl branch would hide the combined case.
            if (actionCtl.IsPressed() && actionShift.IsPressed())
                return Mod.ShiftCtl;
            if (actionCtl.IsPressed())
                return Mod.Ctl;
            if (actionShift.IsPressed())
                return Mod.Shift;
            return Mod.None;
        }
    }



    
    /// <summary>
    /// Shared hit buffer: hits past 100 are dropped, and since the hits are unordered the loop
    /// compares distances itself.
    /// </summary>
    RaycastHit[] results = new RaycastHit[100];

    public override bool ShouldRun() => IsOwner;

    public override void LatePerform()
    {
        // If any gate fails, hover state and every override are cleared and no raycast is done
        // this tick.
        if (mgr.activeLookInputController == null ||
            mgr.activeLookInputController.priority > priority ||
            CameraMgr.instance.lastActivePoint?.allowsActions != true ||
            overrideDisabled ||
            DiegeticEscapeMenu.showing
           )
        {
            // reset overrides
            overrideRay = null;
            overrideRange = null;
            hoveredInteractable = null;
            hoveredNetInteractable = null;
            overrideDisabled = false;
            return;
        }
           
        // forget stale hovered interactable after some time
        if (Time.time - lastHoverTime > 0.1f)
        {
            // If nothing new is found, the previous hover survives for up to 0.1 seconds before
            // being dropped.
            hoveredInteractable = null;
            hoveredNetInteractable = null;
        }

        Interactable newInteractable = null;
        NetInteractable newNetInteractable = null;

        // we default to the position of the camera instead of the head 
        // so it's less weird when hit by the motion of the head position
        // but then move forward slightly because so many ragdolls block the body
        var origin = overrideRay.HasValue ? overrideRay.Value.origin : cam.position + cam.forward * 0.25f;
        var direction = overrideRay.HasValue ? overrideRay.Value.direction : cam.forward;
        // Override values are read here and then cleared just below, so they affect only this
        // tick.
        var maxDist = overrideRange.HasValue ? overrideRange.Value : range;

        float? nearestDist = null;
        DiegeticContainer newDiegeticContainer = null;
        float? nearestDiegeticDist = null;

        // reset for next time
        overrideRay = null;
        overrideRange = null;
        overrideDisabled = false;

        // Triggers are included because interactables can be trigger colliders.
        var count = Physics.RaycastNonAlloc(origin, direction, results, maxDist, interactableLayerMask, QueryTriggerInteraction.Collide);
        for (int i = 0; i < count; i++)
        {
            var go = results[i].collider.gameObject;
            // Only this player's own held object is skipped; other players' held items can still
            // be hit.
            var heldItemMarker = go.GetComponentInParent<PController_HeldItemRenderer.HeldItemMarker>();

            // ignore collision with held items
            if (heldItemMarker != null && heldItemMarker.gameObject == heldItemRenderer.renderedGoParent)
                continue;

            // A closer solid collider without interactables clears the candidate and blocks
            // farther hits. Example: a wall at 1.0 and a trigger button at 2.0 give nothing
            // hovered, in either hit order. On a collider with both component types, the
            // NetInteractable wins because it is checked last.
            if (nearestDist == null || results[i].distance < nearestDist)
            {
                // raycast found non-trigger, which can block
                if (!results[i].collider.isTrigger)
                {
                    newInteractable = null;
                    newNetInteractable = null;
                    nearestDist = results[i].distance;
                    nearestName = results[i].collider.gameObject.name;
                }

                if (go.TryGetComponent<Interactable>(out var interactable))
                {
                    newInteractable = interactable;
                    newNetInteractable = null;
                    nearestDist = results[i].distance;
                    nearestName = results[i].collider.gameObject.name;
                }

                if (go.TryGetComponent<NetInteractable>(out var netInteractable))
                {
                    newInteractable = null;
                    newNetInteractable = netInteractable;
                    nearestDist = results[i].distance;
                    nearestName = results[i].collider.gameObject.name;
                }
            }

            // Containers are tracked separately and are not blocked by solid hits.
            if (nearestDiegeticDist == null || results[i].distance < nearestDiegeticDist)
            {
                var d = results[i].transform.GetComponentInParent<DiegeticContainer>();
                if (d != null)
                {
                    nearestDiegeticDist = results[i].distance;
                    newDiegeticContainer = d;
                }
            }
        }

        // When no container is hit, the last one is kept, and the getter filters it by distance
        // and facing.
        if (newDiegeticContainer)
        {
            lastDiegeticContainer = newDiegeticContainer;
            lastDiegeticContainerForward = transform.forward;
            lastDiegeticContainerPos = transform.position;
        }

        if (newInteractable != null || newNetInteractable != null)
        {
            hoveredInteractable = newInteractable;
            hoveredNetInteractable = newNetInteractable;
            lastHoverTime = Time.time;

            var interactPressed = false;

            // At least one of the two is non-null in this branch, so one of the two calls is
            // always reached.
            var hoveredCanTakeItems = hoveredInteractable != null ?
                hoveredInteractable.CanTakeItems() :
                hoveredNetInteractable.CanTakeItems();

            // if we're dragging then ignore clicks that start
            // on a non-inventory/slot interactable, but let them end there
            if (PController_Alt.me?.DragSourceSlot is { } s)
            {
                // While dragging from a slot, only a release over a target that takes items
                // counts, so the drop lands there and presses on other interactables are ignored.
                if (hoveredCanTakeItems && actionClick.WasReleasedThisFrame())
                {
                    interactPressed = true;
                }
            }
            else
            {
                if (actionClick.WasPressedThisFrame())
                {
                    interactPressed = true;
                }
            }

            if (interactPressed)
            {
                // Only one of the two can be non-null, so at most one Interact call runs.
                if (newInteractable != null && newInteractable.CanInteract())
                    newInteractable.Interact(Modifier);

                if (newNetInteractable != null && newNetInteractable.CanInteract())
                    newNetInteractable.Interact(Modifier);
            }
        }
    }

}
