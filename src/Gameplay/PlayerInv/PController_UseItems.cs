/*
 * On each Perform, equips the selected inventory item when the "ADS" action is pressed, by asking
 * ContainerManager to move it into the first equipment slot that accepts it. Nothing happens while
 * no look controller is active, one with a higher priority is active, or the cursor is requested.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_UseItems : PController
{
    private P_PlayerInvController inv;
    private InputAction useItemAction;

    private void OnEnable()
    {
        inv = GetComponent<P_PlayerInvController>();
        useItemAction = InputSystem.actions.FindAction("ADS");
    }

    public override void Perform()
    {
        // blocked by e.g. cursor
        if (mgr.activeLookInputController == null || mgr.activeLookInputController.priority > priority)
            return;

        // ignore inputs when unlocked
        if (CursorManager.instance.cursorRequestors.Count > 0)
            return;

        // get selected item
        var (selContainerId, selIndex, selContainer) = inv.SelectedItemSlotInfo;
        var selectedItem = selContainer?[selIndex];
        if (selectedItem == null)
            return;

        // calculate equip position
        var equipIx = -1;
        // The first slot that does not disallow the item wins; if none accepts it, equipIx stays
        // -1 and nothing is sent.
        for (var i = 0; i < inv.equipment.data.slotCount; i++)
        {
            if (inv.equipment.data.DisallowItem(i, selectedItem)) continue;
            equipIx = i;
            break;
        }
        if (equipIx == -1)
            return;

        // destExpectedItem carries the slot's current occupant, which may be null.
        if (useItemAction.WasPressedThisFrame())
            ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction()
            {
                sourceContainerId = selContainerId,
                sourceIndex = selIndex,
                sourceItem = selContainer?[selIndex],
                destContainerId = inv.equipment.containerId.Value,
                destIndex = equipIx,
                destExpectedItem = inv.equipment[equipIx],
            });
    }
}
