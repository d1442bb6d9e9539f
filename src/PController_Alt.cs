/*
 * Handles a free-cursor mode in which the player points with the mouse instead of looking around.
 * While the AltCursor action is held and no seat is active, it claims look input, shows the cursor
 * and, in Perform, routes clicks to the hotbar drop zone, the hotbar slots or the 3D scene. An
 * inventory slot being dragged is tracked as a drag source slot. The owner keeps it locally, and
 * other clients read it from a SyncVar that the server sets. Releases, single-item drops and
 * shift-click transfers into a hovered container become ContainerManager.InvAction requests. In
 * the scene, a raycast from the head toward the cursor picks a point, and the hand sync component
 * moves the right hand toward it.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_Alt : PController
{
    public static PController_Alt me;

    private InputAction altAction;
    private InputAction selectAction;
    private InputAction selectOneAction;
    private PController_HandSync handSync;
    private PController_Interactor interactor;
    private P_PlayerInvController inv;
    private PController_Melee meleeController;
    /// <summary>
    /// Reach of the scene raycast, also handed to the interactor as its overridden range.
    /// </summary>
    public float range = 4f;

    // Things that relate to dragging
    public readonly SyncVar<int?> dragSourceSlot = new SyncVar<int?>();
    /// <summary>
    /// Owner-side copy of the drag slot, which the owner reads at once without waiting for the
    /// SyncVar to come back from the server.
    /// </summary>
    private int? localDragSourceSlot;

    public int? DragSourceSlot
    {
        // The owner reads the local copy; every other client reads the synced value.
        get => IsOwner ? localDragSourceSlot : dragSourceSlot.Value;
    }
    
    [ServerRpc]
    void ServerSetDragSourceSlot(int? val) {
        dragSourceSlot.Value = val;
    }
    
    /// <summary>
    /// Updates the local copy first, then asks the server to set the SyncVar.
    /// </summary>
    public void SetDragSourceSlot(int? val) {
        localDragSourceSlot = val;
        ServerSetDragSourceSlot(val);
    }
    /// <summary>
    /// With no drag, this is the selected slot's info; during a drag, it is the dragged combined
    /// index split into container id, index and container.
    /// </summary>
    public (int,int,ItemContainer) SelectedOrDraggedSourceInfo => DragSourceSlot == null ? inv.SelectedItemSlotInfo : inv.CombinedIxToContainerIdAndIndex(DragSourceSlot.Value);
    public Item SelectedOrDraggedItem {
        get {
            var (sourceContainerId, sourceIndex, sourceContainerRef) = SelectedOrDraggedSourceInfo;
            // Null when the resolved container is null; otherwise the item in that slot, which may
            // itself be null.
            return sourceContainerRef?[sourceIndex];
        }
    }
    
    public Transform headCamSpot;

    /// <summary>
    /// A release seen at the end of Perform clears the drag at the start of the next Perform, so a
    /// release outside the hotbar still ends the drag.
    /// </summary>
    private bool clearDragSourceNextFrame = false;

    /// <summary>
    /// Reused hit buffer; hits beyond its 100 entries are not reported.
    /// </summary>
    private RaycastHit[] raycastHits = new RaycastHit[100];

    /// <summary>
    /// The actions are looked up by name in the project's input action asset.
    /// </summary>
    void OnEnable()
    {
        altAction = InputSystem.actions.FindAction("AltCursor");
        selectAction = InputSystem.actions.FindAction("Select");
        selectOneAction = InputSystem.actions.FindAction("SelectCtl");
        handSync = GetComponent<PController_HandSync>();
        interactor = GetComponent<PController_Interactor>();
        inv = GetComponent<P_PlayerInvController>();
        meleeController = GetComponent<PController_Melee>();
    }

    /// <summary>
    /// Claims look input only while AltCursor is held and no seat is active; the manager then makes
    /// this the active look controller if no higher-priority running controller also claims it.
    /// </summary>
    public override bool ShouldLookInputBeActive() { return altAction?.IsPressed() == true && !Seat.anyActiveSeats; }

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        // Tracks the locally owned instance in me, and clears it when this instance loses
        // ownership.
        if (IsOwner)
        {
            me = this;
        }
        else if (me == this)
        {
            me = null;
        }
    }

    public override void Perform()
    {
        // While any melee action is in progress nothing here runs, including the deferred drag
        // clear.
        if (meleeController.IsSwinging || meleeController.IsAiming || meleeController.IsStabbing)
        {
            return;
        }

        if (clearDragSourceNextFrame)
        {
            SetDragSourceSlot(null);
            clearDragSourceNextFrame = false;
        }

        // The cursor request and all click handling depend on this controller having won look
        // input in the manager's first pass.
        bool isActive = mgr.activeLookInputController == this;

        CursorManager.SetCursorRequested(this, isActive);

        if (isActive)
        {
            // Prioritized list, if any one pass, we do an optional operation
            if (HotbarUI.instance.dropHovered)
            {
                interactor.overrideDisabled = true; // Override the player's interactor while mouse is over any UI
                HotbarUI.instance.selectedItemIsInHand = true;
                // The drop zone check wins over both the hotbar slots and the scene.
                PerformDropZone();
            }
            else if (HotbarUI.instance.mouseDistance < 20)
            {
                interactor.overrideDisabled = true; // Override the player's interactor while mouse is over any UI
                // Reached when HotbarUI reports a mouseDistance below 20 and the drop zone is not
                // hovered.
                PerformHotbar();
            }
            else if (DragSourceSlot != null)
            {
                // During a drag over the scene, the hotbar selection follows the dragged slot, so
                // the dragged item becomes the one in hand.
                if (inv.SelectedHotbarSlot != DragSourceSlot.Value)
                {
                    inv.SetSelectedHotbarSlot(DragSourceSlot.Value);
                }

                HotbarUI.instance.selectedItemIsInHand = true;
                PerformNormal();
            }
            else {
                HotbarUI.instance.selectedItemIsInHand = true;
                PerformNormal();
            }
        }
        
        // A release anywhere during a drag schedules the clear, which covers releases that no
        // branch above handled.
        if (DragSourceSlot != null && selectAction.WasReleasedThisFrame())
        {
            clearDragSourceNextFrame = true;
        }
    }
    
    private void PerformHotbar()
    {
        int? hoveredIx = HotbarUI.instance.hoveredIx;
        // Nothing happens unless a slot is hovered, so presses and releases between slots are
        // ignored here.
        if (hoveredIx == null) return;
        
        var (hoveredContainerId, hoveredIndex, hoveredContainerRef) = inv.CombinedIxToContainerIdAndIndex(hoveredIx.Value);

        // A press on an empty slot starts neither a drag nor a transfer.
        if (selectAction.WasPressedThisFrame() && hoveredContainerRef[hoveredIndex] != null)
        {
            // A shift-click sends the stack straight to the hovered container instead of starting
            // a drag.
            bool shift = PController_Interactor.me.Modifier == PController_Interactor.Mod.Shift;
            if (shift)
            {
                ShiftClickedSlot(hoveredIx.Value);
            }
            else {
                SetDragSourceSlot(hoveredIx);
            }
        }
        
        // Press and release are checked separately, so pressing and releasing in the same frame
        // sets the drag source and then hits HandleDragReleased's same-slot case, which selects
        // the slot.
        if (DragSourceSlot != null && selectAction.WasReleasedThisFrame())
        {
            HandleDragReleased(hoveredIx);
        }
        
        // Pressing SelectCtl during a drag places one item from the dragged slot on the hovered
        // slot, and the drag continues.
        if (DragSourceSlot != null && selectOneAction.WasPressedThisFrame())
        {
            HandleDragDropOne(hoveredIx);
        }
    }
    
    private void PerformDropZone()
    {
        // Acts only on the frame a drag is released; the drag itself is cleared later by Perform's
        // deferred clear.
        if (DragSourceSlot == null || !selectAction.WasReleasedThisFrame()) return;
        
        var (sourceContainerId, sourceIndex, sourceContainerRef) = inv.CombinedIxToContainerIdAndIndex(DragSourceSlot.Value);
        
        if (sourceContainerRef[sourceIndex] != null)
        {
            // The request names the dragged slot as the source and carries the player's current
            // position as dropWp, with destination container id and index 0 and no expected item.
            ContainerManager.InvAction action = new ContainerManager.InvAction
            {
                sourceContainerId = sourceContainerId,
                sourceIndex = sourceIndex,
                sourceItem = sourceContainerRef[sourceIndex],

                destContainerId = 0,
                destExpectedItem = null,
                destIndex = 0,
                dropWp = transform.position
            };

            if (action.sourceItem != null && action.sourceItem.id == action.destExpectedItem?.id)
            {
                // We're stacking, so limit amount
                var fitCount = Mathf.Min(action.sourceItem.count, action.sourceItem.def.maxStackSize - action.destExpectedItem.count);
                if (fitCount != action.sourceItem.count)
                {
                    action.sourceAmt = fitCount;
                }
            }
                    
            ContainerManager.instance.TryPerformAction(action);
        }
    }
    
    private void HandleDragDropOne(int? hoveredIx) {
        if (hoveredIx == null) return;
                
        (int sourceContainerId, int sourceIndex, ItemContainer sourceContainerRef) = inv.CombinedIxToContainerIdAndIndex(DragSourceSlot.Value);
        Item sourceItem = sourceContainerRef[sourceIndex];
        if (sourceItem == null) return;
        
        (int destContainerId, int destIndex, ItemContainer destContainerRef) = inv.CombinedIxToContainerIdAndIndex(hoveredIx.Value);
        Item destItem = destContainerRef[destIndex];
        // Stops when the hovered slot holds a different item or holds a matching stack with no
        // room. An empty slot passes because destItem?.RemainingCapacity is null, and null <= 0 is
        // false.
        if (destItem != null && destItem.id != sourceItem.id || destItem?.RemainingCapacity <= 0) return;
                
        // A sourceAmt of 1 moves a single item, with the hovered slot's current item, or null,
        // passed as destExpectedItem.
        ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction
        {
            sourceContainerId = sourceContainerId,
            sourceIndex = sourceIndex,
            sourceItem = sourceItem,
                                        
            destContainerId = destContainerId,
            destExpectedItem = destItem,
            destIndex = destIndex,
            sourceAmt = 1
        });
    }

    private void HandleDragReleased(int? hoveredIx)
    {
        if (hoveredIx == null) return;
        
        // Releasing on the slot where the drag began counts as a click and selects that slot.
        if (DragSourceSlot == hoveredIx.Value)
        {
            inv.SetSelectedHotbarSlot(hoveredIx.Value);
        }
        else if (DragSourceSlot != hoveredIx.Value)
        {
            (int sourceContainerId, int sourceIndex, ItemContainer sourceContainerRef) = inv.CombinedIxToContainerIdAndIndex(DragSourceSlot.Value);
            if (sourceContainerRef[sourceIndex] != null)
            {
                (int destContainerId, int destIndex, ItemContainer destContainerRef) = inv.CombinedIxToContainerIdAndIndex(hoveredIx.Value);
                                
                ContainerManager.InvAction action = new ContainerManager.InvAction
                {
                    sourceContainerId = sourceContainerId,
                    sourceIndex = sourceIndex,
                    sourceItem = sourceContainerRef[sourceIndex],

                    destContainerId = destContainerId,
                    destExpectedItem = destContainerRef[destIndex],
                    destIndex = destIndex
                };
                // Onto a stack of the same item, sourceAmt is capped at the room left. For
                // example, 10 items onto a stack of 12 with maxStackSize 16 give min(10, 4) = 4;
                // if the whole stack fits, sourceAmt is left unset.
                if (action.sourceItem != null && action.sourceItem.id == action.destExpectedItem?.id)
                {
                    // We're stacking, so limit amount
                    var fitCount = Mathf.Min(action.sourceItem.count, action.sourceItem.def.maxStackSize - action.destExpectedItem.count);
                    if (fitCount != action.sourceItem.count)
                    {
                        action.sourceAmt = fitCount;
                    }
                }
                                
                ContainerManager.instance.TryPerformAction(action);
                                
                // Dropping into combined index 0 also selects slot 0.
                if (hoveredIx.Value == 0)
                {
                    inv.SetSelectedHotbarSlot(0);
                }
            }
        }
        
        // Reached for every release over a slot, so the drag ends at once rather than on the next
        // frame.
        SetDragSourceSlot(null);
    }
    
    // Clamped shift clicks to a single slot target
    private void ShiftClickedSlot(int ix) {
        // The target is the diegetic container the interactor is hovering; without one, a
        // shift-click does nothing.
        DiegeticContainer otherInv = PController_Interactor.me.HoveredDiegeticContainer;
        
        if (otherInv == null) {
            return;
        }
        
        (int sourceContainerId, int sourceIndex, ItemContainer sourceContainerRef) = inv.CombinedIxToContainerIdAndIndex(ix);

        ContainerManager.InvAction action = new ContainerManager.InvAction()
        {
            sourceContainerId = sourceContainerId,
            sourceIndex = sourceIndex,
            sourceItem = sourceContainerRef[sourceIndex]
        };
        
        // An empty source slot leaves nothing to move.
        if (action.sourceItem == null) return;
        
        // Find destination, has to be fit once we finish
        int? firstEmptySlot = null;
        int? firstFit = null;
        int? firstPartialFit = null;
        // Scans every slot once, remembering the first empty slot, the first same-item stack with
        // room for the whole source stack and the first stack with only partial room. Full stacks
        // and slots the container disallows for this item are skipped.
        for (var i = 0; i < otherInv.slots.Count; i++)
        {
            var otherSlot = otherInv.slots[i];
            var otherItem = otherSlot.item;
            
            // STOP -- if the item slot is disallowed here, skip
            if (otherSlot.container.container.DisallowItem(i, action.sourceItem)) continue;
            
            if (otherItem == null) {
                if (firstEmptySlot == null)
                {
                    firstEmptySlot = i;
                }
            } else if (otherItem?.id == action.sourceItem.id)
            {
                // If it's the same item, consider how much room we have in it
                var remainingCount = otherItem.def.maxStackSize - otherItem.count;
                if (remainingCount != 0)
                {
                    // For example, a stack of 12 with maxStackSize 16 has 4 free: a source of 3
                    // makes it a full fit, but a source of 10 only a partial fit.
                    if (remainingCount >= action.sourceItem.count)
                    {
                        if (firstFit == null)
                        {
                            firstFit = i;
                        }
                    }
                    else
                    {
                        if (firstPartialFit == null)
                        {
                            firstPartialFit = i;
                        }
                    }
                }
            }
        }

        // A whole-stack fit wins over a partial fit, which wins over an empty slot; with none of
        // these, the shift-click does nothing.
        int? preferredDestination = null;
        if (firstFit != null)
        {
            preferredDestination = firstFit;
        }
        else if (firstPartialFit != null)
        {
            preferredDestination = firstPartialFit;
        }
        else if (firstEmptySlot != null)
        {
            preferredDestination = firstEmptySlot;
        }
        else
        {
            // Drop/no slot found?
            return;
        }

        // The amount is maxStackSize less what the chosen slot already holds, capped at the source
        // count. For example, 10 items move 4 into the 12-of-16 stack, or all 10 into an empty
        // slot.
        var sourceMoveCount = action.sourceItem.def.maxStackSize;
        if (otherInv.slots[preferredDestination.Value].item != null)
        {
            sourceMoveCount -= otherInv.slots[preferredDestination.Value].item.count;
        }

        action.sourceAmt = Mathf.Min(action.sourceItem.count, sourceMoveCount);

        // Set everything
        action.destContainerId = otherInv.slots[preferredDestination.Value].container.container.id.Value;
        // The container id and index are taken from the chosen slot object.
        action.destIndex = otherInv.slots[preferredDestination.Value].index;
        // An empty destination is sent as a placeholder Item with id SPECIALDESTID_ANYOPEN rather
        // than as null.
        action.destExpectedItem = otherInv.slots[preferredDestination.Value].item == null ? new Item()
        {
            // Hack for "must be empty destination" - talk to ContainerManager
            id = ContainerManager.SPECIALDESTID_ANYOPEN
        } : otherInv.slots[preferredDestination.Value].item;

        ContainerManager.instance.TryPerformAction(
            action
        );
    }
    
    private void PerformNormal() {
        // Gets the cursor ray from the manager, whose origin sits at the body's head, and then
        // moves that origin to headCamSpot.
        Ray r = mgr.ScreenPointToRay(MouseFix.pos);
        r.origin = headCamSpot.position;
        
        // The interactor gets the same ray and range, so interactions target whatever the cursor
        // points at.
        interactor.overrideRay = r;
        interactor.overrideRange = range;

        int layerMask = Physics.AllLayers;
        // Triggers are included, and RaycastNonAlloc returns hits in no particular order, so the
        // loop below tracks distances itself instead of taking the first hit.
        int hits = Physics.RaycastNonAlloc(r, raycastHits, range, layerMask, QueryTriggerInteraction.Collide);

        // Both distances start at 4 regardless of range; nonTriggerDist ends up as the nearest
        // solid hit within that distance.
        float depthDist = 4f;
        float nonTriggerDist = 4f;
        AltHoverPlane plane = null;
        Vector3? dragPoint = null;
        Vector3? dragNormal = null;
        
        for (var i = 0; i < hits; i++) {
            RaycastHit thisRaycastHit = raycastHits[i];
            
            if (!thisRaycastHit.collider.isTrigger && thisRaycastHit.distance < nonTriggerDist)
                nonTriggerDist = thisRaycastHit.distance;
            
            // Hits beyond the current cut-off and this player's own colliders are ignored.
            if (thisRaycastHit.distance > depthDist) continue;
            if (thisRaycastHit.collider.GetComponentInParent<PController_Alt>() == this) continue;
            
            // HACK: only go up to the nearest non-skippable depth
            AltHoverPlane hoverPlane = thisRaycastHit.collider.GetComponentInParent<AltHoverPlane>();
            // A hover plane or interaction blocker within the cut-off becomes the new cut-off, and
            // a blocker also discards any plane found so far. As a result, whichever of these is
            // nearest decides the outcome.
            if (hoverPlane != null)
            {
                depthDist = thisRaycastHit.distance;
                plane = hoverPlane;
                dragPoint = thisRaycastHit.point;
                dragNormal = thisRaycastHit.normal;
            }
            else if (thisRaycastHit.collider.GetComponentInParent<InteractionBlocker>() != null)
            {
                depthDist = thisRaycastHit.distance;
                plane = null; // wiping the AltHoverPlane prevents us from looking further into the scene.
                dragPoint = null;
                dragNormal = null;
            }
        }

        Vector3? handPos;
        if (plane != null)
        {
            // Normal style
            handPos = dragPoint + plane.transform.up * 0.15f;
        } else if (dragPoint != null)
        {
            handPos = dragPoint + dragNormal * 0.15f;
        } else {
            // fwdish measures how much the ray points along the body's facing; the floor of 0.2
            // keeps the division below bounded.
            var fwdish = Mathf.Max(0.2f, Vector3.Dot(r.direction, mgr.animator.transform.forward));
            
            // With no plane, the hand goes along the ray by the smallest of the cut-off, the
            // nearest solid hit, 1, 1 − 0.5 × upward tilt, and 0.65 / fwdish. Looking level and
            // straight ahead gives min(4, 4, 1, 1, 0.65) = 0.65, and looking straight up gives
            // 0.5.
            handPos = r.origin + Mathf.Min(depthDist, nonTriggerDist, 1, 1 - 0.5f * Mathf.Clamp01(r.direction.y), 0.65f / fwdish) * r.direction;
        }

        if (handPos != null)
        {
            // The hand target sits 0.2 below the computed point.
            handSync.MoveRightHandTo(handPos.Value - Vector3.up * 0.2f);
        }
    }
}
