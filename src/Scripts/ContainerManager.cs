/*
 * Keeps the inventory containers, indexed by id, and moves items between their slots for networked
 * clients and the server. Clients ask the server to create containers and wait for the new id,
 * checking each frame until the reply arrives. Each move goes through ValidateAction, which turns
 * it into at most two slot writes: a swap, split, merge, drop into the world, destroy or spawn. On
 * a client these writes go into per-container pending lists that are shown through
 * UpdateOverrides. The server then checks the move again against the authoritative MGR_ONLY_items
 * and applies it. Its reply removes the pending entries and resumes the awaiting TryPerformAction
 * call.
 */
using FishNet.Connection;
using FishNet.Object;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ContainerManager : NetworkBehaviour {
	/// <summary>
	/// Set in OnEnable. The static members InvAction.ToString and SERVER_MarkDirty reach the
	/// manager through this field, so a manager must be enabled before they run.
	/// </summary>
	public static ContainerManager instance;
	public static bool debugLog;
	/// <summary>
	/// Maps container ids to containers. This file only reads it, and an id that is not present
	/// counts as invalid in ValidateIndex and is not written on the server.
	/// </summary>
	public Dictionary<int, ItemContainer> idToContainer = new Dictionary<int, ItemContainer>();
	/// <summary>
	/// Shared by action ids and container create-request ids, so these never collide on one client.
	/// The ids are counted per client, so the server's duplicate check pairs each one with
	/// ClientId.
	/// </summary>
	private int nextClientActionId = 1;
	/// <summary>
	/// Server-side counter starting at 1, which keeps 0 and the negative special ids from ever
	/// naming a real container.
	/// </summary>
	private int nextContainerId = 1;
	public GameObject containerPrefab;
	/// <summary>
	/// Records which containers an action in flight added pending entries to, so InvActionComplete
	/// can remove them. A side with no pending entry is stored as 0.
	/// </summary>
	private Dictionary<int, (int sourceContainerId, int destContainerId)> clientActionIdToSourceAndDest = new Dictionary<int, (int, int)>();
	/// <summary>
	/// Lists the predicted slot writes for each container that still await the server's reply. The
	/// whole list goes to UpdateOverrides after every add or remove.
	/// </summary>
	private Dictionary<int, List<InvActionPerformInfo>> containerToPendingAction = new Dictionary<int, List<InvActionPerformInfo>>();
	/// <summary>
	/// Describes one slot write. A null item empties the slot, and containerId 0 means the item is
	/// dropped into the world at dropWp.
	/// </summary>
	public class InvActionPerformInfo {
		public int clientActionId;
		public int containerId;
		public int ix;
		public Item item;
		public Vector3 dropWp;
		public override string ToString() {
			return $"{{{clientActionId}, {containerId}, {ix}, {item?.id ?? 0} {item?.def?.displayName ?? "null"} x{item?.count ?? 0}}}";
		}
	}
	[Serializable]
	public class InvAction {
		public float timePerformed;
		public int clientActionId;
		public int sourceContainerId;
		public int sourceIndex;
		public Item sourceItem;
		public int sourceAmt;
		public int destContainerId;
		public int destIndex;
		public Vector3 dropWp;
		public bool dropIfNoValidDest;
		/// <summary>
		/// Holds what the client believes is in the destination slot, and ValidateIndex compares
		/// both its id and count. SPECIALITEM_ANYOPEN lets ValidateIndex search the container for a
		/// slot instead.
		/// </summary>
		public Item destExpectedItem;
		public bool neverCombineStacks;
		/// <summary>
		/// Fallback destinations, tried in order A to J when the main destination fails to
		/// validate. A value of 0 marks an unused slot.
		/// </summary>
		public int backDestContainerA, backDestContainerB, backDestContainerC, backDestContainerD, backDestContainerE, backDestContainerF, backDestContainerG, backDestContainerH, backDestContainerI, backDestContainerJ;
		/// <summary>
		/// Copies field by field, so the Item references are shared with the original.
		/// </summary>
		public InvAction Clone() {
			return new InvAction {
				timePerformed = timePerformed,
				clientActionId = clientActionId,
				sourceContainerId = sourceContainerId,
				sourceIndex = sourceIndex,
				sourceItem = sourceItem,
				sourceAmt = sourceAmt,
				destContainerId = destContainerId,
				destIndex = destIndex,
				dropWp = dropWp,
				dropIfNoValidDest = dropIfNoValidDest,
				destExpectedItem = destExpectedItem,
				neverCombineStacks = neverCombineStacks,
				backDestContainerA = backDestContainerA,
				backDestContainerB = backDestContainerB,
				backDestContainerC = backDestContainerC,
				backDestContainerD = backDestContainerD,
				backDestContainerE = backDestContainerE,
				backDestContainerF = backDestContainerF,
				backDestContainerG = backDestContainerG,
				backDestContainerH = backDestContainerH,
				backDestContainerI = backDestContainerI,
				backDestContainerJ = backDestContainerJ,
			};
		}
		/// <summary>
		/// Builds the reverse move: the containers, indices and expected items trade places, while
		/// the amount and the stacking flag stay the same.
		/// </summary>
		public InvAction SwapSrcDst() {
			var swapped = Clone();
			swapped.sourceContainerId = destContainerId;
			swapped.sourceIndex = destIndex;
			swapped.sourceItem = destExpectedItem;
			swapped.sourceAmt = sourceAmt;
			swapped.destContainerId = sourceContainerId;
			swapped.destIndex = sourceIndex;
			swapped.destExpectedItem = sourceItem;
			swapped.neverCombineStacks = neverCombineStacks;
			return swapped;
		}
		public override string ToString() {
			ItemContainer srcC;
			// When the lookup fails, TryGetValue leaves srcC null, so the name prints as empty.
			instance.idToContainer.TryGetValue(sourceContainerId, out srcC);
			ItemContainer dstC;
			instance.idToContainer.TryGetValue(destContainerId, out dstC);
			return $"InvAction{{\nsourceContainerId={sourceContainerId} ({srcC?.debugName?.Value})\nsourceIndex={sourceIndex}\nsourceItem={sourceItem}\nsourceAmt={sourceAmt}\ndestContainerId={destContainerId} ({dstC?.debugName?.Value})\ndestIndex={destIndex}\ndestExpectedItem={destExpectedItem}\nneverCombineStacks={neverCombineStacks}\n}}";
		}
	}
	/// <summary>
	/// These sentinels are negative so they never clash with real container ids.
	/// SPECIALDESTID_ANYOPEN is used as an item id, as in SPECIALITEM_ANYOPEN.
	/// </summary>
	public static int SPECIALDEST_DESTROY = -100;
	public static int SPECIALDESTID_ANYOPEN = -1;
	public static int SPECIALSOURCEID_SPAWN = -1;
	public static readonly Item SPECIALITEM_ANYOPEN = new Item { id = SPECIALDESTID_ANYOPEN };
	/// <summary>
	/// A scratch array that ValidateAction refills from the action's ten backup fields on every
	/// call.
	/// </summary>
	private int[] backupContainers = new int[10];
	/// <summary>
	/// Records the (client, action) pairs the server has already handled.
	/// </summary>
	private HashSet<(int clientId, int clientActionId)> seenRequests = new HashSet<(int clientId, int clientActionId)>();
	/// <summary>
	/// A reused buffer for OverlapSphereNonAlloc, so at most 100 colliders are seen per drop.
	/// </summary>
	private Collider[] subProbeResults = new Collider[100];

	private void OnEnable() {
		instance = this;
	}

	[ServerRpc(RequireOwnership = false)]
	private void CreateContainerRPC(int clientActionId, int sourceItemId, ContainerData overrideContainerData, List<Item> initialItems, string debugName, NetworkConnection conn = null) {
		// FishNet fills in conn. The initial items are used only for the host's own client, so any
		// other client gets an empty container.
		ContainerCreatedResponse(conn, clientActionId, SERVER_CreateContainer(sourceItemId, overrideContainerData, conn.IsLocalClient ? initialItems : null, debugName));
	}

	[TargetRpc]
	private void ContainerCreatedResponse(NetworkConnection conn, int clientActionId, int containerId) {
		// Runs on the requesting client. CreateContainer removes this entry when it polls.
		containerCreateRequestToResponse[clientActionId] = containerId;
	}

	/// <summary>
	/// The slots are filled with nulls before Spawn, so the container spawns with slotCount
	/// entries. Each valid initial item is placed afterwards. An item whose ContainerData has slots
	/// gets its own nested container first, made recursively, and that id is stored on the item.
	/// </summary>
	public int SERVER_CreateContainer(int sourceItemId, ContainerData overrideContainerData, List<Item> initialItems, string debugName) {
		var containerInstance = GameObject.Instantiate(containerPrefab);
		var itemContainer = containerInstance.GetComponent<ItemContainer>();
		itemContainer.id.Value = nextContainerId++;
		itemContainer.sourceItemId.Value = sourceItemId;
		itemContainer.overrideContainerData.Value = overrideContainerData;
		itemContainer.debugName.Value = debugName;
		for (int i = 0; i < itemContainer.ContainerData.slotCount; i++) {
			itemContainer.MGR_ONLY_items.Add(null);
		}
		Spawn(containerInstance);
		if (initialItems != null) {
			for (int i = 0; i < initialItems.Count && i < itemContainer.MGR_ONLY_items.Count; i++) {
				var initialItem = initialItems[i];
				// Skips null items, ids of 0 or below, and items the slot does not allow. Initial
				// items beyond the slot count are never read.
				if (initialItem != null && initialItem.id > 0 && !itemContainer.DisallowItem(i, initialItem)) {
					if (initialItem.def?.Get<ContainerData>()?.slotCount > 0) {
						initialItem.containerId = SERVER_CreateContainer(initialItem.id, null, null, initialItem.def.displayName + "_nested");
					}
					itemContainer.MGR_ONLY_items[i] = initialItem;
				}
			}
		}
		return itemContainer.id.Value;
	}

	private Dictionary<int, int> containerCreateRequestToResponse = new Dictionary<int, int>();

	/// <summary>
	/// Sends the request and then yields one frame at a time until ContainerCreatedResponse has
	/// stored the id under this request id.
	/// </summary>
	public async Awaitable<int> CreateContainer(int sourceItemId, ContainerData overrideContainerData, List<Item> initialItems, string debugName) {
		var requestId = nextClientActionId++;
		CreateContainerRPC(requestId, sourceItemId, overrideContainerData, initialItems, debugName);
		int containerId;
		while (!containerCreateRequestToResponse.Remove(requestId, out containerId)) {
			await Awaitable.NextFrameAsync();
		}
		return containerId;
	}

	/// <summary>
	/// Returns the slot to use, or null. The slot at ix is accepted when its item id and count both
	/// match expectedItem (null means empty) and it allows sourceItem. Only for SPECIALITEM_ANYOPEN
	/// does the method search further.
	/// </summary>
	private int? ValidateIndex(int containerId, int ix, Item sourceItem, Item expectedItem, bool asClient, out ItemContainer container) {
		container = null;
		if (containerId <= 0) {
			return null;
		}
		idToContainer.TryGetValue(containerId, out container);
		if (container == null) {
			return null;
		}
		if (ix < 0 || ix >= container.Count) {
			return null;
		}
		// A client reads through the container's indexer, while the server reads the authoritative
		// MGR_ONLY_items.
		var clientItem = asClient ? container[ix] : container.MGR_ONLY_items[ix];
		var expectedItemId = expectedItem == null ? 0 : expectedItem.id;
		// Any-open first tries slot ix as if an empty slot were expected there.
		if (expectedItem?.id == SPECIALDESTID_ANYOPEN) {
			expectedItemId = 0;
		}
		if ((clientItem?.id ?? 0) == expectedItemId) {
			if ((clientItem?.count ?? 0) == (expectedItem?.count ?? 0) && !container.DisallowItem(ix, sourceItem)) {
				return ix;
			}
		}
		// The search prefers the first slot that has the same id and room for the whole count,
		// then the first empty slot that allows the item. For example, moving 5 of id 7 into
		// [empty, id 7 with 7 free] picks slot 1.
		int? bestSlotSingleFreeCount = null;
		int? bestSlotSingleAny = null;
		if (expectedItem?.id == SPECIALDESTID_ANYOPEN) {
			for (int i = 0; i < container.Count; i++) {
				clientItem = asClient ? container[i] : container.MGR_ONLY_items[i];
				if (clientItem == null || clientItem.id == 0) {
					if (!container.DisallowItem(i, sourceItem) && !bestSlotSingleAny.HasValue) {
						bestSlotSingleAny = i;
					}
				}
				if (clientItem != null && clientItem.id == sourceItem?.id && clientItem.RemainingCapacity >= sourceItem.count && !bestSlotSingleFreeCount.HasValue) {
					bestSlotSingleFreeCount = i;
				}
			}
		}
		if (bestSlotSingleFreeCount.HasValue) {
			return bestSlotSingleFreeCount.Value;
		}
		if (bestSlotSingleAny.HasValue) {
			return bestSlotSingleAny.Value;
		}
		return null;
	}

	/// <summary>
	/// Computes the slot writes a move would make without touching any slots. It returns a pair of
	/// nulls when nothing is valid. The only side effect is on the server, where a spawned item
	/// that holds a container gets that container created.
	/// </summary>
	public (InvActionPerformInfo sourceInfo, InvActionPerformInfo destInfo) ValidateAction(InvAction action, bool asClient = true) {
		// The roles are reversed for the source slot: it must hold sourceItem and must accept
		// destExpectedItem, because a swap moves that item back into it.
		var srcCIndexAsClient = ValidateIndex(action.sourceContainerId, action.sourceIndex, action.destExpectedItem, action.sourceItem, asClient, out var srcC);
		var dstCIndexAsClient = ValidateIndex(action.destContainerId, action.destIndex, action.sourceItem, action.destExpectedItem, asClient, out var dstC);
		int dbgBackupDest = -1;
		int dbgHowValid = 0;
		var realDstCIndexAsClient = dstCIndexAsClient;
		var realDst = action.destContainerId;
		// Each non-zero backup is searched as any-open, starting from slot 0.
		if (realDstCIndexAsClient == null) {
			backupContainers[0] = action.backDestContainerA;
			backupContainers[1] = action.backDestContainerB;
			backupContainers[2] = action.backDestContainerC;
			backupContainers[3] = action.backDestContainerD;
			backupContainers[4] = action.backDestContainerE;
			backupContainers[5] = action.backDestContainerF;
			backupContainers[6] = action.backDestContainerG;
			backupContainers[7] = action.backDestContainerH;
			backupContainers[8] = action.backDestContainerI;
			backupContainers[9] = action.backDestContainerJ;
			for (int i = 0; i < backupContainers.Length; i++) {
				if (backupContainers[i] != 0) {
					dstCIndexAsClient = ValidateIndex(backupContainers[i], 0, action.sourceItem, SPECIALITEM_ANYOPEN, asClient, out dstC);
					if (dstCIndexAsClient != null) {
						realDstCIndexAsClient = dstCIndexAsClient;
						realDst = backupContainers[i];
						dbgBackupDest = i;
						if (debugLog) {
							Debug.Log($"confirmedDestIx={realDstCIndexAsClient.Value} is backup i={i}");
						}
						break;
					}
				}
			}
		}
		// With no valid destination and the drop flag set, realDst becomes 0, which means a world
		// drop.
		bool actionDestroyConfirmed = realDstCIndexAsClient == null && action.dropIfNoValidDest;
		if (actionDestroyConfirmed) {
			realDst = 0;
		}
		// Checks again that the final destination (possibly a backup) and the source accept the
		// incoming items. If either check fails, both indices are cleared.
		if (action.sourceItem?.id > 0 && realDstCIndexAsClient != null && dstC?.DisallowItem(realDstCIndexAsClient.Value, action.sourceItem) == true) {
			srcCIndexAsClient = null;
			realDstCIndexAsClient = null;
			dbgHowValid = 10;
		}
		if (action.destExpectedItem?.id > 0 && srcCIndexAsClient != null && srcC?.DisallowItem(srcCIndexAsClient.Value, action.destExpectedItem) == true) {
			srcCIndexAsClient = null;
			realDstCIndexAsClient = null;
			dbgHowValid = 11;
		}
		InvActionPerformInfo sourceInfo = null;
		InvActionPerformInfo destInfo = null;
		// A spawn has no source slot, so only destInfo is set. Same-id stacks add together up to
		// maxStackSize. For example, 40 spawned onto 30 with a limit of 50 gives 50.
		if (action.sourceItem != null && action.sourceContainerId == SPECIALSOURCEID_SPAWN && realDstCIndexAsClient != null) {
			int sourceSlotCount = action.sourceItem.def?.Get<ContainerData>()?.slotCount ?? 0;
			// Only the server creates the nested container, and it stores the new id on
			// action.sourceItem itself.
			if (action.sourceItem.containerId == 0 && sourceSlotCount > 0 && !asClient) {
				action.sourceItem.containerId = SERVER_CreateContainer(action.sourceItem.id, null, null, action.sourceItem.def.displayName + "_nested");
			}
			int newAmount = action.sourceItem.count;
			var dstItemNow = asClient ? dstC[realDstCIndexAsClient.Value] : dstC.MGR_ONLY_items[realDstCIndexAsClient.Value];
			if (dstItemNow?.id == action.sourceItem.id) {
				newAmount = Mathf.Min(action.sourceItem.def.maxStackSize, newAmount + dstItemNow.count);
			}
			destInfo = new InvActionPerformInfo { clientActionId = action.clientActionId, containerId = realDst, ix = realDstCIndexAsClient.Value, item = action.sourceItem.CloneWithCount(newAmount) };
			dbgHowValid = 1;
		} else if (srcCIndexAsClient != null || action.sourceContainerId == SPECIALSOURCEID_SPAWN) {
			// A world drop empties the source slot when there is one, and the whole sourceItem
			// goes to dropWp.
			if (realDst == 0) {
				if (srcCIndexAsClient != null) {
					sourceInfo = new InvActionPerformInfo { clientActionId = action.clientActionId, containerId = action.sourceContainerId, ix = srcCIndexAsClient.Value, item = null };
				}
				destInfo = new InvActionPerformInfo { clientActionId = action.clientActionId, containerId = 0, ix = 0, item = action.sourceItem, dropWp = action.dropWp };
				dbgHowValid = 2;
			} else if (srcCIndexAsClient != null && realDstCIndexAsClient != null) {
				var srcItem = asClient ? srcC[srcCIndexAsClient.Value] : srcC.MGR_ONLY_items[srcCIndexAsClient.Value];
				var dstItem = asClient ? dstC[realDstCIndexAsClient.Value] : dstC.MGR_ONLY_items[realDstCIndexAsClient.Value];
				sourceInfo = new InvActionPerformInfo { clientActionId = action.clientActionId, containerId = action.sourceContainerId, ix = srcCIndexAsClient.Value };
				destInfo = new InvActionPerformInfo { clientActionId = action.clientActionId, containerId = realDst, ix = realDstCIndexAsClient.Value };
				// When both slots are empty, both infos keep a null item.
				if (srcItem != null || dstItem != null) {
					if (srcItem == null || dstItem == null) {
						var nonNullItem = srcItem ?? dstItem;
						// With one side empty, the whole stack moves if sourceAmt is 0 or below or
						// covers it. Otherwise the stack splits. For example, 10 in the source
						// with sourceAmt 3 leaves 7 in the source and puts 3 in the destination.
						if (action.sourceAmt <= 0 || nonNullItem.count <= action.sourceAmt) {
							sourceInfo.item = dstItem;
							destInfo.item = srcItem;
							dbgHowValid = 6;
						} else {
							sourceInfo.item = nonNullItem.CloneWithCount(srcItem == null ? action.sourceAmt : nonNullItem.count - action.sourceAmt);
							destInfo.item = nonNullItem.CloneWithCount(dstItem == null ? action.sourceAmt : nonNullItem.count - action.sourceAmt);
							dbgHowValid = 7;
						}
					} else {
						// Different ids, or the neverCombineStacks flag, make the two slots swap.
						if (srcItem.id != dstItem.id || action.neverCombineStacks) {
							sourceInfo.item = dstItem;
							destInfo.item = srcItem;
							dbgHowValid = 3;
						} else {
							// A merge moves the smallest of the destination's free room, the
							// source count and sourceAmt when positive. For example, 2 free and 5
							// in the source moves 2, leaving 3 in the source and adding 2 to the
							// destination.
							int newCount = dstItem.RemainingCapacity;
							newCount = Mathf.Min(newCount, srcItem.count);
							dbgHowValid = 4;
							if (action.sourceAmt > 0) {
								newCount = Mathf.Min(newCount, action.sourceAmt);
								dbgHowValid = 5;
							}
							// When no room is left, the two slots swap instead of merging.
							if (newCount == 0) {
								sourceInfo.item = dstItem;
								destInfo.item = srcItem;
							} else {
								sourceInfo.item = (newCount >= srcItem.count) ? null : srcItem.CloneWithCount(srcItem.count - newCount);
								destInfo.item = dstItem.CloneWithCount(dstItem.count + newCount);
								dbgHowValid = 12;
							}
						}
					}
				}
			} else if (srcCIndexAsClient != null && realDst == SPECIALDEST_DESTROY) {
				// A destroy clears the source slot, or keeps count minus sourceAmt when that is
				// above 0. For example, 10 with sourceAmt 4 keeps 6. The count comes from
				// action.sourceItem rather than from the slot. No destInfo is produced.
				sourceInfo = new InvActionPerformInfo { clientActionId = action.clientActionId, containerId = action.sourceContainerId, ix = srcCIndexAsClient.Value };
				dbgHowValid = 13;
				if (action.sourceAmt > 0) {
					int rem = action.sourceItem.count - action.sourceAmt;
					if (rem > 0) {
						sourceInfo.item = action.sourceItem.CloneWithCount(rem);
					}
					dbgHowValid = 6;
				}
			}
		}
		if (debugLog) {
			Debug.Log($"Inv action: {srcCIndexAsClient} -> {realDstCIndexAsClient}\nsourceInfo: {sourceInfo}\ndestInfo: {destInfo}\ndbgBackupDest: {dbgBackupDest}\ndbg: {dbgHowValid}\nsourceAmt: {action.sourceAmt}");
		}
		return (sourceInfo, destInfo);
	}

	[ServerRpc(RequireOwnership = false)]
	private void TryPerformActionServer(InvAction action, NetworkConnection conn = null) {
		// A repeated (client, action) pair is logged but still processed.
		if (!seenRequests.Add((conn.ClientId, action.clientActionId))) {
			Debug.LogError($"Double request process conn.ClientId={conn.ClientId} action.clientActionId={action.clientActionId}");
		}
		// A spawn that MaySpawn rejects yields default, a pair of nulls, which is reported as
		// failure.
		var validated = MaySpawn(action, conn) ? ValidateAction(action, false) : default;
		if (debugLog) {
			Debug.Log($"TryPerformActionServer\nsrcAction={validated.sourceInfo}\ndstAction={validated.destInfo}");
		}
		if (validated.sourceInfo != null) {
			// The source is written before the destination, so if both name the same slot, the
			// destination's item stays.
			if (idToContainer.TryGetValue(validated.sourceInfo.containerId, out var sourceContainer)) {
				sourceContainer.MGR_ONLY_items[validated.sourceInfo.ix] = validated.sourceInfo.item;
			}
		}
		if (validated.destInfo != null) {
			if (idToContainer.TryGetValue(validated.destInfo.containerId, out var destContainer)) {
				destContainer.MGR_ONLY_items[validated.destInfo.ix] = validated.destInfo.item;
			} else {
				// Spawns a dropped object at dropWp. Its sub id comes from the first collider
				// within 0.1 units that has a SubBehaviour in its parents, and is 0 if none does.
				if (validated.destInfo.containerId == 0) {
					var droppedObjectInstance = GameObject.Instantiate(Stuff.DroppedObjectPrefab);
					var nob = droppedObjectInstance.GetComponent<NetworkObject>();
					var dib = droppedObjectInstance.GetComponent<DroppedItemBehavior>();
					int subId = 0;
					int sphereProbeCount = Physics.OverlapSphereNonAlloc(validated.destInfo.dropWp, 0.1f, subProbeResults);
					for (int i = 0; i < sphereProbeCount; i++) {
						var sub = subProbeResults[i].GetComponentInParent<SubBehaviour>();
						if (sub != null) {
							subId = sub.id.Value;
							break;
						}
					}
					dib.InitializeServer(subId, validated.destInfo.dropWp, validated.destInfo.item);
					Spawn(nob);
				}
			}
		}
		// The move is reported as successful when either side produced a write.
		InvActionComplete(conn, action.clientActionId, validated.sourceInfo != null || validated.destInfo != null);
	}

	// The host's client may spawn items anywhere; another client only into its own body's containers (those a pickup falls back on).
	private static bool MaySpawn(InvAction action, NetworkConnection conn) {
		// Anything that is not a spawn passes. For a spawn, the destination must be one of the
		// owner's backup ids, and every backup in the request must be one too. 0 is added to that
		// list so empty backup fields pass.
		if (action.sourceContainerId != SPECIALSOURCEID_SPAWN || conn.IsLocalClient) {
			return true;
		}
		return action.destContainerId > 0 && P_PlayerInvController.all.Exists(inv => {
			if (inv.Owner != conn) {
				return false;
			}
			var own = new InvAction();
			inv.AddBackupDestinations(own);
			var ownIds = new List<int>(Backups(own)) { 0 };
			return ownIds.Contains(action.destContainerId) && Array.TrueForAll(Backups(action), ownIds.Contains);
		});
	}

	/// <summary>
	/// Gathers BackupDest for indices 0 through 9.
	/// </summary>
	private static int[] Backups(InvAction a) {
		var ids = new int[10];
		for (int i = 0; i < ids.Length; i++) {
			ids[i] = P_PlayerInvController.BackupDest(a, i);
		}
		return ids;
	}

	private Dictionary<int, bool> clientInvActionResponse = new Dictionary<int, bool>();

	[TargetRpc]
	private void InvActionComplete(NetworkConnection conn, int clientActionId, bool response) {
		// An id this client is not tracking returns early, and no response is recorded for it.
		if (!clientActionIdToSourceAndDest.Remove(clientActionId, out var sourceAndDest)) {
			return;
		}
		// Only the first entry with this action id is removed from each list before the overrides
		// refresh.
		if (containerToPendingAction.TryGetValue(sourceAndDest.sourceContainerId, out var sourcePending)) {
			for (int i = 0; i < sourcePending.Count; i++) {
				if (sourcePending[i].clientActionId == clientActionId) {
					sourcePending.RemoveAt(i);
					break;
				}
			}
			if (idToContainer.TryGetValue(sourceAndDest.sourceContainerId, out var sourceContainer)) {
				sourceContainer.UpdateOverrides(sourcePending);
			}
		}
		if (containerToPendingAction.TryGetValue(sourceAndDest.destContainerId, out var destPending)) {
			for (int i = 0; i < destPending.Count; i++) {
				if (destPending[i].clientActionId == clientActionId) {
					destPending.RemoveAt(i);
					break;
				}
			}
			if (idToContainer.TryGetValue(sourceAndDest.destContainerId, out var destContainer)) {
				destContainer.UpdateOverrides(destPending);
			}
		}
		clientInvActionResponse.Add(clientActionId, response);
	}

	/// <summary>
	/// On the client, the move is validated locally first. Its writes become pending overrides, the
	/// server is asked to apply it, and the method waits frame by frame for InvActionComplete.
	/// </summary>
	public async Awaitable<bool> TryPerformAction(InvAction action) {
		action.timePerformed = Time.time;
		action.clientActionId = nextClientActionId++;
		var validated = ValidateAction(action, true);
		if (validated.sourceInfo == null && validated.destInfo == null) {
			return false;
		}
		// Requiring an id above 0 leaves out world drops and destroys, which change no container.
		if (validated.sourceInfo?.containerId > 0) {
			if (!containerToPendingAction.TryGetValue(validated.sourceInfo.containerId, out var pending)) {
				containerToPendingAction[validated.sourceInfo.containerId] = pending = new List<InvActionPerformInfo>();
			}
			pending.Add(validated.sourceInfo);
			if (idToContainer.TryGetValue(validated.sourceInfo.containerId, out var sourceContainer)) {
				sourceContainer.UpdateOverrides(pending);
			}
		}
		if (validated.destInfo?.containerId > 0) {
			if (!containerToPendingAction.TryGetValue(validated.destInfo.containerId, out var pending)) {
				containerToPendingAction[validated.destInfo.containerId] = pending = new List<InvActionPerformInfo>();
			}
			pending.Add(validated.destInfo);
			if (idToContainer.TryGetValue(validated.destInfo.containerId, out var destContainer)) {
				destContainer.UpdateOverrides(pending);
			}
		}
		// Recorded before the server RPC so InvActionComplete can find the containers when the
		// reply arrives.
		clientActionIdToSourceAndDest[action.clientActionId] = (validated.sourceInfo?.containerId ?? 0, validated.destInfo?.containerId ?? 0);
		if (debugLog) {
			Debug.Log($"TryPerformAction action={action}\naction.sourceContainerId={action.sourceContainerId}\naction.destContainerId={action.destContainerId}\n");
		}
		TryPerformActionServer(action);
		bool response;
		while (!clientInvActionResponse.Remove(action.clientActionId, out response)) {
			await Awaitable.NextFrameAsync();
		}
		return response;
	}

	/// <summary>
	/// Flags slot index of the container's synced list as dirty. An unknown container id does
	/// nothing.
	/// </summary>
	public static void SERVER_MarkDirty(int containerId, int index) {
		if (!instance.idToContainer.TryGetValue(containerId, out var container)) {
			return;
		}
		container.MGR_ONLY_items.Dirty(index);
	}

}
