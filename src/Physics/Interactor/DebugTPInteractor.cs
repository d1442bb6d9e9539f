/*
 * An interactable that teleports the local player to dest's position when used. It shows
 * actionText as its prompt whatever the modifier, and Interact does nothing when there is no local
 * player.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using UnityEngine;

public class DebugTPInteractor : NetInteractable
{
    public string actionText;
    public Transform dest;

    public override string ActionDisplayText(PController_Interactor.Mod modifier)
    {
        return actionText;
    }

    public override void Interact(PController_Interactor.Mod modifier)
    {
        PControllerManager.me?.TeleportTo(dest.position);
    }
}
