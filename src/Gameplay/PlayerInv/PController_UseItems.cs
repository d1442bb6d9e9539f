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
        var (destContainerId, destIndex, destContainer) = inv.SelectedItemSlotInfo;
        var destInSlot = destContainer?[destIndex];
        if (destInSlot == null)
            return;

        // calculate equip position
        var eqipIx = -1;
        for (var i = 0; i < inv.equipment.data.slotCount; i++)
        {
            if (inv.equipment.data.DisallowItem(i, destInSlot)) continue;
            eqipIx = i;
            break;
        }
        if (eqipIx == -1)
            return;

        if (useItemAction.WasPressedThisFrame())
            ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction()
            {
                sourceContainerId = destContainerId,
                sourceIndex = destIndex,
                sourceItem = destContainer?[destIndex],
                destContainerId = inv.equipment.containerId.Value,
                destIndex = eqipIx,
                destExpectedItem = inv.equipment[eqipIx],
            });
    }
}
