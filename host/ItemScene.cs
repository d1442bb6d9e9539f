// The items area: item prefabs (named by the item data), the container and dropped-item prefabs, the HUD hotbar
// and the "Game" scene's containers, supply box, trash can, draggable and battery charger.
using System;
using System.Collections.Generic;
using FishNet.Object;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Item ids of the catalogue (src/Resources/ItemDefinitions).
    public const int Battery = 1, Flashlight = 2, OxygenTank = 3, DiveSuit = 4, Helmet = 5, Bag = 6, FoamSprayer = 7,
        TankGun = 8, Knife = 9, Scrap = 10, Blueprint = 32;

    /// <summary>
    /// Filled by ItemPrefabs and read by ItemScene, so the scene's container manager, supply and
    /// hotbar wiring depend on ItemPrefabs having run first.
    /// </summary>
    static GameObject containerPrefab, droppedObjectPrefab, invSlotPrefab;
    /// <summary>
    /// Cached by GameStuff so every area of the Game scene shares one Stuff object.
    /// </summary>
    static Stuff gameStuff;

    static partial void ItemPrefabs()
    {
        // Each plain item prefab gets a 0.2 m cube collider on its own root.
        foreach (var name in new[] { "Battery", "Flashlight", "OxygenTank", "DiveSuit", "Helmet", "Bag", "FoamSprayer", "TankGun", "Knife", "Scrap" })
            Prefab("Item_" + name, typeof(RenderedItem)).AddComponent<BoxCollider>().size = Vector3.one * 0.2f;

        // The blueprint's sprite and name are separate children under the item.
        var blueprint = Prefab("Item_Blueprint", typeof(RenderedItem), typeof(BlueprintBehavior)).GetComponent<BlueprintBehavior>();
        blueprint.itemSprite = Obj("sprite", blueprint.transform, typeof(Image)).GetComponent<Image>();
        blueprint.itemName = Obj("name", blueprint.transform, typeof(TextMeshPro)).GetComponent<TMP_Text>();

        // Worn flashlight: the light hangs under the model, and the click sound sits on the root.
        var light = Prefab("Worn_Flashlight", typeof(RenderedItem), typeof(WornFlashlightBehavior)).GetComponent<WornFlashlightBehavior>();
        light.flashlightModel = Obj("model", light.transform);
        light.flashlightLight = Obj("light", light.flashlightModel.transform, typeof(Light)).GetComponent<Light>();
        light.clickSource = light.gameObject.AddComponent<AudioSource>();
        light.flashlightRenderer = light.flashlightModel.AddComponent<MeshRenderer>();
        light.litMaterial = new Material { name = "FlashlightLit" };
        light.unlitMaterial = new Material { name = "FlashlightUnlit" };
        // Slot 0 is the body and slot 1 starts with the unlit material; the lit and unlit
        // materials are kept separately so that second slot can be swapped.
        light.flashlightRenderer.sharedMaterials = new[] { new Material { name = "FlashlightBody" }, light.unlitMaterial };
        Prefab("Worn_DiveSuit", typeof(RenderedItem), typeof(RenderedDiveSuit));

        // Both prefabs carry a NetworkObject, so they can be spawned over the network.
        containerPrefab = Prefab("ItemContainer", typeof(NetworkObject), typeof(ItemContainer));
        droppedObjectPrefab = Prefab("DroppedObject", typeof(NetworkObject), typeof(DroppedItemBehavior));
        // The grab trigger is centred 0.5 m up with a 0.25 m radius, covering 0.25 to 0.75 m above
        // the dropped object's origin.
        var grab = droppedObjectPrefab.AddComponent<SphereCollider>();
        grab.isTrigger = true;
        grab.center = Vector3.up * 0.5f;
        grab.radius = 0.25f;

        var slot = Prefab("InvSlot", typeof(RectTransform), typeof(InvSlotUI)).GetComponent<InvSlotUI>();
        // at is half of size, the centre of a 64 × 64 cell. The other layers of the slot use the
        // same centre and size, so they stack exactly.
        var at = new Vector2(32, 32);
        var size = new Vector2(64, 64);
        slot.GetComponent<RectTransform>().sizeDelta = size;
        slot.content = Rect("content", slot.transform, at, size);
        slot.bg = Rect("bg", slot.content, at, size, typeof(Image)).GetComponent<Image>();
        slot.outlines = new List<Image> { Rect("outline", slot.content, at, size, typeof(Image)).GetComponent<Image>() };
        // The outline is white at 30 % opacity, so it shows only faintly over the background.
        slot.outlines[0].color = new Color(1, 1, 1, 0.3f);
        slot.itemSprite = Rect("item", slot.content, at, size, typeof(Image)).GetComponent<Image>();
        slot.restrictionSprite = Rect("restriction", slot.content, at, size, typeof(Image)).GetComponent<Image>();
        // The restriction icon starts hidden.
        slot.restrictionSprite.enabled = false;
        slot.handOverlay = Rect("hand", slot.content, at, size, typeof(Image)).GetComponent<Image>();
        // The durability bar and its background are 48 × 4 strips centred 6 px from the cell's
        // bottom edge.
        slot.durabilityBG = Rect("durabilityBG", slot.content, new Vector2(32, 6), new Vector2(48, 4), typeof(RawImage)).GetComponent<RawImage>();
        slot.durability = Rect("durability", slot.content, new Vector2(32, 6), new Vector2(48, 4), typeof(RawImage)).GetComponent<RawImage>();
        // The hotkey label sits near the top-left corner and the count near the bottom-right.
        slot.hotkeyTxt = Text("hotkey", slot.content, new Vector2(8, 56));
        slot.countText = Text("count", slot.content, new Vector2(56, 8));
        invSlotPrefab = slot.gameObject;

        // The body starts with a suit, a helmet and a tank in its hotbar (two cells free) and a flashlight worn; its
        // equipment gets a slot for the oxygen tank beside the suit, helmet and light.
        var inv = playerPrefab != null ? playerPrefab.GetComponent<P_PlayerInvController>() : null;
        // Without a player prefab, which is built by PlayerPrefabs, no starting items or tank slot
        // are added.
        if (inv == null) return;
        // The oxygen tank starts at durability 1.
        inv.hotbar.initialItems.AddRange(new[] { new Item { id = DiveSuit, count = 1 }, new Item { id = Helmet, count = 1 },
            new Item { id = OxygenTank, count = 1, durability = 1 } });
        // The two nulls keep the flashlight at index 2, which is the index of the equipment slot
        // restricted to "equip-light".
        inv.equipment.initialItems.AddRange(new[] { null, null, new Item { id = Flashlight, count = 1 } });
        var equipment = inv.equipment.data;
        // The tank slot is added only while the equipment still has 3 slots. After the first run
        // slotCount is 4, so running this again does not add a second slot at index 3.
        if (equipment.slotCount == 3)
        {
            equipment.slotCount = 4;
            equipment.slotRestrictions = new List<ItemSlotRestriction>(equipment.slotRestrictions)
                { new ItemSlotRestriction { index = 3, spriteName = "tank", allowedTags = new[] { "equip-tank" } } }.ToArray();
        }
    }

    // Stuff lives in the MainMenu scene; the Game scene gets its own for its prefabs (one, whichever area asks first).
    public static Stuff GameStuff()
    {
        // Created on the first call; later calls return the same object.
        if (gameStuff != null) return gameStuff;
        gameStuff = Obj("Stuff", null, typeof(Stuff)).GetComponent<Stuff>();
        gameStuff.litTMProFont = new TMP_FontAsset { name = "LitFont" };
        return gameStuff;
    }

    static partial void ItemScene()
    {
        Obj("ItemDefinitionLoader", null, typeof(ItemDefinitionLoader));
        // The scene's ContainerManager spawns containers from the prefab made in ItemPrefabs.
        Obj("ContainerManager", null, typeof(NetworkObject), typeof(ContainerManager)).GetComponent<ContainerManager>().containerPrefab = containerPrefab;
        var stuff = GameStuff();
        stuff.droppedObjectPrefab = droppedObjectPrefab;
        // Each of the four sprite names used by the equipment slot restrictions is added only if
        // missing, so repeated setup does not add duplicates.
        foreach (var n in new[] { "suit", "head", "tank", "light" })
            if (!stuff.namedSprites.Exists(s => s.name == n)) stuff.namedSprites.Add(new Stuff.NamedSprite { name = n, sprite = new Sprite { name = n } });

        // HUD: hotbar (its cells are made by HotbarUI once the body's containers exist), drop zone, dragged item, light.
        var hud = ScreenCanvas("HUDCanvas", 5);
        var hotbar = hud.gameObject.AddComponent<HotbarUI>();
        // The hotbar content fills the whole screen, centred at half the screen size.
        hotbar.content = Rect("HotbarContent", hud, ScreenSize / 2, ScreenSize);
        hotbar.slotPrefab = invSlotPrefab;
        hotbar.defaultItemSprite = new Sprite { name = "DefaultItem" };
        // The drop zone is a 200 × 120 area, drawn at 20 % white.
        hotbar.dropZone = Rect("DropZone", hud, new Vector2(160, 90), new Vector2(200, 120), typeof(Image)).GetComponent<Image>();
        hotbar.dropZone.color = new Color(1, 1, 1, 0.2f);
        hotbar.dropZoneBorder = Rect("DropZoneBorder", hotbar.dropZone.transform, new Vector2(160, 90), new Vector2(200, 120), typeof(Image)).GetComponent<Image>();
        // The dragged-item image starts off-screen at (-100, -100) and disabled until something is
        // dragged.
        var dragged = Rect("MouseDraggedItem", hud, new Vector2(-100, -100), new Vector2(64, 64), typeof(MouseDraggedItem)).GetComponent<MouseDraggedItem>();
        dragged.img = dragged.gameObject.AddComponent<Image>();
        dragged.img.enabled = false;
        // The count text's position is far off-screen; the MouseDraggedItem component is given it
        // as its count display.
        dragged.countText = Text("count", dragged.transform, new Vector2(-80, -120));
        var heldLight = Rect("HeldLightUI", hud, new Vector2(1800, 80), new Vector2(64, 64), typeof(HeldLightUI)).GetComponent<HeldLightUI>();
        heldLight.lightImg = heldLight.gameObject.AddComponent<RawImage>();
        heldLight.txt = Text("label", heldLight.transform, new Vector2(1800, 30), "[F] Light");
        heldLight.texLit = new Texture2D(1, 1) { name = "LightLit" };
        heldLight.texUnlit = new Texture2D(1, 1) { name = "LightUnlit" };

        // On the deck, in a row at arm's length ahead of the print spot, below the teleporter: charger, locker, trash, supply box, crate.
        // A locker with a bag (its nested container is made with it), scrap and a battery.
        WorldContainer("Locker", new Vector3(-0.75f, Deck + 1, 1), 4, null,
            new Item { id = Bag, count = 1 }, new Item { id = Scrap, count = 5, durability = 1 }, new Item { id = Battery, count = 1, durability = 1 });

        var box = Obj("SupplyBox", null, typeof(BoxCollider), typeof(Interactable_InfiniteItemBox));
        // The supply box sits at (0.8, Deck + 1, 1) in the row.
        box.transform.position = new Vector3(0.8f, Deck + 1, 1);
        box.GetComponent<BoxCollider>().size = Vector3.one * 0.4f;
        var supply = box.GetComponent<Interactable_InfiniteItemBox>();
        // The box hands out scrap (id 10) from a single spot transform at its own position.
        supply.itemId = Scrap;
        supply.spots.Add(Obj("spot", box.transform).transform);

        // The trash can sits between the locker and the supply box.
        var trash = Obj("TrashCan", null, typeof(BoxCollider), typeof(Interactable_Trashcan));
        trash.transform.position = new Vector3(0.2f, Deck + 1, 1);
        trash.GetComponent<BoxCollider>().size = Vector3.one * 0.3f;

        // The crate needs a NetworkObject of its own for its DragInteractable.
        var crate = Obj("Crate", null, typeof(NetworkObject), typeof(BoxCollider), typeof(DragInteractable));
        crate.transform.position = new Vector3(1.5f, Deck + 1, 1);
        crate.GetComponent<BoxCollider>().size = Vector3.one * 0.3f;

        // The charger has two slots limited to the battery type id, and starts with one battery at
        // a quarter charge (durability 0.25).
        var charger = WorldContainer("BatteryCharger", new Vector3(-1.8f, Deck + 1, 1), 2,
            new ItemSlotRestriction { spriteName = "", allowedTypeIds = new[] { Battery } },
            new Item { id = Battery, count = 1, durability = 0.25f });
        charger.AddComponent<BatteryChargerBehavior>();
    }

    // A world container: ContainerSpawner + DiegeticContainer, one clickable slot with an item renderer per cell.
    static GameObject WorldContainer(string name, Vector3 position, int slots, ItemSlotRestriction restriction, params Item[] items)
    {
        // Each world container is networked and carries both the spawner that defines its contents
        // and the component that displays them.
        var go = Obj(name, null, typeof(NetworkObject), typeof(ContainerSpawner), typeof(DiegeticContainer));
        go.transform.position = position;
        var spawner = go.GetComponent<ContainerSpawner>();
        // A null restriction becomes an empty array, not a one-element array holding null.
        spawner.data = new ContainerData { slotCount = slots, slotRestrictions = restriction == null ? new ItemSlotRestriction[0] : new[] { restriction } };
        spawner.initialItems.AddRange(items);
        spawner.debugName = name;
        for (int i = 0; i < slots; i++)
        {
            var cell = Obj(name + "Slot" + i, go.transform, typeof(BoxCollider), typeof(Diegetic_InteractableSlot), typeof(Diegetic_ItemRenderer));
            // Cells are 0.3 m apart and centred on the container. With 4 slots the offsets are
            // -0.45, -0.15, 0.15 and 0.45; with 2 slots they are -0.15 and 0.15.
            cell.transform.localPosition = new Vector3((i - (slots - 1) / 2f) * 0.3f, 0, 0);
            cell.GetComponent<BoxCollider>().size = Vector3.one * 0.25f;
            // Cells are triggers, so they can be clicked without blocking movement.
            cell.GetComponent<BoxCollider>().isTrigger = true;
            // The clickable slot and the renderer on the same cell share index i, so clicking a
            // cell acts on the item that cell shows.
            cell.GetComponent<Diegetic_InteractableSlot>().index = i;
            cell.GetComponent<Diegetic_ItemRenderer>().index = i;
        }
        return go;
    }
}
