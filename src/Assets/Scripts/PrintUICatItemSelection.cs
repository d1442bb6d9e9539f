/*
 * Drives the printer menu each frame: Select over one of the three category buttons picks tools,
 * bodies or trinkets. That fills a pooled row of item buttons, each with a spinning 3D preview.
 * The menu shows details for the hovered or selected item, and pressing the print button sends a
 * request to the active sub tile. Hover is tested by hand against each RectTransform's screen
 * rectangle shrunk by 10 units on every side. Changing the category resets the item selection and
 * rebuilds the previews. bodyMode decides which category may print: only bodies while it is true,
 * anything but bodies while it is false.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class PrintUICatItemSelection : MonoBehaviour
{
    /// <summary>
    /// Points at the most recently enabled menu, assigned in OnEnable.
    /// </summary>
    public static PrintUICatItemSelection instance;

    /// <summary>
    /// -1 means none; otherwise 0 tools, 1 bodies, 2 trinkets, following the slot order filled in
    /// btns.
    /// </summary>
    public int selectedCategory = -1;
    public int hoveredCategory = -1;

    /// <summary>
    /// While true only the bodies category can print; while false the bodies category is the locked
    /// one.
    /// </summary>
    public bool bodyMode = false;

    public InputAction selectAction;

    public GameObject itemButtonPrefab;

    //category
    public RectTransform toolsSpriteSpot;
    public RectTransform bodiesSpriteSpot;
    public RectTransform trinketsSpriteSpot;
    public Image toolsBtn;
    public Image bodiesBtn;
    public Image trinketsBtn;

    //item
    List<PrintUIItemBtn> itemBtns = new();
    /// <summary>
    /// itemBtns, itemTexts and renderedItems share indices: entry i of each belongs to the same
    /// item slot, and renderedItems holds null for ids with no definition.
    /// </summary>
    List<TMP_Text> itemTexts = new();
    List<GameObject> renderedItems = new List<GameObject>();
    /// <summary>
    /// Category hit targets; each Update clears the array and refills only the first three slots,
    /// and null slots are skipped.
    /// </summary>
    RectTransform[] btns = new RectTransform[20];

    public List<int> itemIdsTools;
    public List<int> itemIdsBodies;
    public List<int> itemIdsTrinkets;

    //common
    float[] itemTs = new float[20];
    float[] itemColorTs = new float[20];
    /// <summary>
    /// Only indices 0 to 2 are used, one per category button.
    /// </summary>
    float[] catTs = new float[10];
    float[] catColorTs = new float[10];
    public Color colorBG;
    public Color colorBGSelected;
    public RectTransform itemStartSpot;

    /// <summary>
    /// Set to -2 in OnEnable so the first Update always differs from selectedCategory, even when it
    /// is -1, and builds the item row.
    /// </summary>
    int lastSelectedCat;

    public int selectedItem;
    public int hoveredItem;
    float lastHoveredItemTime;

    public Transform stageRoot;

    public TMP_Text speechText;
    public TMP_Text itemDetailsName;
    public TMP_Text itemDetailsDesc;
    public TMP_Text itemDetailsCarbonCost;
    public TMP_Text itemDetailsMetalCost;
    public GameObject carbonSprite;
    public RectTransform carbonSpriteSpot;
    void OnEnable()
    {
        // The -2 sentinels force a rebuild of the item row and the details panel on the next
        // Update.
        selectAction = UnityEngine.InputSystem.InputSystem.actions.FindAction("Select");
        lastSelectedCat = -2;
        selectedCategory = -1;
        selectedItem = -1;
        hoveredItem = -1;
        lastHoveredItemTime = 0;
        lastDetailsItemIndex = -2;
        instance = this;
    }

    int lastDetailsItemIndex;
    GameObject itemDetailsItemSprite;
    public RectTransform itemDetailsItemSpot;
    void Update()
    {
        //collect buttons
        {
            for (int i = 0; i < btns.Length; i++)
                btns[i] = null;

            btns[0] = toolsBtn.transform as RectTransform;
            btns[1] = bodiesBtn.transform as RectTransform;
            btns[2] = trinketsBtn.transform as RectTransform;
        }

        //detect hovered
        var pos = MouseFix.pos;
        hoveredCategory = -1;
        for (int i = 0; i < btns.Length; i++)
        {
            var btn = btns[i];
            if (btn == null) continue;

            // The world-space rectangle is the rect size scaled by lossyScale, starting at
            // position minus size times pivot. Example: size 200x100, pivot (0.5,0.5), position
            // (500,300) gives x 400..600 and y 250..350, and the 10-unit inset leaves x 410..590,
            // y 260..340 as the hover area.
            var size = Vector2.Scale(btn.rect.size, btn.lossyScale);
            var bounds = new Rect(btn.position - size * btn.pivot, size);
            if (pos.x >= bounds.xMin + 10 && pos.x <= bounds.xMax - 10 && pos.y >= bounds.yMin + 10 && pos.y <= bounds.yMax - 10)
            {
                hoveredCategory = i;

                // Pressing Select while over a category selects it; nothing in this method clears
                // the selection back to -1.
                if (selectAction.WasPressedThisFrame())
                    selectedCategory = i;
            }
        }

        //spawn/change print Ui category items
        UpdateCategoryDisplay(toolsBtn, toolsSpriteSpot, 0);
        UpdateCategoryDisplay(bodiesBtn, bodiesSpriteSpot, 1);
        UpdateCategoryDisplay(trinketsBtn, trinketsSpriteSpot, 2);

        //check if player is trying to print body but it's blocked
        bool postPrintBodyLockout = bodyMode == true && selectedCategory != 1 && selectedCategory >= 0 || bodyMode == false && selectedCategory == 1;

        if (selectedCategory != lastSelectedCat)
        {
            lastSelectedCat = selectedCategory;

            // Without a lock the text reads missing materials. With bodies chosen it says a body
            // already exists, and for other categories it asks for a body first.
            printBtnErrorText.text = !postPrintBodyLockout ? "missing materials" : selectedCategory == 1 ? "existing body found" : "print a body first";
            // A new category drops the item selection and hover, restarts every slot animation,
            // and forces the details panel to refresh.
            selectedItem = -1;
            hoveredItem = -1;
            lastDetailsItemIndex = -2;
            for (int i = 0; i < itemTs.Length; i++)
                itemTs[i] = itemColorTs[i] = 0;

            // Pooled buttons and labels are only hidden, but previews are destroyed and rebuilt
            // for the new list.
            for (int i = 0; i < itemBtns.Count; i++)
                itemBtns[i].gameObject.SetActive(false);
            for (int i = 0; i < itemTexts.Count; i++)
                itemTexts[i].gameObject.SetActive(false);
            for (int i = 0; i < renderedItems.Count; i++)
                if (renderedItems[i])
                    Destroy(renderedItems[i]);
            renderedItems.Clear();

            // -1 yields no list; any other value not 0 or 1 falls through to the trinkets list.
            var ids = selectedCategory == -1 ? null : selectedCategory == 0 ? itemIdsTools : selectedCategory == 1 ? itemIdsBodies : itemIdsTrinkets;
            if (ids != null)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    PrintUIItemBtn btn;
                    TMP_Text text;
                    // The pool grows only when the list is longer than any before. The label is
                    // reparented to this object so it can be placed independently of its button,
                    // and the button goes under itemStartSpot.
                    if (i >= itemBtns.Count)
                    {
                        var btnObj  = Instantiate(itemButtonPrefab, transform);
                        btn         = btnObj.GetComponent<PrintUIItemBtn>();
                        btn.renderedItemId = 0;

                        btn.label.rectTransform.SetParent(transform);
                        btnObj.transform.SetParent(itemStartSpot);

                        text = btn.label;
                        itemTexts.Add(btn.label);
                        itemBtns.Add(btn);
                    }
                    else
                    {
                        btn     = itemBtns[i];
                        text    = itemTexts[i];
                    }
                    btn.gameObject.SetActive(true);
                    text.gameObject.SetActive(true);
                    btn.renderedItemId = ids[i];
                    btn.disabledX.SetActive(postPrintBodyLockout);
                    (btn.transform as RectTransform).position = itemStartSpot.position + i * 260 * Vector3.right;

                    // A null entry keeps the indices aligned with itemBtns; the update loop skips
                    // such slots, so they can't be hovered or selected.
                    if (!ItemDefinition.TryGet(ids[i], out var item))
                    {
                        renderedItems.Add(null);
                        continue;
                    }

                    text.text = item.displayName;
                    // Each preview is a local, non-physical spawn wrapped in a holder, so the
                    // ItemDataUIRenderInfo offset and rotation stay local while the holder is
                    // moved. It is placed under stageRoot with its whole hierarchy set to layer
                    // 12.
                    var instance    = item.SpawnLocalNonPhysical();
                    var holder      = new GameObject("holder");
                    instance.transform.parent = holder.transform;
                    var info = item.Get<ItemDataUIRenderInfo>();
                    instance.transform.localPosition = info != null ? info.offset : Vector3.zero;
                    instance.transform.localEulerAngles = info != null ? info.localRot : Vector3.zero;
                    holder.transform.parent = stageRoot;
                    Extensions.RecursivelySetLayer(holder, 12, false);
                    renderedItems.Add(holder);
                }
            }
        }

        //update items
        for (int i = 0; i < renderedItems.Count; i++)
        {
            var item = renderedItems[i];
            if (item == null) continue;

            var rc = itemBtns[i].transform as RectTransform;
            var size = Vector2.Scale(rc.rect.size, rc.lossyScale);
            var bounds = new Rect(rc.position - size * rc.pivot, size);
            // Hover only sets hoveredItem here; clearing it is left to the timeout in the details
            // step.
            var hovered = pos.x >= bounds.xMin + 10 && pos.x <= bounds.xMax - 10 && pos.y >= bounds.yMin + 10 && pos.y <= bounds.yMax - 10;

            if (hovered)
            {
                hoveredItem = i;
                lastHoveredItemTime = Time.time;

                if (selectAction.WasPressedThisFrame())
                    selectedItem = i;
            }

            //t updates
            {
                // Target is 0.6 when selected plus 0.3 when hovered (0, 0.3, 0.6 or 0.9), reached
                // at up to 10 per second. At 60 fps each step is about 0.167, so going from 0 to
                // 0.9 takes 6 frames.
                var diff = (selectedItem == i ? 0.6f : 0) + (hovered ? 0.3f : 0) - itemTs[i];
                itemTs[i] = Mathf.Clamp01(itemTs[i] + Mathf.Min(10 * Time.deltaTime, Mathf.Abs(diff)) * Mathf.Sign(diff));

                // The background colour blend runs fully in or out in 0.1 s, depending only on
                // selection.
                itemColorTs[i] = Mathf.Clamp01(itemColorTs[i] + Time.deltaTime * 10 * (selectedItem == i ? 1 : -1));

                itemBtns[i].bg.color = Color.Lerp(colorBG, colorBGSelected, itemColorTs[i]);
                
                // The preview rises from 25 to 85 units above the button's sprite spot as t goes 0
                // to 1. The point is cast through the stage camera and placed at its fixed
                // distance along the ray.
                var ray         = StageCamera.instance.cam.ScreenPointToRay(itemBtns[i].spriteSpot.position + Vector3.up * (25 + itemTs[i] * 60));
                item.transform.position         = ray.origin + ray.direction * StageCamera.instance.distance;
                item.transform.localEulerAngles = new Vector3(0, Time.time * 30, 45);
                item.transform.localScale       = Vector3.one * 1.5f;
                itemTexts[i].transform.position = itemBtns[i].spriteSpot.position;
            }
        }

        //update item details
        {
            // A hover lingers 1 s with nothing selected and 0.1 s otherwise, so the details don't
            // flicker as the mouse crosses gaps between buttons.
            if (hoveredItem >= 0)
                if (Time.time - lastHoveredItemTime > (selectedItem == -1 ? 1 : 0.1f))
                    hoveredItem = -1;

            // The hovered item takes precedence over the selected one, and -1 in both shows the
            // speech text instead.
            var detailedItem = hoveredItem >= 0 ? hoveredItem : selectedItem;
            // Texts and the detail preview are rebuilt only when the shown index changes; the old
            // detail preview is destroyed first.
            if (detailedItem != lastDetailsItemIndex)
            {
                lastDetailsItemIndex = detailedItem;

                speechText.enabled = detailedItem == -1;
                itemDetailsName.enabled = detailedItem >= 0;
                itemDetailsDesc.enabled = detailedItem >= 0;
                itemDetailsCarbonCost.enabled = detailedItem >= 0;
                itemDetailsMetalCost.enabled = detailedItem >= 0;
                carbonSprite.SetActive(detailedItem >= 0);

                if (itemDetailsItemSprite)
                    Destroy(itemDetailsItemSprite);
                if (detailedItem >= 0 && ItemDefinition.TryGet(itemBtns[detailedItem].renderedItemId, out var item))
                {
                    var instance    = item.SpawnLocalNonPhysical();
                    itemDetailsItemSprite = new GameObject("item details holder");
                    instance.transform.parent = itemDetailsItemSprite.transform;
                    var info = item.Get<ItemDataUIRenderInfo>();
                    instance.transform.localPosition = info != null ? info.offset : Vector3.zero;
                    instance.transform.localEulerAngles = info != null ? info.localRot : Vector3.zero;
                    itemDetailsItemSprite.transform.parent = stageRoot;
                    Extensions.RecursivelySetLayer(itemDetailsItemSprite, 12, false);
                    itemDetailsItemSprite.transform.localScale = Vector3.one * 2;

                    itemDetailsName.text = item.displayName;
                    itemDetailsDesc.text = item.description;
                    // Items without ItemDataPrintCost show 0 for both costs.
                    itemDetailsCarbonCost.text = item.Get<ItemDataPrintCost>() is ItemDataPrintCost cost ? cost.carbon.ToString() : "0";
                    itemDetailsMetalCost.text = $"{(item.Get<ItemDataPrintCost>() is ItemDataPrintCost cost2 ? cost2.metal.ToString() : "0")} metal";
                }
            }

            //update detail sprite
            {
                // The carbon sprite is pinned every frame to its UI spot projected onto the stage
                // at camera distance.
                var ray         = StageCamera.instance.cam.ScreenPointToRay(carbonSpriteSpot.position);
                carbonSprite.transform.position = ray.origin + ray.direction * StageCamera.instance.distance;
            }

            //update item detail sprite
            if (itemDetailsItemSprite)
            {
                var ray         = StageCamera.instance.cam.ScreenPointToRay(itemDetailsItemSpot.position);
                itemDetailsItemSprite.transform.position = ray.origin + ray.direction * StageCamera.instance.distance;
                itemDetailsItemSprite.transform.localEulerAngles = new Vector3(0, Time.time * 30, 45);
            }
        }

        //check print button material requirements
        bool likelyHasRequirements = false;
        // Printing needs no lock, a selected item with a definition, ItemDataPrintCost present and
        // a metal cost of 0. Items lacking cost data never enable the button.
        if (postPrintBodyLockout == false && selectedItem >= 0 && ItemDefinition.TryGet(itemBtns[selectedItem].renderedItemId, out var itemInfo))
            if (itemInfo.Get<ItemDataPrintCost>() is ItemDataPrintCost itemCost)
            {
                //only checking metal
                if (itemCost.metal == 0)
                    likelyHasRequirements = true;
            }

        //update print button
        {
            var rc = printBg.rectTransform;
            var size = Vector2.Scale(rc.rect.size, rc.lossyScale);
            var bounds = new Rect(rc.position - size * rc.pivot, size);
            var hovered = pos.x >= bounds.xMin + 10 && pos.x <= bounds.xMax - 10 && pos.y >= bounds.yMin + 10 && pos.y <= bounds.yMax - 10;

            // The hover blend takes 0.04 s to go fully in or out, at 25 per second.
            printHoverT = Mathf.Clamp01(printHoverT + (hovered ? 1 : -1) * Time.deltaTime * 25);
            printBg.color = likelyHasRequirements ? Color.Lerp(colorPrintAvailable, colorPrintHovered, printHoverT) : colorPrintBlocked;

            printBtnText.enabled = likelyHasRequirements;
            // The error text shows for a lock even with nothing selected, but a plain
            // missing-materials case shows only once an item is selected.
            printBtnErrorText.enabled = !likelyHasRequirements && selectedItem >= 0 || postPrintBodyLockout;

            // A click goes to the sub tile in PrinterUIRoot.activeRST. Bodies call
            // SpawnPlayerAction.BodyPrintButtonClicked; anything else sends the selected item's id
            // through the ItemPrintBehavior server RPC.
            if (hovered && likelyHasRequirements &&  selectAction.WasPressedThisFrame())
                if (selectedCategory == 1) //body
                    PrinterUIRoot.activeRST
                                .GetComponentInChildren<SpawnPlayerAction>()
                                .BodyPrintButtonClicked();
                else //not body
                    PrinterUIRoot.activeRST
                                .GetComponentInChildren<ItemPrintBehavior>()
                                .TryPrintObject(itemBtns[selectedItem].renderedItemId);
        }
    }

    /// <summary>
    /// Sets the layer on g and then on every descendant, depth first; a null object is ignored.
    /// </summary>
    void SetLayerRecursive(GameObject g, int layer)
    {
        if (g == null) return;

        g.layer = layer;
        for (int i = 0; i < g.transform.childCount; i++)
            SetLayerRecursive(g.transform.GetChild(i).gameObject, layer);
    }

    float printHoverT;
    public Color colorPrintBlocked;
    public Color colorPrintAvailable;
    public Color colorPrintHovered;
    public UnityEngine.UI.Image printBg;
    public TMP_Text printBtnText;
    public TMP_Text printBtnErrorText;


    /// <summary>
    /// The same capped approach as the item slots: a target of 0.6 selected plus 0.3 hovered, at up
    /// to 10 per second. The sprite spot is inset from the parent's bottom edge by t times 75
    /// units, with a height of 1, and the colour blend follows selection over 0.1 s.
    /// </summary>
    void UpdateCategoryDisplay(Image btn, RectTransform spriteSpot, int i)
    {
        var diff = (selectedCategory == i ? 0.6f : 0) + (hoveredCategory == i ? 0.3f : 0) - catTs[i];
        catTs[i] = Mathf.Clamp01(catTs[i] + Mathf.Min(10 * Time.deltaTime, Mathf.Abs(diff)) * Mathf.Sign(diff));

        spriteSpot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, catTs[i] * 75, 1);
        
        catColorTs[i] = Mathf.Clamp01(catColorTs[i] + Time.deltaTime * 10 * (selectedCategory == i ? 1 : -1));
        btn.color = Color.Lerp(colorBG, colorBGSelected, catColorTs[i]);
    }
}
