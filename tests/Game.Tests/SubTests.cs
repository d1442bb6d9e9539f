using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

// J31-J37: the sub spawned from its tile layout, flooding, leaks, air or water, driving, crashes, starting damage.
public class SubTests
{
    readonly ITestOutputHelper log;
    public SubTests(ITestOutputHelper log) { this.log = log; }

    // Hosts the game and runs the given frames after the Game scene loads; the sub spawns in its first frames.
    static SubBehaviour HostSub(int frames)
    {
        GameRun.Host();
        Engine.RunFrames(frames);
        return Object.FindObjectOfType<SubBehaviour>();
    }

    [Fact]
    public void J31_HostingSpawnsTheSubFromItsLayout()
    {
        var sub = HostSub(10);
        var tiles = sub.tiler.allTiles;
        Assert.Equal(134, tiles.Count); // 2 decks of 18 floors and 36 walls, an 18-floor roof, 4 partition walls, helm, light, radar, gun
        Assert.All(tiles, t => Assert.Same(sub.tiler.pieceRoot, t.transform.parent));
        Assert.True(sub.tiler.TryGetTile(35, out var gun));
        Assert.Equal(new Vector3(1, 4, 3), gun.transform.localPosition);
        Assert.Equal(0, gun.Get<HardpointChannelData>().Channel);
        Assert.True(sub.tiler.TryGetTile(5, out var light));
        Assert.Equal(new Vector3Int(3, 2, 6), light.Get<SubTileLightData>().boxLightVolume);
        Assert.True(sub.tiler.TryGetTile(6, out _));
        Assert.NotNull(sub.GetComponentInChildren<DriversSeat>());
        // tile cell (x, y, z) is at world (x - 1, y, z - 2): the deck's right wall turned XPlus faces +x
        var wall = tiles.First(t => t.localPos.Value == new Vector3Int(2, 3, 1) && t.GetComponent<Holeable>()?.isFloor == false);
        Assert.Equal(new Vector3(1, 3, -1), Vector3Int.RoundToInt(wall.transform.position));
        Assert.Equal(Vector3.right, Vector3Int.RoundToInt(wall.transform.forward));
        Assert.Equal(72, sub.waterGrid.interior.Count);
        Assert.Equal(new[] { 0, 1, 2, 3 }, sub.waterGrid.segments.Select(s => s.y));
    }
}
