/*
 * Follows the mouse with the icon and stack count of the item being dragged from the slot in
 * PController_Alt.DragSourceSlot. It resolves that combined index through the player inventory
 * every LateUpdate and only touches the image or text when the id or count changes. When nothing
 * is dragged, the display is cleared once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MouseDraggedItem : MonoBehaviour
{
    public Image img;
    public TMP_Text countText;
    private int displayedId;
    private int displayedCount;

    private void LateUpdate()
    {
        PController_Alt controller = PController_Alt.me;
        if (controller == null) return;

        // Update displayed item based on PController_Alt.me.DragSourceSlot.
        if (!controller.DragSourceSlot.HasValue && displayedId != 0)
        {
            // Resetting the cached id and count makes the next drag refresh both the sprite and
            // the text.
            displayedId = 0;
            displayedCount = 0;
            img.enabled = false;
            countText.enabled = false;
        }

        if (controller.DragSourceSlot is { } ix)
        {
            var (_, index, con) = P_PlayerInvController.me.CombinedIxToContainerIdAndIndex(ix);
            var item = con[index];
            // The icon is shown only while the cursor is below 180 units, and is hidden higher up
            // the screen.
            if (MouseFix.pos.y >= 180) item = null;
            if ((item?.id ?? 0) != displayedId)
            {
                displayedId = item?.id ?? 0;
                img.sprite = item?.def?.sprite;
                img.enabled = img.sprite != null;
            }
            if ((item?.count ?? 0) != displayedCount)
            {
                displayedCount = item?.count ?? 0;
                countText.text = $"{displayedCount}";
                // The count only shows for stackable items, those with a maximum stack size above
                // 1.
                countText.enabled = item?.def?.maxStackSize > 1;
            }
        }

        var rt = (RectTransform)transform;
        // Centres the widget on the mouse position.
        rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, MouseFix.pos.x - rt.sizeDelta.x/2, rt.sizeDelta.x);
        rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, MouseFix.pos.y - rt.sizeDelta.y/2, rt.sizeDelta.y);
    }
}
