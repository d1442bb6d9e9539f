using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static ContainerManager;
using static Scenes;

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
