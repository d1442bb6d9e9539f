using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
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
        return GameRun.Find<SubBehaviour>();
    }

    [Fact]
    public void J31_HostingSpawnsTheSubFromItsLayout()
    {
        var sub = HostSub(10);
        var tiles = sub.tiler.allTiles;
        Assert.Equal(141, tiles.Count); // 2 decks of 18 floors and 36 walls, an 18-floor roof, 8 partition walls, helm, light, radar, gun, door, switch, gunner seat
        Assert.All(tiles, t => Assert.Same(sub.tiler.pieceRoot, t.transform.parent));
        Assert.True(sub.tiler.TryGetTile(35, out var gun));
        Assert.Equal(new Vector3(1, 4, 3), gun.transform.localPosition);
        Assert.Equal(0, gun.Get<HardpointChannelData>().Channel);
        Assert.True(sub.tiler.TryGetTile(5, out var light));
        Assert.Equal(new Vector3Int(3, 2, 6), light.Get<SubTileLightData>().boxLightVolume);
        Assert.True(sub.tiler.TryGetTile(6, out _));
        Assert.NotNull(sub.GetComponentInChildren<DriversSeat>());
        // tile cell (x, y, z) is at world (x - 1, y - 3, z - 2): the deck's right wall turned XPlus faces +x
        var wall = tiles.First(t => t.localPos.Value == new Vector3Int(2, 3, 1) && t.GetComponent<Holeable>()?.isFloor == false);
        // Rounded so float error from the sub's transform does not fail the comparison.
        Assert.Equal(new Vector3(1, 0, -1), Vector3Int.RoundToInt(wall.transform.position));
        Assert.Equal(Vector3.right, Vector3Int.RoundToInt(wall.transform.forward));
        // Only cells closed off from the outside count as interior.
        Assert.Equal(72, sub.waterGrid.interior.Count);
        Assert.Equal(new[] { 0, 1, 2, 3, 2, 3 }, sub.waterGrid.segments.Select(s => s.y)); // the upper deck's front room behind its door
    }

    // World point of a spot given in the sub's tile cells (a cell's floor is at its y, its centre at x, z).
    static Vector3 At(SubBehaviour sub, float x, float y, float z) => sub.transform.TransformPoint(new Vector3(x, y, z) - sub.centerOfMass.Value);
    static int[] Water(SubBehaviour sub) => sub.waterGrid.segments.Select(s => s.water).ToArray();
    static HoleBehavior[] Holes() => Object.FindObjectsByType<HoleBehavior>(FindObjectsSortMode.None);

    [Fact]
    public void J37_TheLevelStartsWithHoles()
    {
        // 60 frames in, the level's holes have not been made yet.
        var sub = HostSub(60);
        Assert.Empty(Holes());
        Engine.RunFrames(90); // SubSpawner.MakeHoles waits 2 s
        var holed = sub.tiler.allTiles.Select(t => t.GetComponent<Holeable>()).Where(h => h != null && h.holes.Count > 0).ToList();
        Assert.Equal(2, Holes().Length);
        // Sorting on isFloor puts the hull hole (false) before the deck hole (true).
        Assert.Equal(new[] { (false, new Vector3Int(0, 3, 4)), (true, new Vector3Int(1, 2, 1)) },
            holed.Select(h => (h.isFloor, h.renderedSubTile.localPos.Value)).OrderBy(x => x.isFloor));
        // The spawner removes itself once it has made the holes.
        Assert.Empty(Object.FindObjectsByType<SubSpawner>(FindObjectsSortMode.None));
        // hull hole: exterior into the upper deck's top cells (segment 3); deck hole: upper deck (2) down to the lower deck's top cells (1)
        Assert.Equal(HoleBehavior.FLOW_RATE, sub.waterGrid.holeEdges[3][WaterGrid.SEGMENT_EXTERIOR].maxFlow);
        // Floor holes are stored from the upper segment to the lower one.
        Assert.Equal(HoleBehavior.FLOW_RATE, sub.waterGrid.holeEdges[1][2].maxFlow);
        // a floating hole, on no holeable, shows its repair progress too
        var hole = Object.Instantiate(Stuff.HolePrefab).GetComponent<HoleBehavior>();
        // A null holeable gives a hole that sits on no tile.
        hole.InitHoleServerPreSpawn(At(sub, 1, 1.5f, 2), sub, null);
        sub.Spawn(hole.gameObject);
        hole.TickRepair(0.5f);
        Engine.RunFrame();
        Assert.Equal(0.5f, hole.weldHint.material.GetFloat("_RepairProgress"));
    }

    [Fact]
    public void J32_WaterComesInAndDrainsDownThroughTheDeckHole()
    {
        var sub = HostSub(300);
        var water = Water(sub);
        // in through the hull, down the upper deck, through the deck hole into the lower deck's bottom cells
        Assert.True(water[0] > 50, string.Join(" ", water));
        // Everything above the bottom segment has drained down, so those segments hold no water.
        Assert.Equal(new[] { 0, 0, 0, 0, 0 }, water.Skip(1));
        // both lower rooms (back z 0-2, front z 3-5, joined by a doorway) show the surface
        var renderer = sub.waterRenderer;
        foreach (var floor in new[] { new Vector3Int(1, 0, 1), new Vector3Int(1, 0, 4) })
        {
            Assert.InRange(renderer.floorToRenderedHeight[floor], 0.05f, 1f);
            var top = renderer.transform.Find($"Floor {floor}").GetComponentInChildren<MeshRenderer>();
            Assert.True(top.enabled);
            Assert.Equal(renderer.floorToRenderedHeight[floor], top.transform.localPosition.y);
        }
        Assert.Equal(0f, renderer.floorToRenderedHeight[new Vector3Int(1, 2, 1)]);
        // Side quads exist only where wet and dry cells meet.
        Assert.False(renderer.cellToRightSideQuad.ContainsKey(new Vector3Int(0, 2, 1))); // no side face between two dry cells
        Engine.RunFrames(1200); // the upper deck floods, its front room stays dry behind the closed door
        // A scale of 1 means the water stands at the full cell height against the door.
        Assert.Equal(1f, renderer.cellToForwardSideQuad[new Vector3Int(1, 2, 4)].transform.localScale.y); // the water's face on the door
    }

    [Fact]
    public void J33_TheHullLeakSpraysInward()
    {
        var sub = HostSub(200);
        var leaks = Object.FindObjectsByType<LeakyWaterEmitterBehavior>(FindObjectsSortMode.None);
        var hull = leaks.Single(l => !l.hole.nearestHoleable.Value.isFloor);
        var deck = leaks.Single(l => l.hole.nearestHoleable.Value.isFloor);
        // -1 and 0 are the values the leak emitter records for the hull hole and the deck hole.
        Assert.Equal(-1, hull.debugLastLeakDir);
        Assert.Equal(0, deck.debugLastLeakDir); // nothing stands on the deck hole yet
        var sprays = hull.GetComponentsInChildren<Transform>().Where(t => t.name == "WaterSpray(Clone)").ToList();
        Assert.NotEmpty(sprays);
        // the hull wall is the left one (-x): the sprays go in, towards +x of the sub
        Assert.All(sprays, s => Assert.True(sub.transform.InverseTransformPoint(s.position).x > sub.transform.InverseTransformPoint(hull.transform.position).x));
    }

    [Fact]
    public void J34_AirOrWaterAndWhichSubAt()
    {
        var sub = HostSub(700); // the body is handed over; the level's holes have filled the lower deck's bottom cells
        int id = sub.id.Value;
        Assert.Equal(id, SubBehaviour.SubAt(At(sub, 1, 1.5f, 4)));
        // the body, taken to the helm, stands in the upper deck's air
        var me = PControllerManager.me;
        me.TeleportTo(At(sub, 1, 2.1f, 4));
        Engine.RunFrames(10);
        Assert.Equal(id, me.posSync.parentSubId.Value);
        Assert.False(me.waterPhysics.inWater);
        Assert.True(GameRun.Find<CameraWaterDetector>().lastAir);
        Assert.False(SubBehaviour.AnyAirAt(At(sub, 1, 0.1f, 4))); // under the lower deck's water
        // 0 is returned for a point outside any sub; z 12 lies beyond the hull.
        Assert.Equal(0, SubBehaviour.SubAt(At(sub, 1, 1.5f, 12)));
        Assert.False(SubBehaviour.AnyAirAt(At(sub, 1, 1.5f, 12)));
    }

    // The driver's seat taken as Seat.TakeSeat does for the player (sitting itself is the player's job, J41).
    static SubBehaviour HostDriving()
    {
        var sub = HostSub(5);
        // Taken directly on the seat, without a body sitting down.
        sub.GetComponentInChildren<DriversSeat>().TakeSeat();
        Engine.RunFrame();
        return sub;
    }

    [Fact]
    public void J35_DrivingMovesRisesAndTurnsTheSub_FloodingMakesItHeavier()
    {
        var sub = HostDriving();
        var physics = sub.physics;
        var start = sub.transform.position;
        InputSystem.actions.FindAction("Move").SetValue(new Vector2(0, 1));
        InputSystem.actions.FindAction("Rise").SetValue(new Vector2(0, 1));
        Engine.RunFrames(40);
        // Move y and Rise y both at 1 show up as the middle two input components.
        Assert.Equal(new Vector4(0, 1, 1, 0), physics.inputs.Value);
        Assert.True(sub.transform.position.z - start.z > 0.3f && sub.transform.position.y - start.y > 0.3f);
        InputSystem.actions.FindAction("Move").SetValue(new Vector2(1, 0)); // Move x turns, Rotate x strafes (as SubPhysics reads them)
        InputSystem.actions.FindAction("Rise").SetValue(Vector2.zero);
        Engine.RunFrames(40);
        Assert.InRange(sub.transform.eulerAngles.y, 2f, 4f); // 5 degrees a second
        InputSystem.actions.FindAction("Move").SetValue(Vector2.zero);
        Assert.Equal(0f, physics.riseOffsetFromWater.Value);
        Engine.RunFrames(300); // the level's holes flood the lower deck
        // The sum of water over 40 cells of capacity, negated. With 16 a cell, 320 units of water
        // give -320 / 640 = -0.5.
        Assert.Equal(-Water(sub).Sum() / (40f * WaterGrid.MAX_PER_CELL), physics.riseOffsetFromWater.Value); // 72 cells, 32 buoyant
        Assert.True(physics.riseOffsetFromWater.Value < -0.2f && physics.rb.linearVelocity.y < -0.3f);
    }

    [Fact]
    public void J36_ACrashIntoTheRockBreachesTheHull()
    {
        var sub = HostDriving();
        InputSystem.actions.FindAction("Move").SetValue(new Vector2(0, 1));
        var detector = sub.physics.rb.GetComponent<SubCollisionDetector>();
        Engine.RunFrames(100);
        Assert.Null(detector.lastCollision);
        // The level's own holes may or may not exist by now, so the crash is measured from this
        // count.
        int holes = Holes().Length; // the level's own, if they came yet
        Engine.RunFrames(40); // the bow reaches the rock (z 7) at about 3.5 m/s and stops there
        Assert.Equal("Rock", detector.lastCollision.collider.name);
        // Checked to one decimal place: the rock stops the sub's forward motion.
        Assert.Equal(0f, sub.physics.rb.linearVelocity.z, 1);
        // The crash adds exactly ten holes.
        Assert.Equal(holes + 10, Holes().Length);
    }
}

