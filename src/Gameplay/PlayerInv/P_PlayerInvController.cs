/*
 * Per-player FishNet inventory with hands, hotbar and equipment containers plus the selected slot
 * and held draggable. Both are sent by ServerRpc into SyncVars while the owner keeps a local copy
 * it reads at once. Each owner frame, an item left in hands goes to the hotbar once another slot
 * is selected or a draggable is held. One combined index addresses hands, hotbar, equipment and
 * nested backpack slots.
 */
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;

public class P_PlayerInvController : NetworkBehaviour
{
    // inter-object reference
    public static P_PlayerInvController me;
    public static List<P_PlayerInvController> all = new();
    [HideInInspector] public PControllerManager mgr;

    // containers
    public ContainerSpawner hands;
    public ContainerSpawner hotbar; // can hold regular items, & each slot can recurse into the associated inv
    public ContainerSpawner equipment; // can hold special items (exosuit + module, jetpack, parachute, wingsuit, suitlight, etc)

    // state
    public readonly SyncVar<int> _selectedHotbarSlot = new();
    /// <summary>
    /// The owner reads its local prediction; every other client reads the synced value.
    /// </summary>
    public int SelectedHotbarSlot => IsOwner ? localSelectedHotbarSlot : _selectedHotbarSlot.Value;
    private int localSelectedHotbarSlot;    // predicted so player can hold waypoint/flare/etc ASAP
    public readonly SyncVar<DragInteractable> _heldDraggable = new();
    public DragInteractable HeldDraggable => IsOwner ? localHeldDraggable : _heldDraggable.Value;
    private DragInteractable localHeldDraggable;    // predicted so waypoint preview appears instantly
    public bool pickupInProgress; // to prevent sending a TryPerformAction to deposit in hands before the pickup award has been received

    [ServerRpc]
    void SetSelectedHotbarSlotRPC(int slot) => _selectedHotbarSlot.Value = slot;

    // note: set to 0 = hands
    public void SetSelectedHotbarSlot(int slot)
    {
        // Sent to the server and stored locally at once, so the owner sees the change before the
        // SyncVar returns.
        SetSelectedHotbarSlotRPC(slot);
        localSelectedHotbarSlot = slot;
    }

    [ServerRpc]
    void SetHeldDraggableRPC(DragInteractable draggable) => _heldDraggable.Value = draggable;

    public void SetHeldDraggable(DragInteractable draggable)
    {
        SetHeldDraggableRPC(draggable);
        localHeldDraggable = draggable;

        // if they're holding a draggable, auto-select it
        if (draggable != null)
            SetSelectedHotbarSlot(0);
    }

    private void OnEnable()
    {
        Application.targetFrameRate = 250;
        mgr = GetComponent<PControllerManager>();
        all.Add(this);
    }

    private void OnDisable()
    {
        all.Remove(this);
    }

    void Update()
    {
        if (Owner != null && SessionInfo.TryGetName(Owner.ClientId, out var n))
            name = "Player " + n;

        if (!IsOwner) return;

        var doMoveFromHandsToHotbar = false;
        // An item in hands is moved out when a slot other than hands is selected or a draggable is
        // held.
        if (hands[0] != null && !pickupInProgress)
            doMoveFromHandsToHotbar = SelectedHotbarSlot != 0 || HeldDraggable != null;

        if (doMoveFromHandsToHotbar)
        {
            // Instead of a real expected item, the SPECIALDESTID_ANYOPEN marker is passed;
            // dropIfNoValidDest with dropWp at the player position handles an item that cannot be
            // placed.
            ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction()
            {
                sourceContainerId = hands.containerId.Value,
                sourceIndex = 0,
                sourceItem = hands[0],
                sourceAmt = hands[0]?.count ?? 0,

                destContainerId = me.hotbar.containerId.Value,
                destIndex = 0,
                destExpectedItem = new Item() { id = ContainerManager.SPECIALDESTID_ANYOPEN },
                dropWp = transform.position,
                dropIfNoValidDest = true,
            });
        }

