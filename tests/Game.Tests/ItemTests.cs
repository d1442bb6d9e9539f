using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;
using static ContainerManager;
using static Scenes;
using static GameRun;

// J19-J30: the item catalogue, containers and the rules they keep, and what the player does with items.
public class ItemTests
{
    static ItemContainer Container(string spawner) => Object.FindObjectsByType<ContainerSpawner>(FindObjectsSortMode.None).First(s => s.name == spawner).container;

    // Performs an inventory action as the game does (client prediction, server RPC, reply) and returns its reply.
    static bool Perform(InvAction action)
    {
        var result = instance.TryPerformAction(action);
        Engine.RunFrame();
        Assert.True(result.IsCompleted);
        return result.GetResult();
    }

    static InvAction Move(ItemContainer from, int fromIx, ItemContainer to, int toIx, int amount = 0) => new InvAction
    {
        sourceContainerId = from.id.Value, sourceIndex = fromIx, sourceItem = from[fromIx], sourceAmt = amount,
        destContainerId = to.id.Value, destIndex = toIx, destExpectedItem = to[toIx],
    };

    // The host's body, printed and handed over (as PlayerTests waits for it).
    static P_PlayerInvController Body()
    {
        GameRun.Host();
        Engine.RunFrames(680);
        return P_PlayerInvController.me;
    }

