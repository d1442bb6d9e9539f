/*
 * Checks that the network serializers write and read each covered type symmetrically. The single
 * test sets up a NetworkManager with a started server and client, plus one object carrying
 * networked components, then pushes a sample of each type through RoundTrip. RoundTrip needs the
 * static manager set first, because every Reader is built with it. The samples cover the game's
 * data types, plus nulls inside arrays and lists, nullable ints, an enum, a set and dictionaries.
 */
using System.Collections.Generic;
using FishNet.Component.Transforming;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Serializing;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// J38: the generated network serializers (src/FishNet/Serializing/Generated) round-trip every type they cover.
public class SerializerTests
{
    /// <summary>
    /// Must be set before any RoundTrip, since each Reader is created with it.
    /// </summary>
    static NetworkManager manager;

    // Writes, reads back, and writes the copy again: the bytes must match and all be read.
    static T RoundTrip<T>(T value)
    {
        var w = new Writer();
        w.Write(value);
        var bytes = w.GetArraySegment().ToArray();
        var r = new Reader(bytes, manager);
        var copy = r.Read<T>();
        // Remaining must be 0, so the read consumed exactly the bytes that were written, no fewer.
        Assert.Equal(0, r.Remaining);
        var again = new Writer();
        again.Write(copy);
        // Writing the copy must give identical bytes, so every field that was written was also
        // restored by the read.
        Assert.Equal(bytes, again.GetArraySegment().ToArray());
        return copy;
    }

    [Fact]
    public void EveryGeneratedTypeRoundTrips()
    {
        Engine.Reset();
        GameObject proxy = null;
        Engine.Build(() =>
        {
            manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            // One GameObject carries the three components whose references are round-tripped at
            // the end.
            proxy = new GameObject("proxy", typeof(NetworkObject), typeof(NetworkTransform), typeof(NetTransformProxy), typeof(DragInteractable));
        });
        // Server first, then client. Three frames let the client connect, so
        // ClientManager.Connection is in place when PlayerInfo is written.
        manager.ServerManager.StartConnection();
        manager.ClientManager.StartConnection();
        Engine.RunFrames(3);

        var custom = RoundTrip(new PlayerCustomizationInfo { hairType = 3, shirtColor = Color.red, skinColor = Color.blue });
        Assert.Equal((3, Color.red, Color.blue), (custom.hairType, custom.shirtColor, custom.skinColor));
        var info = RoundTrip(new SessionInfo.PlayerInfo { displayName = "Diver", conn = manager.ClientManager.Connection, customizationInfo = custom, steamId = 76561198000000001, clientId = 4, isHost = true });
        Assert.Equal(("Diver", 76561198000000001ul, 4, true, 3), (info.displayName, info.steamId, info.clientId, info.isHost, info.customizationInfo.hairType));
        // The connection comes back as the same object, not a copy.
        Assert.Same(manager.ClientManager.Connection, info.conn);

        var restriction = new ItemSlotRestriction { spriteName = "tank", index = 2, allowedTypeIds = new[] { 5, 6 }, allowedTags = new[] { "equip-head" }, disallowedTags = new string[0] };
        var container = RoundTrip(new ContainerData { slotCount = 4, slotRestrictions = new[] { restriction } });
        Assert.Equal(("tank", 6, "equip-head"), (container.slotRestrictions[0].spriteName, container.slotRestrictions[0].allowedTypeIds[1], container.slotRestrictions[0].allowedTags[0]));
        // An array with a null element, and below a list with one, must write and read back byte
        // for byte.
        RoundTrip(new[] { restriction, null });
        var item = new Item { id = 7, count = 3, durability = 0.5f, containerId = 12 };
        Assert.Equal(3, RoundTrip(new List<Item> { item, null })[0].count);
        var action = RoundTrip(new ContainerManager.InvAction { timePerformed = 1.5f, clientActionId = 9, sourceContainerId = 2, sourceIndex = 1, sourceItem = item, sourceAmt = 2, destContainerId = 3, destIndex = 4, dropWp = new Vector3(1, 2, 3), dropIfNoValidDest = true });
        Assert.Equal((9, 7, new Vector3(1, 2, 3), true), (action.clientActionId, action.sourceItem.id, action.dropWp, action.dropIfNoValidDest));
        // A nullable int is checked with a value and with null.
        Assert.Equal(5, RoundTrip<int?>(5));
        Assert.Null(RoundTrip<int?>(null));
        Assert.Equal(2, RoundTrip(new RenderedSubTile.SubIndex { i = 1, j = 2, k = -1 }).j);

        var cells = RoundTrip(new HashSet<Vector3Int> { new Vector3Int(1, 0, 2), new Vector3Int(0, 1, 0) });
        Assert.Contains(new Vector3Int(1, 0, 2), cells);
        Assert.Equal(4, RoundTrip(new Dictionary<Vector3Int, int> { [new Vector3Int(1, 1, 1)] = 4 })[new Vector3Int(1, 1, 1)]);
        Assert.Equal(3, RoundTrip(new Dictionary<Vector3Int, byte> { [new Vector3Int(1, 1, 1)] = 3 })[new Vector3Int(1, 1, 1)]);
        var segments = RoundTrip(new List<WaterGrid.SegmentData> { new WaterGrid.SegmentData { id = 1, y = 2, volume = 30, water = 12, waterDirty = true } });
        Assert.Equal((30, 12, true), (segments[0].volume, segments[0].water, segments[0].waterDirty));

        var piece = RoundTrip(new SubTiler.TilerPiece { id = 35, pos = new Vector3Int(1, 2, 3), rot = SubTiler.TilerPiece.TilePieceRotation.ZMinus, editorGroups = new List<string> { "hull" }, overrideData = new List<SubTileData> { new SubTileData() }, gridSize = new Vector3Int(2, 1, 2), gridId = 4 });
        Assert.Equal((35, new Vector3Int(1, 2, 3), SubTiler.TilerPiece.TilePieceRotation.ZMinus, "hull", 1, 4), (piece.id, piece.pos, piece.rot, piece.editorGroups[0], piece.overrideData.Count, piece.gridId));
        // The enum is also checked on its own, outside the piece.
        Assert.Equal(SubTiler.TilerPiece.TilePieceRotation.XMinus, RoundTrip(SubTiler.TilerPiece.TilePieceRotation.XMinus));

        // Each component comes back as the very same instance, so it travels as a reference.
        Assert.Same(proxy.GetComponent<NetworkTransform>(), RoundTrip(proxy.GetComponent<NetworkTransform>()));
        Assert.Same(proxy.GetComponent<NetTransformProxy>(), RoundTrip(proxy.GetComponent<NetTransformProxy>()));
        Assert.Same(proxy.GetComponent<DragInteractable>(), RoundTrip(proxy.GetComponent<DragInteractable>()));
    }
}
