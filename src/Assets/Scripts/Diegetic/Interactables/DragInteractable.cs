/*
 * Lets the local player grab this object as their held draggable. Every frame it scans all player
 * inventories for a holder and, if one is found, copies the pose of that holder's third right-arm
 * transform.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using FishNet.Connection;
using FishNet.Object.Prediction;
using GameKit.Dependencies.Utilities;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DragInteractable : NetInteractable
{
    public override string ActionDisplayText(PController_Interactor.Mod modifier)
    {
        // A null prompt is returned while anyone holds it.
        if (Holder() != null)
            return null;
        return "Grab";
    }

    public override void Interact(PController_Interactor.Mod modifier)
    {
        P_PlayerInvController.me.SetHeldDraggable(this);
    }

    void Update()
    {
        var holder = Holder();
        if (holder != null)
        {
            transform.position = holder.mgr.handSync.rightArmTransforms[2].position;
            transform.rotation = holder.mgr.handSync.rightArmTransforms[2].rotation;
        }
    }

    P_PlayerInvController Holder()
    {
        foreach (var inv in P_PlayerInvController.all)
            if (inv.HeldDraggable == this)
                return inv;
        return null;
    }
}