        // Selecting any slot but hands clears the draggable, and SetHeldDraggable selects hands,
        // so the two stay exclusive.
        if (SelectedHotbarSlot != 0 && HeldDraggable != null)
            SetHeldDraggable(null);
    }

    public override void OnOwnershipClient(NetworkConnection prevOwner)
    {
        // The static me follows the locally owned player and is cleared if this object loses
        // ownership.
        if (IsOwner)
            me = this;
        else if (me == this)
            me = null;
    }

    // tools

    public Item UsableSelectedItem => SelectedHotbarSlot == 0 ? null : SelectedItem;

    public (int, int, ItemContainer) SelectedItemSlotInfo => CombinedIxToContainerIdAndIndex(SelectedHotbarSlot);

    public Item SelectedItem => SelectedItemSlotInfo switch { var (_, ix, container) => container?[ix] };

    /// <summary>
    /// Returns the first equipment slot whose allowed tags include requiredTag, or -1 if none lists
    /// it.
    /// </summary>
    public int EquipSlotIx(string requiredTag)
    {
        for (var i = 0; i < equipment.data.slotRestrictions.Length; i++)
        foreach (var tag in equipment.data.slotRestrictions[i].allowedTags)
            if (tag == requiredTag)
                return i;
        return -1;
    }

    public (int containerId, int index, ItemContainer c) CombinedIxToContainerIdAndIndex(int ix)
    {
        if (ix >= 1000) // backpack slots, stored as huge indices
        {
            // Backpack index = 1000 + base slot × 100 + slot: 1203 gives base combined slot 2 and
            // slot 3 in the container carried by that item.
            var baseIx = (ix - 1000) / 100;
            var slotIx = ix - 1000 - baseIx * 100;

            var (_, baseIndex, baseC) = CombinedIxToContainerIdAndIndex(baseIx);
            // An empty base slot or an item with no container of its own yields (0, 0, null).
            if (baseC[baseIndex] is not { } item || item.containerId == 0)
                return (0, 0, null);
            if (!ContainerManager.instance.idToContainer.TryGetValue(item.containerId, out var container))
                return (0, 0, null);
            return (item.containerId, slotIx, container);
        }

        if (hotbar.container == null) return (0, 0, null);

        // With a 5-slot hotbar: 0 is hands, 1 to 5 are hotbar 0 to 4, and 6 upward are equipment 0
        // upward.
        if (ix >= hotbar.container.Count + 1)
            return (equipment.containerId.Value, ix - hotbar.container.Count - 1, equipment.container);

        if (ix == 0)
            return (hands.containerId.Value, 0, hands.container);

        return (hotbar.containerId.Value, ix - 1, hotbar.container);
    }

    // this is duplicated between server & client
    internal static ref int BackupDest(ContainerManager.InvAction action, int i)
    {
        if (i == 0) return ref action.backDestContainerA;
        if (i == 1) return ref action.backDestContainerB;
        if (i == 2) return ref action.backDestContainerC;
        if (i == 3) return ref action.backDestContainerD;
        if (i == 4) return ref action.backDestContainerE;
        if (i == 5) return ref action.backDestContainerF;
        if (i == 6) return ref action.backDestContainerG;
        if (i == 7) return ref action.backDestContainerH;
        if (i == 8) return ref action.backDestContainerI;
        return ref action.backDestContainerJ;
    }

    public void AddBackupDestinations(ContainerManager.InvAction action)
    {
        // Order: equipment, hotbar, hands, then containers carried by equipment items, then by
        // hotbar items; items without a positive containerId are skipped.
        BackupDest(action, 0) = equipment.containerId.Value;
        BackupDest(action, 1) = hotbar.containerId.Value;
        BackupDest(action, 2) = hands.containerId.Value;
        var backupIx = 3;

        for (var i = 0; i < equipment.Count; i++)
        {
            var item = equipment[i];
            if (item == null || item.containerId <= 0)
                continue;
            BackupDest(action, backupIx++) = item.containerId;
        }

        for (var i = 0; i < hotbar.Count; i++)
        {
            var item = hotbar[i];
            if (item == null || item.containerId <= 0)
                continue;
            BackupDest(action, backupIx++) = item.containerId;
        }
    }
}