// WaterGrid's rules: segments from the flags, flow down between segments, holes from outside, up and down, equalising, drains.
public class WaterGridTests
{
    // A closed box of cells x0..x1, y0..y1, z0..z1: floor under it, ceiling over it, walls round it.
    static void Box(WaterGrid g, int x0, int x1, int y0, int y1, int z0, int z1, bool ceiling = true)
    {
        // Flags are ORed in, so a cell that two boxes share keeps both sides' walls and floors.
        void Add(int x, int y, int z, byte f) { var p = new Vector3Int(x, y, z); g.tileToFlags.TryGetValue(p, out var o); g.tileToFlags[p] = (byte)(o | f); }
        for (var x = x0; x <= x1; x++) for (var z = z0; z <= z1; z++) Add(x, y0, z, WaterGrid.FLAG_FLOOR);
        for (var y = y0; y <= y1; y++)
        {
            // A wall flag closes the +x (R) or +z (F) side of its cell. A box's low side therefore
            // goes on the cell just outside it, at x0 - 1 or z0 - 1.
            for (var z = z0; z <= z1; z++) { Add(x0 - 1, y, z, WaterGrid.FLAG_WALL_R); Add(x1, y, z, WaterGrid.FLAG_WALL_R); }
            for (var x = x0; x <= x1; x++) { Add(x, y, z0 - 1, WaterGrid.FLAG_WALL_F); Add(x, y, z1, WaterGrid.FLAG_WALL_F); }
        }
        // The ceiling is the floor flag of the level above. With ceiling false the top stays open
        // and water can leave.
        for (var x = x0; x <= x1 && ceiling; x++) for (var z = z0; z <= z1; z++) Add(x, y1 + 1, z, WaterGrid.FLAG_FLOOR);
    }

