/*
 * Shows a dropped world item and lets the local player pick it up. The server stores the synced
 * item, sub id and position; the position is stored relative to the sub when the sub is known.
 * Every peer builds a local, non-physical model under a holder in Update, then bobs and spins it
 * and re-places this object from the stored position each frame. Interacting builds an inventory
 * action that spawns the item into the player's selected or dragged slot. The object is destroyed
 * only once that action succeeds.
 */
using System.Threading.Tasks;
using FishNet.Object;
using UnityEngine;

public class DroppedItemBehavior : NetInteractable
{
	/// <summary>
	/// Update does nothing while this is null, so no model appears until the value has synced.
	/// </summary>
	public readonly FishNet.Object.Synchronizing.SyncVar<Item> item = new FishNet.Object.Synchronizing.SyncVar<Item>();

	public readonly FishNet.Object.Synchronizing.SyncVar<int> subId = new FishNet.Object.Synchronizing.SyncVar<int>();

	/// <summary>
	/// Local to the sub when the subId resolved during InitializeServer, otherwise world space;
	/// Update reverses the same choice.
	/// </summary>
	public readonly FishNet.Object.Synchronizing.SyncVar<Vector3> pos = new FishNet.Object.Synchronizing.SyncVar<Vector3>();

	private GameObject holderObj;

	private bool taken;

	public Vector3 debugProxyPos;

	/// <summary>
	/// Zero means unset; it is stamped on the first Update that has an item, so the bob and spin
	/// start from phase zero.
	/// </summary>
	private float initTime;

	public void InitializeServer(int subId, Vector3 wp, Item item)
	{
		this.item.Value = item;
		this.subId.Value = subId;
		SubBehaviour sub;
		if (SubBehaviour.idToSub.TryGetValue(subId, out sub))
		{
			// Storing sub-local coordinates keeps the item riding along when the sub moves or
			// turns.
			pos.Value = sub.transform.worldToLocalMatrix.MultiplyPoint(wp);
		}
		else
		{
			pos.Value = wp;
		}
	}

	private void Update()
	{
		if (item.Value == null)
		{
			return;
		}
		if (initTime == 0f)
		{
			initTime = Time.time;
		}
		ItemDefinition def;
		// The holder is built once. If the definition lookup fails, holderObj stays null and the
		// controller branch below removes the object.
		if (holderObj == null && ItemDefinition.TryGet(item.Value.id, out def))
		{
			GameObject model = def.SpawnLocalNonPhysical();
			holderObj = new GameObject("Dropped Item");
			model.transform.parent = holderObj.transform;
			ItemDataUIRenderInfo renderInfo = def.Get<ItemDataUIRenderInfo>();
			model.transform.localPosition = renderInfo != null ? renderInfo.offset : Vector3.zero;
			model.transform.localEulerAngles = renderInfo != null ? renderInfo.localRot : Vector3.zero;
			holderObj.transform.parent = transform;
			RenderedItem renderedItem;
			if (model.TryGetComponent<RenderedItem>(out renderedItem))
			{
				renderedItem.item = item.Value;
			}
		}
		if (holderObj != null)
		{
			float elapsed = Time.time - initTime;
			// The model bobs between 0.3 and 0.7 units above the origin, one cycle every 2π/3 ≈
			// 2.09 s, and turns 30 degrees per second.
			holderObj.transform.localPosition = Vector3.up * (0.5f + 0.2f * Mathf.Sin(elapsed * 3f));
			holderObj.transform.localEulerAngles = Vector3.up * elapsed * 30f;
			debugProxyPos = pos.Value;
			SubBehaviour sub;
			if (subId.Value > 0 && SubBehaviour.idToSub.TryGetValue(subId.Value, out sub))
			{
				// Converting back every frame makes the item follow the sub's current transform.
				transform.position = sub.transform.localToWorldMatrix.MultiplyPoint(pos.Value);
			}
			else
			{
				transform.position = pos.Value;
			}
		}
		else if (IsController)
		{
			// Only the controller destroys the object; other peers keep waiting with no model.
			Debug.LogError("Dropped item without a valid item??");
			Object.Destroy(gameObject);
		}
	}

	public override string ActionDisplayText(PController_Interactor.Mod modifier)
	{
		ItemDefinition def;
		// A null item is looked up as id 0, and a failed lookup yields no display text.
		if (!ItemDefinition.TryGet(item.Value?.id ?? 0, out def))
		{
			return null;
		}
		return "Get " + def.displayName;
	}

	public override void Interact(PController_Interactor.Mod modifier)
	{
		P_PlayerInvController invController = P_PlayerInvController.me;
		PController_Alt me = PController_Alt.me;
		// The player's selected or dragged slot becomes the destination; the container element is
		// discarded.
		var (destContainerId, destIndex, _) = me.SelectedOrDraggedSourceInfo;
		ContainerManager.InvAction action = new ContainerManager.InvAction();
		action.sourceItem = item.Value;
		// The spawn source id makes the item appear in the inventory rather than move out of a
		// container.
		action.sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN;
		action.destContainerId = destContainerId;
		action.destIndex = destIndex;
		action.destExpectedItem = new Item
		{
			id = ContainerManager.SPECIALDESTID_ANYOPEN
		};
		// Fallback destinations are attached before the action runs.
		invController.AddBackupDestinations(action);
		// The take is not awaited, so Interact returns before the inventory action finishes.
		Take(action);
	}

	private async Task Take(ContainerManager.InvAction action)
	{
		// Once a take has succeeded, any later call returns at once.
		if (taken)
		{
			return;
		}
		P_PlayerInvController me = P_PlayerInvController.me;
		// Captured before the action so the code can tell afterwards whether this pickup filled a
		// previously empty first hand slot.
		bool handsWereEmpty = me.hands[0] == null;
		// The flag stays raised for the whole await and is cleared whether or not the action
		// succeeds.
		me.pickupInProgress = true;
		bool actionSuccess = await ContainerManager.instance.TryPerformAction(action);
		me.pickupInProgress = false;
		if (!actionSuccess)
		{
			Debug.LogWarning($"Inv action failed\naction={action}");
		}
		else
		{
			Debug.Log($"handsWereEmpty={handsWereEmpty} (me.hands[0]!=null)={me.hands[0] != null}");
			// If the pickup landed in an empty first hand slot, that slot becomes the selected
			// hotbar slot.
			if (handsWereEmpty && me.hands[0] != null)
			{
				me.SetSelectedHotbarSlot(0);
			}
			if (me.HeldDraggable != null)
			{
				me.SetHeldDraggable(null);
			}
			taken = true;
			// On failure the object stays in the world and can be tried again.
			Object.Destroy(gameObject);
		}
	}
}
