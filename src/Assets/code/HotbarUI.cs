/*
 * Lays out and drives the player's hotbar. The row holds a hand slot at combined index 0, then the
 * hotbar slots at 1..N, then the equipment slots, with nested columns for items that are
 * containers. Slot UI is built lazily once the player's inventory exists, and Update returns early
 * until then. Update also fades a drop zone while an item is dragged, reads scroll and number-key
 * input to change the selected slot or move items onto the hovered slot, and repositions every
 * slot. UpdateOneSlot records hover state, which the input code reads on the following frame.
 */
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class HotbarUI : MonoBehaviour
{
    public static HotbarUI instance;
    public Transform content;


    public GameObject slotPrefab;
    public Sprite defaultItemSprite;


    public InputAction selectAction;

    public bool enableInputs = true;

    public bool selectedItemIsInHand = false;

    public bool dropHovered;

    private ContainerSpawner drag;
    private ContainerSpawner hotbar;
    private ContainerSpawner equipment;
    private InvSlotUI handSlot;
    private List<InvSlotUI> hotbarSlots = new List<InvSlotUI>();
    private List<InvSlotUI> equipSlots = new List<InvSlotUI>();
    private List<List<InvSlotUI>> nestedSlots = new List<List<InvSlotUI>>();

    private InputAction[] selectSlotActions;
    private InputAction changeSlotAction;

    private void OnEnable()
    {
        instance = this;
        _dzAlpha = dropZone.color.a;
    }

    /// <summary>
    /// Returns true once slot UI exists. The hand, hotbar and equipment slots are created in the
    /// same order as the combined indices, so the list positions line up with those indices.
    /// </summary>
    private bool WaitForPlayerLoad()
    {
        if(hotbarSlots.Count > 0) return true;

        hotbar = P_PlayerInvController.me?.hotbar;
        if (hotbar?.container == null) return false;

        drag = P_PlayerInvController.me?.hands;

        var invSlotUI = Instantiate(slotPrefab).GetComponent<InvSlotUI>();
        invSlotUI.gameObject.transform.SetParent(content);
        handSlot = invSlotUI;

        for (int i = 0; i < hotbar.data.slotCount; i++)
        {
            invSlotUI = Instantiate(slotPrefab).GetComponent<InvSlotUI>();
            invSlotUI.gameObject.transform.SetParent(content);
            hotbarSlots.Add(invSlotUI);
        }

        equipment = P_PlayerInvController.me.equipment;
        for (int i = 0; i < equipment.data.slotCount; i++)
        {
            invSlotUI = Instantiate(slotPrefab).GetComponent<InvSlotUI>();
            invSlotUI.gameObject.transform.SetParent(content);
            equipSlots.Add(invSlotUI);
            for (int j = 0; j < equipment.data.slotRestrictions.Length; j++)
            {
                var r = equipment.data.slotRestrictions[j];
                // A restriction with an empty sprite name is skipped. Index -1 applies to every
                // equipment slot, and if several restrictions match, the last one sets the sprite.
                if (r.spriteName == "") continue;
                if (r.index != i && r.index != -1) continue;
                invSlotUI.restrictionSprite.sprite = Stuff.NamedSprites[r.spriteName];
                invSlotUI.restrictionSprite.enabled = true;
            }
        }

        // Each hotbar slot gets its own action, plus one for the hand. With 8 slots this looks up
        // Hotbar1..Hotbar9, and Hotbar1 selects index 0.
        selectSlotActions = new InputAction[hotbar.data.slotCount + 1];
        for (int i = 0; i < hotbar.data.slotCount + 1; i++)
        {
            selectSlotActions[i] = InputSystem.actions.FindAction($"Hotbar{i+1}");
        }

        changeSlotAction = InputSystem.actions.FindAction("Zoom");
        
        return true;
    }

    public float mouseDistance = 0;
    public int? hoveredIx = null;
    private float _dropHoverT = 0;

    #region UPDATE
    public Image dropZone;
    public Image dropZoneBorder;
    private float _dzAlpha;
    private bool _lastWasHidden = false;
    private bool dropZoneShowing = true;
    private void Update()
    {
        // Drop zone %
        var showDropZone = PController_Alt.me is { DragSourceSlot: not null } && CursorManager.MouseAvailable;
        // Activation only toggles on change, avoiding a SetActive call every frame.
        if (dropZoneShowing != showDropZone)
        {
            dropZoneShowing = showDropZone;
            dropZone.gameObject.SetActive(showDropZone);
        }
        if (dropZoneShowing)
        {
            float dist = 0;
            var rtDZ = dropZone.rectTransform;
            var size = Vector2.Scale(rtDZ.rect.size, rtDZ.lossyScale);
            var rectDZ = new Rect((Vector2)rtDZ.position - size * rtDZ.pivot, size);
            var mPos = MouseFix.pos;
            // Distance is how far the mouse lies outside the rectangle on its worst axis, and 0
            // inside it. The zone counts as hovered within 5 units.
            dist = Mathf.Max(dist, rectDZ.xMin - mPos.x);
            dist = Mathf.Max(dist, rectDZ.yMin - mPos.y);
            dist = Mathf.Max(dist, mPos.x - rectDZ.xMax);
            dist = Mathf.Max(dist, mPos.y - rectDZ.yMax);
            dropHovered = dist <= 5;
        }
        else
        {
            dropHovered = false;
        }
        // The fade takes 0.1 s. Alpha ranges from 0.5× the original alpha to 2.5×, and the border
        // is twice that.
        _dropHoverT = Mathf.Clamp01(_dropHoverT + Time.deltaTime * 10 * (dropHovered ? 1 : -1));
        dropZone.color = new Color(1, 1, 1, _dzAlpha * (_dropHoverT * 2 + .5f));
        dropZoneBorder.color = new Color(1, 1, 1, _dzAlpha * 2 * (_dropHoverT * 2 + .5f));

        if(!WaitForPlayerLoad()) return;

        var hide = CameraMgr.instance.lastActivePoint.hideHotbar;
        if (hide != _lastWasHidden)
        {
            _lastWasHidden = hide;
            content.gameObject.SetActive(!hide);
        }
        if (hide) return;

        if (enableInputs)
        {

            // Scroll y beyond ±0.5 steps one slot. The wrap size covers the hand and hotbar, plus
            // the equipment slots once the selection is past hotbar.Count. Adding ns before the
            // modulo keeps the result non-negative: with 8 hotbar slots, selection 0 and delta -1
            // give (0 + 9 - 1) % 9 = 8.
            float s = changeSlotAction.ReadValue<Vector2>().y;
            int delta = s > .5f ? 1 : s < -.5f ? -1 : 0;

            var me = P_PlayerInvController.me;
            int newSelection = me.SelectedHotbarSlot;
            int ns = hotbar.data.slotCount + 1 + (newSelection > hotbar.Count
                ? equipment.data.slotCount
                : 0);
            newSelection = (newSelection + ns + delta) % ns;

            int? pressedSlot = null;
            // If several number keys are pressed on the same frame, the highest one wins.
            for (int i = 0; i < hotbar.data.slotCount + 1; i++)
            {
                if (selectSlotActions[i].WasPressedThisFrame())
                    pressedSlot = i;
            }
            if (pressedSlot is not null)
            {
                // Pressing a number key while hovering a different slot asks ContainerManager to
                // move the pressed slot's item onto the hovered slot. It passes both current items
                // so the manager can check they are unchanged, and the selection still switches to
                // the pressed slot.
                if (hoveredIx is not null && hoveredIx.Value != pressedSlot)
                {
                    var srcPair = me.CombinedIxToContainerIdAndIndex(pressedSlot.Value);
                    var (srcContId, srcIx, srcCont) = srcPair;

                    var hPair = hoveredIx is not null ? me.CombinedIxToContainerIdAndIndex(hoveredIx.Value) : srcPair;
                    var (hContId, hIx, hCont) = hPair;

                    Debug.Log(
                        $"srcContId={srcContId}, srcIx={srcIx}, srcCont={srcCont}\n" +
                        $"hContId={hContId}, hIx={hIx}, hCont={hCont}");
                    
                    {
                        ContainerManager containerManager = ContainerManager.instance;
                        ContainerManager.InvAction invAction = new()
                        {
                            sourceContainerId = srcContId,
                            sourceIndex = srcIx,
                            sourceItem = srcCont?[srcIx],

                            destContainerId = hContId,
                            destIndex = hIx,
                            destExpectedItem = hCont?[hIx],
                        };
                        containerManager.TryPerformAction(invAction);
                    }
                }

                newSelection = pressedSlot.Value;
            }
            
            if (newSelection != me.SelectedHotbarSlot)
                me.SetSelectedHotbarSlot(newSelection);
        }

        // Cleared here and refilled by UpdateOneSlot below, so during input handling it holds the
        // previous frame's hovered slot.
        hoveredIx = null;

        #endregion HANDLE_INPUTS

        #region POSITION SLOTS
        // Slots are 72 units apart, and 100 extra units separate the hotbar from the equipment.
        // With 8 hotbar and 3 equipment slots, width = 10 × 64 + 6 × 8 + 100 = 788, so on a
        // 1920-wide screen x starts at 566.
        var countAll = (hotbar.data.slotCount + equipment.data.slotCount - 1);
        var width = countAll * 64 + (hotbar.data.slotCount - 2) * 8 + 100;
        var x = (Screen.width - width) / 2;
        mouseDistance = 1000;

        UpdateOneSlot(handSlot, 0, x, drag[0]);
        x += 72;

        for (int i = 0; i < hotbar.data.slotCount; i++)
        {
            var invSlotUI = hotbarSlots[i];
            UpdateOneSlot(invSlotUI, i + 1, x, hotbar[i]);
            UpdateNestedSlots(i + 1, hotbar[i], x);
            x += 72;
        }
        
        x += 100;
        for (int i = 0; i < equipment.data.slotCount; i++)
        {
            var invSlotUI = equipSlots[i];
            UpdateOneSlot(invSlotUI, hotbar.data.slotCount + i + 1, x, equipment[i]);
            UpdateNestedSlots(hotbar.data.slotCount + i + 1, equipment[i], x);
            x += 72;
        }

        // Cleared after layout, so it only affects the next frame's slots if something sets it
        // again before then.
        selectedItemIsInHand = false;
        #endregion POSITION_SLOTS
    }

    /// <summary>
    /// Shows the slots of a container item as a column above slot i. It keeps one reusable list per
    /// combined index, instantiates slots only as needed, and hides any beyond the item's slot
    /// count.
    /// </summary>
    private void UpdateNestedSlots(int i, Item item, int offset)
    {
        while (nestedSlots.Count < hotbar.data.slotCount + equipment.data.slotCount + 1)
        {
            nestedSlots.Add(new List<InvSlotUI>());
        }

        var sc = item?.def?.Get<ContainerData>()?.slotCount ?? 0;
        var currentSlots = nestedSlots[i];

        for (int j = sc; j < nestedSlots[i].Count; j++)
        {
            currentSlots[j].gameObject.SetActive(false);
        }
        // Items without container data, or without a positive container id, get no column.
        if(sc == 0 || item.containerId <= 0) return;

        // An unknown container id leaves _cont null, so the column is drawn empty.
        ContainerManager.instance.idToContainer.TryGetValue(item.containerId, out var _cont);
        int yOffset = 84;
        for (int j = 0; j < sc; j++)
        {
            InvSlotUI ivSlot;
            if (currentSlots.Count <= j)
            {
                ivSlot = Instantiate(slotPrefab).GetComponent<InvSlotUI>();
                ivSlot.gameObject.transform.SetParent(content);
                currentSlots.Add(ivSlot);
            }

            ivSlot = currentSlots[j];
            ivSlot.gameObject.SetActive(true);
            // Nested slots use index 1000 + 100·i + j, for example 1201 for slot 1 above hotbar
            // slot 2, which keeps them clear of the top-level indices. Each slot sits 68 units
            // above the previous one, starting at 84.
            UpdateOneSlot(ivSlot, 1000 + 100 * i + j, offset, _cont?[j], yOffset);
            yOffset += 68;
        }
    }

    private void UpdateOneSlot(InvSlotUI slot, int index, int offset, Item item, int yOffset = 0)
    {
        var playerInv = P_PlayerInvController.me;
        slot.selected = playerInv.SelectedHotbarSlot == index;

        slot.hotbarIx = index;

        var rt = (RectTransform)slot.transform;
        // The slot is centred horizontally on offset and placed 50 + yOffset above the bottom
        // edge.
        rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, offset - rt.sizeDelta.x/2, rt.sizeDelta.x);
        rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 50 + yOffset, rt.sizeDelta.y);
        // The hand overlay always shows on the hand slot. For a non-empty slot it also shows on
        // the slot being dragged from, or on the selected slot when its item is marked as held in
        // hand.
        var showingHand = index == 0;
        if (item != null)
        {
            if (PController_Alt.me?.DragSourceSlot is {} ix)
            {
                if (ix == index)
                {
                    showingHand = true;
                }
            }

            if (selectedItemIsInHand && slot.selected)
            {
                showingHand = true;
            }
        }
        slot.handOverlay.enabled = showingHand;
        // Labels show index + 1, so the hand slot reads 1. Equipment and nested slots hide the
        // label because their index exceeds hotbar.Count.
        slot.hotkeyTxt.enabled = index <= hotbar.Count;
        slot.hotkeyTxt.text = $"{index + 1}";
        slot.showCell = index != 0;
        int id = item?.id ?? 0;
        // Sprite and count are cached so they are only reassigned on change. An id of 0 means
        // empty, and an item with no sprite falls back to defaultItemSprite.
        if (slot.displayedId != id)
        {
            slot.displayedId = id;
            slot.itemSprite.sprite = item?.def?.sprite != null ? item.def.sprite : (id > 0 ? defaultItemSprite : null);
            slot.itemSprite.enabled = slot.itemSprite.sprite != null;

        }

        int count = item?.count ?? 0;
        if (slot.displayedCount != count)
        {
            slot.displayedCount = count;
            // A count of 1 shows no number.
            slot.countText.text = count > 1 ? count.ToString() : "";
        }

        slot.durability.enabled = item?.def?.maxDurability > 0;
        slot.durabilityBG.enabled = item?.def?.maxDurability > 0;
        // The bar's width is 48 units times durability, so a durability of 1 gives the full 48.
        slot.durability.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 27, 48 * (item?.durability ?? 0));

        var dist = slot.transform.MouseDist();
        // A slot counts as hovered within 4 units. mouseDistance keeps the smallest distance over
        // all slots this frame.
        slot.UpdateHovered(dist <= 4);
        if (dist <= 4) hoveredIx = index;

        this.mouseDistance = Mathf.Min(dist, this.mouseDistance);
    }
}