    static WaterGrid Grid(params System.Action<WaterGrid>[] boxes)
    {
        var g = new WaterGrid();
        foreach (var b in boxes) b(g);
        // Segments are marked once, after every box has added its flags.
        g.MarkAllSegments();
        return g;
    }

    /// <summary>
    /// n counts flow steps. Water moves only on every tenth TickWater call.
    /// </summary>
    static void Ticks(WaterGrid g, int n) { for (var i = 0; i < n * 10; i++) g.TickWater(); }
    static int Seg(WaterGrid g, int x, int y, int z) => g.tileToSegmentId[new Vector3Int(x, y, z)];

    [Fact]
    public void SegmentsAreTheClosedLevelsJoinedUpward()
    {
        var g = Grid(w => Box(w, 0, 1, 0, 1, 0, 1), w => Box(w, 5, 5, 0, 0, 0, 0, ceiling: false));
        // The closed 2x2x2 box gives 8 interior cells.
        Assert.Equal(8, g.interior.Count); // the open box lets water out: not interior
        Assert.Equal(new[] { (0, 4), (1, 4) }, g.segments.Select(s => (s.y, s.volume)).OrderBy(s => s));
        var edge = g.edges[Seg(g, 0, 0, 0)][Seg(g, 0, 1, 0)];
        // maxFlow between two levels is the number of open cells between them: 4.
        Assert.Equal((Seg(g, 0, 0, 0), Seg(g, 0, 1, 0), 4), (edge.segmentFrom, edge.segmentTo, edge.maxFlow));
        // Cell (0,0,0) has a floor below and a wall to its left. It is open to the right, while
        // cell (1,0,0) is walled on that side.
        Assert.False(g.WaterCanFlowInDir(Vector3Int.zero, Vector3Int.down));
        Assert.False(g.WaterCanFlowInDir(Vector3Int.zero, Vector3Int.left));
        Assert.True(g.WaterCanFlowInDir(Vector3Int.zero, Vector3Int.right));
        Assert.False(g.WaterCanFlowInDir(new Vector3Int(1, 0, 0), Vector3Int.right));
        g = Grid(w => Box(w, 0, 49, 0, 19, 0, 49)); // a hall of 50000 cells, 20 high: one segment a level
        // 50 x 50 x 20 = 50000 cells, with one segment for each of the 20 levels.
        Assert.Equal((50000, 20), (g.interior.Count, g.segments.Count));
    }

