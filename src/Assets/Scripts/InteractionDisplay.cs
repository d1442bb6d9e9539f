/*
 * Builds the on-screen interaction hint each frame from what the local interactor hovers,
 * preferring the plain Interactable's text over the networked one. It also shows the cancel hint
 * while any seat is active.
 */
using TMPro;
using UnityEngine;

public class InteractionDisplay : MonoBehaviour
{
    public TMP_Text textInteract;
    public TMP_Text textCancel;

    public static string overrideActionText = null;

    void OnEnable()
    {

    }

    void Update()
    {
        var me = PController_Interactor.me;

        string actionText = null;
        if (me != null && me.hoveredInteractable?.CanInteract() == true || me?.hoveredNetInteractable?.CanInteract() == true)
        {
            var mod = me.Modifier;

            bool dragging = PController_Alt.me?.DragSourceSlot != null;
            bool canTake =
                me?.hoveredInteractable?.CanTakeItems() == true || me?.hoveredNetInteractable?.CanTakeItems() == true;


            // While an item is being dragged, text appears only if the target takes items, and the
            // prefix changes from LMB to Release.
            if (!dragging || canTake)
                actionText = me.hoveredInteractable?.ActionDisplayText(mod) ?? me.hoveredNetInteractable?.ActionDisplayText(mod);
        }


        // A non-null override replaces the computed text, even when nothing is hovered.
        if (overrideActionText != null)
            actionText = overrideActionText;

        var val = "";
        if (actionText != "" && actionText != null)
        {
            if (PController_Alt.me?.DragSourceSlot != null)
                val += "Release: " + actionText + "\n";
            else
                val += "LMB: " + actionText + "\n";
        }

        this.textInteract.text = val;
        this.textCancel.enabled = Seat.anyActiveSeats;
    }
}
