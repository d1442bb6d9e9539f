/*
 * Deletes the player's selected or dragged item by sending it to the destroy destination: the
 * whole stack, or a single item with Ctrl held.
 */
using FishNet.Object;
using UnityEngine;

public class Interactable_Trashcan : Interactable
{
	public override bool CanInteract()
	{
		// The trashcan is only usable while something is selected or being dragged.
		return PController_Alt.me.SelectedOrDraggedItem != null;
	}

	public override string ActionDisplayText(PController_Interactor.Mod mod)
	{
		Item selectedOrDraggedItem = PController_Alt.me.SelectedOrDraggedItem;
		if (selectedOrDraggedItem?.def == null)
		{
			return "";
		}
		return "Trash " + selectedOrDraggedItem.NameWCount(GetTrashAmount(selectedOrDraggedItem, mod));
	}

	private int GetTrashAmount(Item item, PController_Interactor.Mod mod)
	{
		int count = item.count;
		if (mod == PController_Interactor.Mod.Ctl)
		{
			// With Ctrl held, a count of 12 becomes 1, while a count of 0 stays 0.
			count = Mathf.Min(1, count);
		}
		return count;
	}

	public override void Interact(PController_Interactor.Mod mod)
	{
		var (sourceContainerId, sourceIndex, itemContainer) = PController_Alt.me.SelectedOrDraggedSourceInfo;
		// The item is re-read from the source container at the source index, so the action names
		// the item actually in that slot.
		Item item = itemContainer?[sourceIndex];
		if (item?.def == null)
		{
			return;
		}
		ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction
		{
			sourceContainerId = sourceContainerId,
			sourceIndex = sourceIndex,
			sourceItem = item,
			sourceAmt = GetTrashAmount(item, mod),
			destContainerId = ContainerManager.SPECIALDEST_DESTROY
		});
	}
}
