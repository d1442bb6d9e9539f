/*
 * Makes one container slot interactable. GetAction compares this slot with the player's selected
 * or dragged slot and picks a merge, put, swap or take action with its prompt text, and Interact
 * runs it through ContainerManager.TryPerformAction. PerformAsync then selects a hand or hotbar
 * slot the action filled, and Update turns a still-held click into a drag once the mouse or camera
 * moves far enough.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using System.Linq;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;

public class Diegetic_InteractableSlot : Interactable
{
    public override bool CanTakeItems() => true;

    public int index;
    public MonoBehaviour containerProvider;
    public Container_Provider container;

    public Item item
    {
        get
        {
            if (container.container == null) 
                return null;
            return container.container[index];
        }
    }

    public bool lockWhenOccupied = false;
    public bool debugLog;
    public string debugStr;
    
    private InputAction actionSelect;

    // Drag
    public bool mouseNeverReleased;
    private Vector2 clickMp;
    private Vector3 clickForward;
    private int? ixSetDragOnMove;
    
    /// <summary>
    /// Hand slot 0 and hotbar slots 1 upward that were empty before the last action; PerformAsync
    /// rebuilds the set on each run.
    /// </summary>
    private HashSet<int> emptySlots = new ();

    /// <summary>
    /// containerProvider wins when it implements Container_Provider; otherwise a container already
    /// set is kept, else the nearest parent ContainerSpawner is used.
    /// </summary>
    private void OnEnable()
    {
        var provider = containerProvider as Container_Provider;
        if (provider != null)
            container = provider;
        if (container == null)
            container = GetComponentInParent<ContainerSpawner>();
        
        actionSelect = InputSystem.actions.FindAction("Select");
    }

    public override string ActionDisplayText(PController_Interactor.Mod mod) => GetAction(mod).Item2;
    
    /// <summary>
    /// Returns a null action with empty text whenever nothing may happen, so Interact does nothing
    /// and the prompt is empty. The "dst" values describe the player's selected or dragged slot,
    /// while "source" in the actions below is this slot.
    /// </summary>
    ValueTuple<ContainerManager.InvAction, string> GetAction(PController_Interactor.Mod mod)
    {
        var local = P_PlayerInvController.me; if (local == null || container?.container == null) return (null, "");
        
        if (lockWhenOccupied && item != null) return (null, "");
        
        var (dstContId, dstIx, dstContainer) = PController_Alt.me.SelectedOrDraggedSourceInfo;
        if (dstContId == container.container.id.Value && dstIx == index)
        {
            if (debugLog) debugStr = "Matching contIds";
            return (null, "");
        }
        var dstItem = dstContainer?[dstIx];

        // action swaps this slot with the player's slot without merging stacks; swapAction moves
        // the other way, from the player's slot into this one, and may merge.
        var action = new ContainerManager.InvAction {
            sourceContainerId = container.container.id.Value,
            sourceIndex = index,
            sourceItem = item,
            destContainerId = dstContId,
            destIndex = dstIx,
            destExpectedItem = dstItem,
            neverCombineStacks = true
        };
        
        var swapAction = action.SwapSrcDst();
        swapAction.neverCombineStacks = false;
        
        // backupAction takes from this slot into any open slot that the local inventory supplies
        // through AddBackupDestinations, and is the action used for taking.
        var backupAction = action.Clone();
        backupAction.destExpectedItem = ContainerManager.SPECIALITEM_ANYOPEN;
        backupAction.neverCombineStacks = false;
        local.AddBackupDestinations(backupAction);
        
        var itemsEq = item?.id == dstItem?.id;
        
        // We're trying to put an item into a non-empty stack
        if (
            dstItem != null 
            && PController_Alt.me.DragSourceSlot != null 
            && itemsEq
            && item.RemainingCapacity > 0
        )
        {
            if (container.container.DisallowItem(index, dstItem)) return (null, "");
            
            // Example: with room for 5 more and 8 in the dragged stack, 5 are moved.
            var moved = Mathf.Min(item.RemainingCapacity, dstItem.count);
            swapAction.sourceAmt = moved;
            if (debugLog)
                debugStr = "Put";
            return (
                swapAction,
                $"Put {item.NameWCount(moved)}");
        }
        
        // We're trying to put an item into this slot, or swap with it
        if (dstItem != null && PController_Alt.me.DragSourceSlot != null)
        {
            if (container.container.DisallowItem(index, dstItem))
            {
                if (debugLog)
                    debugStr = "disallow a dd";
                return (null, "");
            }
            // A missing player container counts as disallowing, so a swap is only offered when
            // both sides accept the other's item.
            if (dstContainer?.DisallowItem(dstIx, item) ?? true)
            {
                if (debugLog)
                    debugStr = "disallow b dd";
                return (null, "");
            }
            
            if (debugLog) 
                debugStr = "Put/swap";
            return item == null 
                ? (swapAction, "Put " + dstItem.NameWCount()) 
                : (action, "Swap for " + item.NameWCount());
        }
        
        // Put the selected stack (or one of it) into this slot
        if (mod == PController_Interactor.Mod.Ctl || mod == PController_Interactor.Mod.ShiftCtl || item == null)
        {
            if (debugLog) debugStr = "ctl";
            if (dstItem == null) return (null, "");
            var amt = dstItem.count;
            // ShiftCtl moves a single item; plain Ctl, or an empty slot, moves the whole stack.
            if (mod == PController_Interactor.Mod.ShiftCtl)
                amt = Mathf.Min(1, amt);
            swapAction.sourceAmt = amt;
            
            var (srcInfo, dstInf) = ContainerManager.instance.ValidateAction(swapAction);
            // Only a positive difference between the held stack's count and the source count
            // reported by ValidateAction offers the put; for example, 10 held and 7 reported gives
            // 3.
            var moveCtl = dstItem.count - (srcInfo?.item?.count ?? 0);
            
            if (srcInfo != null && dstInf != null && moveCtl > 0)
            {
                return (swapAction, $"Put {dstItem.NameWCount(amt)}");
            }
            
            return (null, "");
        }
        
        // We're trying to grab an item
        var c = item?.count ?? 0;
        // item is non-null from here on, because an empty slot was handled by the branch above;
        // Shift takes one item, otherwise the whole stack.
        if (mod == PController_Interactor.Mod.Shift) c = Mathf.Min(1, c);
        backupAction.sourceAmt = c;
        
        var (srcInfo2, dstInfo) = ContainerManager.instance.ValidateAction(backupAction);
        // The take is offered only when ValidateAction returns both ends and reports a source
        // count below item.count.
        var moveAmt = item.count - (srcInfo2?.item?.count ?? 0);
        
        if (debugLog)
            debugStr = $"take srcInfo={srcInfo2} dstInfo={dstInfo}";
        
        if (srcInfo2 != null && dstInfo != null && moveAmt > 0)
        {
            return (backupAction, $"Take {item.NameWCount(c)}");
        }
        
        return (null, "");
    }
    
    public override void Interact(PController_Interactor.Mod mod)
    {
        var (pContId, pIx, pContainer) = PController_Alt.me.SelectedOrDraggedSourceInfo;
        var pItem = pContainer?[pIx];
        // GetAction is re-run at click time, so the action follows the current selection rather
        // than the last prompt shown.
        var (action, badge) = GetAction(mod);
        if (action == null) return;
        
        Debug.Log(
            "" +
            $"pContId = {pContId}\n" +
            $"pIx = {pIx}\n" +
            $"pItem?.id = {pItem?.id}\n" +
            $"mod = {mod}\n" +
            $"action = {action}\n"
        );
        _ = PerformAsync(action);
    }

    // swapping between hands and hotbar might cause the selected hotbar slot to go to empty -- which we don't want
    private async Task PerformAsync(ContainerManager.InvAction action)
    {
        emptySlots.Clear();
        if (P_PlayerInvController.me.hands[0] == null) emptySlots.Add(0);
        for (int i = 0; i < P_PlayerInvController.me.hotbar.Count; i ++)
            if (P_PlayerInvController.me.hotbar[i] == null)
                emptySlots.Add(i + 1);

        // The click position and camera direction captured here are the reference Update measures
        // drag movement against.
        mouseNeverReleased = true;
        ixSetDragOnMove = null;
        clickMp = MouseFix.pos;
        clickForward = Camera.main.transform.forward;
        
        P_PlayerInvController.me.pickupInProgress = true;
        var success = await ContainerManager.instance.TryPerformAction(action);
        P_PlayerInvController.me.pickupInProgress = false;
        
        if (!success)
        {
            Debug.LogWarning($"Inv action failed\naction={action}");
            return;
        }

        var pc = P_PlayerInvController.me;
        // Selects the first recorded slot, in set enumeration order, that now holds an item, then
        // stops. Slot 0 is the hand and slot n is hotbar index n - 1.
        foreach (var slot in emptySlots)
        {
            var slotItem = false;
            if (slot == 0 && pc.hands[0] != null) slotItem = true;
            if (slot > 0 && pc.hotbar[slot - 1] != null) slotItem = true;
            if (!slotItem) continue;
            
            // switch to the slot the item was put into
            pc.SetSelectedHotbarSlot(slot);
            if (pc.HeldDraggable != null && slot == 0) 
                pc.SetHeldDraggable(null);
            
            // create handler to drag on move
            if (mouseNeverReleased) 
                ixSetDragOnMove = slot;
            mouseNeverReleased = false;
            break;
        }
    }

    private void Update()
    {
        // Releasing Select cancels a pending drag, so only a press that is still held can become a
        // drag.
        if (actionSelect.WasReleasedThisFrame())
            ixSetDragOnMove = null;
        
        if (ixSetDragOnMove != null)
        {
            var mDiff = MouseFix.pos - clickMp;
            var dot = Vector3.Dot(Camera.main.transform.forward, clickForward);
            // A drag starts when the mouse moves more than 30 units from the click, or when the
            // camera turns about 7 degrees, since 0.993 is roughly the cosine of that angle.
            if (mDiff.magnitude > 30 || dot < 0.993f)
            {
                PController_Alt.me.SetDragSourceSlot(ixSetDragOnMove.Value);
                ixSetDragOnMove = null;
            }
        }
    }
}