    [Fact]
    public void WaterFlowsDownOnlyEveryTenthTick()
    {
        var g = Grid(w => Box(w, 0, 1, 0, 1, 0, 1));
        var (low, high) = (g.segments[Seg(g, 0, 0, 0)], g.segments[Seg(g, 0, 1, 0)]);
        high.water = 20;
        for (var i = 0; i < 9; i++) Assert.False(g.TickWater());
        Assert.True(g.TickWater());
        // One step moves 4 of the 20 units: 20 - 4 = 16 stay up.
        Assert.Equal((4, 16), (low.water, high.water)); // the edge's flow: its 4 open cells
        Ticks(g, 10);
        Assert.Equal((20, 0), (low.water, high.water));
    }

    [Fact]
    public void HolesFillFromOutsideDrainDownAndEqualiseOnALevel()
    {
        var g = Grid(w => Box(w, 0, 1, 0, 1, 0, 1));
        var (low, high) = (g.segments[Seg(g, 0, 0, 0)], g.segments[Seg(g, 0, 1, 0)]);
        // A hole with a flow of 8 from outside into the lower segment.
        g.AdjustHole(WaterGrid.SEGMENT_EXTERIOR, low.id, 8);
        Ticks(g, 2);
        // 2 steps x 8 = 16.
        Assert.Equal((16, 0), (low.water, high.water));
        Ticks(g, 7);
        // 9 steps x 8 = 72: the lower segment's 64, plus 8 that rose to the level above.
        Assert.Equal((64, 8), (low.water, high.water)); // 4 cells of 16 full, the rest goes on up
        Assert.True(low.waterDirty && high.waterDirty);
        g.AdjustHole(WaterGrid.SEGMENT_EXTERIOR, low.id, -8); // welded shut
        // Bringing the hole's flow back to 0 removes its edge.
        Assert.Empty(g.holeEdges[low.id]);
        Ticks(g, 1);
        // With the hole shut and the lower segment full, the upper 8 stay where they are.
        Assert.Equal(8, high.water);

        // two decks, one cell high each, the upper's floor the lower's ceiling; a floor hole is stored upper to lower
        g = Grid(w => Box(w, 0, 1, 0, 0, 0, 1), w => Box(w, 0, 1, 1, 1, 0, 1));
        (low, high) = (g.segments[Seg(g, 0, 0, 0)], g.segments[Seg(g, 0, 1, 0)]);
        g.AdjustHole(high.id, low.id, 8);
        high.water = 30;
        Ticks(g, 1);
        // 8 a step through the floor hole: 30 - 8 = 22.
        Assert.Equal((8, 22), (low.water, high.water));
        (low.water, high.water) = (64, 0);
        // A hole stored from upper to lower never carries water back up.
        Ticks(g, 1);
        Assert.Equal((64, 0), (low.water, high.water)); // never up

        // two rooms on one level
        g = Grid(w => Box(w, 0, 1, 0, 0, 0, 0), w => Box(w, 0, 1, 0, 0, 1, 1));
        // The rooms at z 0 and z 1 share one wall flag, so they are separate segments on the same
        // level.
        var (a, b) = (g.segments[Seg(g, 0, 0, 0)], g.segments[Seg(g, 0, 0, 1)]);
        g.AdjustHole(a.id, b.id, 8);
        a.water = 32;
        Ticks(g, 1);
        // 32 - 8 = 24. The next step evens the rooms at 16 each, and they stay there.
        Assert.Equal((24, 8), (a.water, b.water)); // at most the hole's flow a tick
        Ticks(g, 2);
        Assert.Equal((16, 16), (a.water, b.water));
    }

    [Fact]
    public void APumpDrainsItsSegment()
    {
        var g = Grid(w => Box(w, 0, 1, 0, 0, 0, 1));
        g.segments[0].water = 12;
        // The pump removes 5 a step: 12 to 7, then 2, then 0, never below 0.
        g.AdjustPump(new Vector3Int(1, 0, 1), 5);
        g.AdjustPump(new Vector3Int(9, 9, 9), 5); // outside any segment: ignored
        Ticks(g, 1);
        Assert.Equal(7, g.segments[0].water);
        Ticks(g, 2);
        Assert.Equal(0, g.segments[0].water);
    }
}
