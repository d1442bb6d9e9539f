/*
 * An endless supply box for one item id. Start puts a scaled-down, network-stripped copy of the
 * item's prefab on each sticker spot as decoration. Interacting spawns a full stack, or one item
 * with Ctrl held, into the selected empty hotbar slot; if there is none, it uses the first open
 * slot. The prompt shows the same amount.
 */
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;

public class Interactable_InfiniteItemBox : Interactable
{
	public int itemId;

	/// <summary>
	/// Each transform here receives one local display copy of the item.
	/// </summary>
	[Space(-10), Header("Sticker spots")]
	public List<Transform> spots;

	ItemDefinition def;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
	{
		// The return value is ignored; this def is also used later by ActionDisplayText.
		ItemDefinition.TryGet(itemId, out def);
		foreach (var spot in spots)
		{
			var it = Instantiate(def.prefab);
			it.transform.parent = spot;
			it.transform.localPosition = Vector3.zero;
			it.transform.localRotation = Quaternion.identity;
			it.transform.localScale = Vector3.one * 0.75f;
			// Removing the network components keeps these copies as purely local visuals.
			Destroy(it.GetComponent<NetworkObject>());
			Destroy(it.GetComponent<FishNet.Component.Transforming.NetworkTransform>());
			it.SetActive(true);
		}
	}

	public override void Interact(PController_Interactor.Mod mod)
	{
		var me = P_PlayerInvController.me;
		if (!ItemDefinition.TryGet(itemId, out var itemDef)) return;
		var heldContainer = me.hotbar?.container;
		if (heldContainer == null)
		{
			Debug.LogWarning("Container null");
			return;
		}
		// The selected slot is treated as 1-based: slot 3 with nothing selected maps to index 2,
		// while slot 0 or an out-of-range slot gives null.
		int? openSlot =
			me.SelectedHotbarSlot > 0 && me.SelectedHotbarSlot <= me.hotbar.container.Count && me.SelectedItem == null ?
				me.SelectedHotbarSlot - 1 :
				null;
		if (openSlot == null) openSlot = me.hotbar.container.FirstOpenSlot();
		if (openSlot == null)
		{
			Debug.LogWarning("Not valid slot");
			return;
		}
		int count = itemDef.maxStackSize;
		// With Ctrl held, a stack size of 20 becomes 1.
		if (mod == PController_Interactor.Mod.Ctl) count = Mathf.Min(1, count);
		// Fire and forget: the result of the inventory action is not checked.
		ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction
		{
			sourceItem = new Item
			{
				count = count,
				id = itemId,
				durability = 1,
			},
			sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
			destContainerId = me.hotbar.container.id.Value,
			destIndex = openSlot.Value,
			destExpectedItem = new Item { id = ContainerManager.SPECIALDESTID_ANYOPEN }
		});
	}

	public override string ActionDisplayText(PController_Interactor.Mod mod)
	{
		if (P_PlayerInvController.me.hotbar.container.FirstOpenSlot() == null) return "Hotbar Full";
		// Items that cannot stack are shown without a count.
		if (def.maxStackSize <= 1) return "Pickup " + def.displayName;
		int amt = def.maxStackSize;
		if (mod == PController_Interactor.Mod.Ctl) amt = Mathf.Min(1, amt);
		return $"Pickup {amt}x {def.displayName}";
	}
}