    static Vector2 OnScreen(string name) => GameRun.OnScreen(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).First(t => t.name == name).position);

    // The HUD cell of a combined slot index (0 hands, 1.. hotbar, then equipment, 1000+ bag slots).
    static Vector2 Cell(int ix) => Object.FindObjectsByType<InvSlotUI>(FindObjectsSortMode.None).First(c => c.hotbarIx == ix).transform.position;

    // Clicks a thing in the world with the free cursor (Alt held), with modifier keys held (SelectShift, SelectCtl).
    static void AltClick(Vector2 at, params string[] mods)
    {
        Key("AltCursor").Press();
        Point(at);
        foreach (var m in mods) Key(m).Press();
        Tap("Select");
        foreach (var m in mods) Key(m).Release();
        Key("AltCursor").Release();
        Engine.RunFrames(2);
    }

    // Drags a HUD cell onto another point with the free cursor; `ones` presses of Ctrl there peel one off each; released
    // there, or back on its own cell.
    static void Drag(int fromIx, Vector2 to, int ones = 0, bool back = false)
    {
        Key("AltCursor").Press();
        Point(Cell(fromIx));
        Key("Select").Press();
        Engine.RunFrame();
        Point(to, 3);
        for (int i = 0; i < ones; i++) Tap("SelectCtl", 1);
        if (back) Point(Cell(fromIx));
        Key("Select").Release();
        Engine.RunFrames(3);
        Key("AltCursor").Release();
        Engine.RunFrames(2);
    }

    static string Slots(P_PlayerInvController inv, params int[] ixs) => string.Join(",", ixs.Select(i =>
    {
        var (_, ix, c) = inv.CombinedIxToContainerIdAndIndex(i);
        return c?[ix] == null ? "-" : $"{c[ix].id}x{c[ix].count}";
    }));

    static string Ids(ItemContainer c) => string.Join(",", Enumerable.Range(0, c.Count).Select(i => c[i] == null ? "-" : $"{c[i].id}x{c[i].count}"));

    [Fact]
    public void J19_TheCatalogueLoadsWithItsItemData()
    {
        GameRun.Host();
        Assert.Equal(11, ItemDefinition.definitions.Count);
        var suit = ItemDefinition.definitions[DiveSuit];
        Assert.Contains(ItemDefinition.TAG_EQUIP_SUIT, suit.tags);
        Assert.Equal("DiveSuit", suit.Get<EquipData>().characterClothingObjectName);
        Assert.Equal("Worn_DiveSuit", suit.Get<EquipData>().equippedPrefab.name);
        Assert.Equal(new[] { OxygenTank }, suit.Get<ContainerData>().slotRestrictions[0].allowedTypeIds);
        Assert.Equal("sprayer_gun", ItemDefinition.definitions[FoamSprayer].Get<UseData>().useType);
        Assert.Equal(2, ItemDefinition.definitions[FoamSprayer].Get<ItemDataPrintCost>().carbon);
        Assert.Equal(90, ItemDefinition.definitions[FoamSprayer].Get<ItemDataUIRenderInfo>().localRot.y);
        Assert.Equal(SwingEasing.EaseInOut, ItemDefinition.definitions[Knife].Get<MeleeData>().swingEasing);
        Assert.NotNull(ItemDefinition.definitions[Flashlight].Get<ItemLightData>());
        Assert.Equal("Blueprint", ItemDefinition.definitions[32].displayName);
        Assert.Equal(8, ItemDefinition.definitions[Scrap].maxStackSize);
    }

    [Fact]
    public void J20_WorldContainersAppearWithTheirItemsAndNestedBags()
    {
        GameRun.Host();
        var locker = Container("Locker");
        Assert.Equal("6x1,10x5,1x1,-", Ids(locker));
        var bag = locker[0].container;
        Assert.Equal(Bag, bag.sourceItemId.Value);
        Assert.Equal(3, bag.Count);
        Assert.Equal("1x1,-", Ids(Container("BatteryCharger")));
    }

    [Fact]
    public void J21_NumberKeysAndTheWheelSelectHotbarSlotsAndTheHudShowsThem()
    {
        var inv = Body();
        var cells = Object.FindObjectsByType<InvSlotUI>(FindObjectsSortMode.None).ToDictionary(c => c.hotbarIx);
        Tap("Hotbar3");
        Assert.Equal(2, inv.SelectedHotbarSlot);
        Assert.Equal(Helmet, inv.SelectedItem.id);
        Assert.True(cells[2].selected);
        Assert.Equal("Helmet", cells[2].itemSprite.sprite.name);
        Assert.True(cells[3].durability.enabled);              // the tank's air
        Assert.True(cells[1800].gameObject.activeSelf);         // the worn flashlight's battery slot
        Tap("Hotbar1");
        Key("Zoom").SetValue(new Vector2(0, -1));               // wheel back from the hands: the last hotbar slot
        Engine.RunFrame();
        Key("Zoom").SetValue(Vector2.zero);
        Engine.RunFrames(2);
        Assert.Equal(5, inv.SelectedHotbarSlot);
    }

    [Fact]
    public void J22_DraggingMovesStacksDropsOneAndDropsToTheWorld()
    {
        var inv = Body();
        Tap("Hotbar5");
        AltClick(OnScreen("SupplyBox"));                        // 8 scrap
        Drag(1, Cell(6));                                       // the suit into its equipment slot
        Drag(3, Cell(1600));                                    // the tank into the worn suit
        Assert.Equal("-,-,5x1,-,10x8,-,4x1,3x1", Slots(inv, 0, 1, 2, 3, 4, 5, 6, 1600));
        Drag(4, Cell(5), ones: 3, back: true);                  // three peeled off one by one
        Assert.Equal("10x5,10x3", Slots(inv, 4, 5));
        Drag(5, Cell(4));                                       // 3 + 5 stack up to 8
        Assert.Equal("10x8,-", Slots(inv, 4, 5));
        Drag(4, HotbarUI.instance.dropZone.transform.position);
        Assert.Equal("-", Slots(inv, 4));
        var dropped = Find<DroppedItemBehavior>();
        Assert.Equal("Item{id=10, count=8, durability=1, containerId=0}", dropped.item.Value.ToString());
        Assert.Equal(inv.transform.position, dropped.pos.Value);
    }

    [Fact]
    public void J23_WorldContainerSlotsTakePutSwapAndStack()
    {
        var inv = Body();
        var locker = Container("Locker");
        AltClick(OnScreen("LockerSlot1"), "SelectShift");       // take one
        Assert.Equal("10x1", Slots(inv, 0));
        AltClick(OnScreen("LockerSlot1"), "SelectShift");       // and one more onto the held stack
        Assert.Equal("10x2", Slots(inv, 0));
        Assert.Equal("6x1,10x3,1x1,-", Ids(locker));
        AltClick(OnScreen("LockerSlot1"), "SelectCtl");         // put all onto the stack
        Assert.Equal("-", Slots(inv, 0));
        AltClick(OnScreen("LockerSlot1"));                      // take the stack
        AltClick(OnScreen("LockerSlot3"), "SelectShift", "SelectCtl");   // put one into the empty slot
        Assert.Equal("6x1,-,1x1,10x1", Ids(locker));
        Assert.Equal("10x4", Slots(inv, 0));
        Drag(1, OnScreen("LockerSlot0"));                       // the suit dragged onto the bag: they swap
        Assert.Equal("4x1,-,1x1,10x1", Ids(locker));
        Assert.Equal("6x1", Slots(inv, 1));
        Key("AltCursor").Press();
        Point(OnScreen("LockerSlot1"));                         // looking at the locker,
        Point(Cell(2));
        Key("SelectShift").Press();                             // shift-click the helmet into it
        Tap("Select");
        Key("SelectShift").Release();
        Key("AltCursor").Release();
        Engine.RunFrames(2);
        Assert.Equal("4x1,5x1,1x1,10x1", Ids(locker));
    }

    [Fact]
    public void J24_ADroppedItemIsPickedUp()
    {
        var inv = Body();
        Drag(2, HotbarUI.instance.dropZone.transform.position);   // drop the helmet at the feet
        Assert.Equal("-", Slots(inv, 2));
        Key("Look").SetValue(new Vector2(0, -89 / EscapeMenuMouseSense.Sense));   // look down at it
        Engine.RunFrame();
        Key("Look").SetValue(Vector2.zero);
        Engine.RunFrames(3);
        Tap("Select");
        Assert.Equal("5x1", Slots(inv, 0));
        Assert.Empty(Object.FindObjectsByType<DroppedItemBehavior>(FindObjectsSortMode.None));

        Hold("Look", 0, 89 / EscapeMenuMouseSense.Sense);
        Tap("Hotbar5");
        AltClick(OnScreen("SupplyBox"));                        // a stack of 8 scrap,
        Drag(4, HotbarUI.instance.dropZone.transform.position);   // dropped
        AltClick(OnScreen("LockerSlot1"));                      // and the locker's 5 in the selected cell
        Hold("Look", 0, -89 / EscapeMenuMouseSense.Sense);
        Tap("Select");
        Assert.Equal("10x5,10x8", Slots(inv, 4, 5));             // the 8 don't fit onto the 5: an open cell
    }

    [Fact]
    public void J25_TheSupplyBoxGivesAStackOrOneWithCtrl()
    {
        var inv = Body();
        Tap("Hotbar5");
        AltClick(OnScreen("SupplyBox"), "SelectCtl");
        Tap("Hotbar6");
        AltClick(OnScreen("SupplyBox"));
        Assert.Equal("10x1,10x8", Slots(inv, 4, 5));            // each into the selected cell
        Assert.Equal("8", Object.FindObjectsByType<InvSlotUI>(FindObjectsSortMode.None).First(c => c.hotbarIx == 5).countText.text);
    }

    [Fact]
    public void J26_TheTrashDestroysTheSelectedItemOrOneOfIt()
    {
        var inv = Body();
        Tap("Hotbar5");
        AltClick(OnScreen("SupplyBox"));
        AltClick(OnScreen("TrashCan"), "SelectCtl");
        Assert.Equal("10x7", Slots(inv, 4));
        AltClick(OnScreen("TrashCan"));
        Assert.Equal("-", Slots(inv, 4));
    }

    [Fact]
    public void J27_ADraggableIsCarriedInTheRightHand()
    {
        var inv = Body();
        var crate = Find<DragInteractable>();
        AltClick(OnScreen("Crate"));
        Assert.Same(crate, inv.HeldDraggable);
        Engine.RunFrames(2);
        Assert.Equal(inv.mgr.handSync.rightArmTransforms[2].position, crate.transform.position);
        Tap("Hotbar2");                                         // a hotbar item lets go of it
        Assert.Null(inv.HeldDraggable);
    }

    [Fact]
    public void J28_AdsPutsOnTheSuitHelmetAndTankAndTheBodyShowsThem()
    {
        var inv = Body();
        foreach (var key in new[] { "Hotbar2", "Hotbar3", "Hotbar4" })
        {
            Tap(key);
            Tap("ADS");
        }
        Assert.Equal("4x1,5x1,2x1,3x1", Slots(inv, 6, 7, 8, 9));
        var character = inv.transform.Find("character");
        Assert.True(character.Find("DiveSuit").gameObject.activeSelf);
        Assert.True(character.Find("Helmet").gameObject.activeSelf);
        Assert.True(character.Find("dive_suit").gameObject.activeSelf);
        Assert.NotNull(inv.GetComponentInChildren<RenderedDiveSuit>());
        var worn = inv.GetComponent<PController_EquipmentRenderer>();
        worn.enabled = false;
        Engine.RunFrame();
        worn.enabled = true;
        Engine.RunFrame();
        Assert.NotNull(inv.GetComponentInChildren<RenderedDiveSuit>());     // worn again after a disable and enable
        var mgr = inv.GetComponent<PControllerManager>();
        var looks = mgr.playerCustomization.Value.Copy();
        looks.beardType = 2;
        mgr.playerCustomization.Value = looks;                              // a new look, the suit still on
        Engine.RunFrame();
        Assert.True(character.Find("beard_02").gameObject.activeSelf);
        Assert.True(Perform(Move(inv.equipment.container, 0, inv.hotbar.container, 1)));
        Engine.RunFrame();
        Assert.False(character.Find("DiveSuit").gameObject.activeSelf);     // and taken off again
    }

    [Fact]
    public void J29_TheWornFlashlightLightsDrainsItsBatteryAndTheHudShowsIt()
    {
        var inv = Body();
        AltClick(OnScreen("LockerSlot2"));                      // take the battery
        Drag(0, Cell(1800));                                    // into the worn flashlight
        var battery = inv.equipment[2].container[0];
        Assert.Equal(Battery, battery.id);
        var hud = Find<HeldLightUI>();
        Assert.True(hud.lightImg.enabled);
        Assert.Equal("LightUnlit", hud.lightImg.texture.name);
        Tap("ToggleLight", 60);
        Assert.Equal("LightLit", hud.lightImg.texture.name);
        Assert.True(inv.GetComponentInChildren<WornFlashlightBehavior>().flashlightLight.enabled);
        Assert.InRange(battery.durability, 0.97f, 0.99f);       // a minute of light a charge
        var worn = inv.GetComponentInChildren<WornFlashlightBehavior>();
        worn.enabled = false;
        worn.enabled = true;
        var left = battery.durability;
        Engine.RunFrames(60);
        Assert.InRange(left - battery.durability, 0.015f, 0.025f);   // re-enabled, it still drains at that rate
    }

    [Fact]
    public void Rules_SlotRestrictionsRefuseItems()
    {
        GameRun.Host();
        var locker = Container("Locker");
        var charger = Container("BatteryCharger");
        var bag = locker[0].container;
        Assert.False(Perform(Move(locker, 1, charger, 1)));   // scrap is not a battery
        Assert.False(Perform(Move(locker, 0, bag, 0)));       // a bag never goes into a bag
        Assert.True(Perform(Move(locker, 2, charger, 1)));    // a battery does go into the charger
        Assert.Equal("6x1,10x5,-,-", Ids(locker));
        Assert.Equal("1x1,1x1", Ids(charger));
        Assert.True(Perform(Move(locker, 1, bag, 2)));
        Assert.Equal("-,-,10x5", Ids(bag));
    }

    [Fact]
    public void Rules_StacksMergeUpToTheirLimitAndSplit()
    {
        GameRun.Host();
        var locker = Container("Locker");
        Assert.True(Perform(Move(locker, 1, locker, 3, 2)));   // split two off
        Assert.Equal("6x1,10x3,1x1,10x2", Ids(locker));
        Assert.True(Perform(new InvAction { sourceContainerId = SPECIALSOURCEID_SPAWN, sourceItem = new Item { id = Scrap, count = 4 },
            destContainerId = locker.id.Value, destIndex = 0, destExpectedItem = new Item { id = SPECIALDESTID_ANYOPEN } }));
        Assert.Equal("6x1,10x7,1x1,10x2", Ids(locker));     // spawned into the partial stack, added to it
        Assert.True(Perform(Move(locker, 3, locker, 1)));   // merge: 7 + 2 caps at 8, one stays
        Assert.Equal("6x1,10x8,1x1,10x1", Ids(locker));
        Assert.True(Perform(Move(locker, 3, locker, 2)));   // different items swap
        Assert.Equal("6x1,10x8,10x1,1x1", Ids(locker));
    }

    [Fact]
    public void Rules_AnyOpenSearchFallsBackToBackupsAndStaleActionsAreRefused()
    {
        GameRun.Host();
        var locker = Container("Locker");
        var charger = Container("BatteryCharger");
        var bag = locker[0].container;
        var action = Move(charger, 0, charger, 1);
        action.destExpectedItem = SPECIALITEM_ANYOPEN;
        action.destIndex = 5;                               // no such slot: the backups are searched in order
        action.backDestContainerA = bag.id.Value;
        action.backDestContainerB = locker.id.Value;
        Assert.True(Perform(action));
        Assert.Equal("1x1,-,-", Ids(bag));

        var stale = Move(locker, 1, locker, 3);
        stale.destExpectedItem = new Item { id = Battery, count = 1 };   // the player saw a battery there
        Assert.False(Perform(stale));
        var full = Move(bag, 0, charger, 0);
        full.destExpectedItem = SPECIALITEM_ANYOPEN;
        Assert.True(Perform(full));                         // back into the charger's first open slot
        Assert.Equal("1x1,-", Ids(charger));
        full = Move(locker, 2, charger, 0);
        full.destExpectedItem = SPECIALITEM_ANYOPEN;
        Assert.True(Perform(full));
        Assert.Equal("1x1,1x1", Ids(charger));
        Assert.False(Perform(new InvAction { sourceContainerId = SPECIALSOURCEID_SPAWN, sourceItem = new Item { id = Battery, count = 1 },
            destContainerId = charger.id.Value, destExpectedItem = SPECIALITEM_ANYOPEN }));   // full, and no backup
    }

    [Fact]
    public void J30_TheChargerRefillsItsBatteries()
    {
        GameRun.Host();
        var charger = Container("BatteryCharger");
        var before = charger[0].durability;
        Engine.RunFrames(60);                               // 0.1 a second
        Assert.InRange(charger[0].durability - before, 0.09f, 0.11f);
        Engine.RunFrames(600);
        Assert.Equal(1f, charger[0].durability);
    }
}
