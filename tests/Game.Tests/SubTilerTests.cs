using System.Collections.Generic;
using System.Linq;
using FishNet.Object;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Rot = SubTiler.TilerPiece.TilePieceRotation;

// SubTiler's rotation rules: quarter turns about +y, in the order ZPlus, XPlus, ZMinus, XMinus.
public class SubTilerTests
{
    [Fact]
    public void RotToFwdRightAngleGivesTheTurnedAxes()
    {
        // Each row is the one before turned a quarter turn clockwise seen from above, and right is
        // always forward turned a further quarter turn.
        var expected = new[]
        {
            (Vector3Int.forward, Vector3Int.right), (Vector3Int.right, Vector3Int.back),
            (Vector3Int.back, Vector3Int.left), (Vector3Int.left, Vector3Int.forward),
        };
        // The cast assumes the four rotations are the enum values 0 to 3, in the order named
        // above.
        for (var r = 0; r < 4; r++)
        {
            var (fwd, right, angle) = SubTiler.RotToFwdRightAngle((Rot)r);
            Assert.Equal(expected[r], (fwd, right));
            // the angle is the tile's yaw (localEulers.y): it turns +z and +x onto fwd and right
            var q = Quaternion.Euler(0f, angle, 0f);
            Assert.Equal(fwd, Vector3Int.RoundToInt(q * Vector3.forward));
            Assert.Equal(right, Vector3Int.RoundToInt(q * Vector3.right));
        }
    }

    [Fact]
    public void RotateComposesQuarterTurns()
    {
        Assert.Equal(Rot.XPlus, SubTiler.Rotate(Rot.ZPlus, Rot.XPlus));
        Assert.Equal(Rot.XMinus, SubTiler.Rotate(Rot.XPlus, Rot.ZMinus));
        Assert.Equal(Rot.ZPlus, SubTiler.Rotate(Rot.XMinus, Rot.XPlus));
        // Two half turns make a full turn, so the sum wraps back to ZPlus.
        Assert.Equal(Rot.ZPlus, SubTiler.Rotate(Rot.ZMinus, Rot.ZMinus));
        // a child's forward, laid out in its parent's frame, is the forward of the composed rotation
        for (var p = 0; p < 4; p++)
            for (var c = 0; c < 4; c++)
            {
                var (pf, pr, _) = SubTiler.RotToFwdRightAngle((Rot)p);
                var (cf, _, _) = SubTiler.RotToFwdRightAngle((Rot)c);
                // The child's x is laid along the parent's right and its z along the parent's
                // forward. With parent XPlus and child ZMinus this gives -1 * right = left, which
                // is the forward of XMinus, as asserted above.
                Assert.Equal(cf.x * pr + cf.z * pf, SubTiler.RotToFwdRightAngle(SubTiler.Rotate((Rot)p, (Rot)c)).fwd);
            }
    }
}

// SubTiler.InitializePieces: nested tiles and grids laid out in their parents' turned frames, and the water grid's flags.
public class SubTilerPieceTests
{
    /// <summary>
    /// Distinct bits, so one cell can carry all three ORed together, as 7.
    /// </summary>
    const byte F = 1, WF = 2, WR = 4;

    static SubTileDefinition Def(int id, params (Vector3Int p, byte flags)[] offsetFlags)
    {
        var def = new SubTileDefinition { id = id, nestedTiles = new List<SubTiler.TilerPiece>(), offsetFlags = new List<SubTileDefinition.STFlags>() };
        foreach (var (p, flags) in offsetFlags) def.offsetFlags.Add(new SubTileDefinition.STFlags { p = p, flags = flags });
        // Stored in the static table, replacing any earlier definition with the same id, so each
        // test defines the ids it uses.
        return SubTileDefinition.idToDefinition[id] = def;
    }

    static Dictionary<Vector3Int, byte> Flags(params SubTiler.TilerPiece[] pieces)
    {
        Engine.Reset();
        var go = new GameObject("Sub", typeof(NetworkObject), typeof(SubTiler), typeof(SubBehaviour));
        foreach (var p in pieces) go.GetComponent<SubBehaviour>().pieces.Add(p);
        go.GetComponent<SubTiler>().InitializePieces();
        return go.GetComponent<SubBehaviour>().waterGrid.tileToFlags;
    }

    static SubTiler.TilerPiece P(int id, Vector3Int pos, Rot rot = Rot.ZPlus) => new SubTiler.TilerPiece { id = id, pos = pos, rot = rot };

    [Fact]
    public void WallsFacingBackOrLeftAreKeptOnTheNeighbourCell()
    {
        Def(101, (Vector3Int.zero, WF));
        Def(102, (Vector3Int.zero, F));
        // Four turns of one wall piece: a forward wall, a right wall (XPlus), and the same two
        // facing -z and -x, which move onto the neighbouring cell.
        var flags = Flags(P(101, Vector3Int.zero), P(101, Vector3Int.zero, Rot.XPlus), P(101, new Vector3Int(5, 0, 0), Rot.ZMinus),
            P(101, new Vector3Int(9, 0, 0), Rot.XMinus), P(102, Vector3Int.zero));
        Assert.Equal((byte)(F | WF | WR), flags[Vector3Int.zero]);
        Assert.Equal(WF, flags[new Vector3Int(5, 0, -1)]);
        Assert.Equal(WR, flags[new Vector3Int(8, 0, 0)]);
        // The turned pieces' own cells, (5, 0, 0) and (9, 0, 0), may be present with no flags, so
        // only the non-zero cells are counted.
        Assert.Equal(3, flags.Values.Count(f => f != 0));
    }

    [Fact]
    public void NestedTilesAndOffsetsTurnWithTheirParent()
    {
        Def(101, (Vector3Int.zero, WF));
        Def(103, (new Vector3Int(0, 1, 1), F)).nestedTiles.Add(P(101, new Vector3Int(1, 0, 0)));
        // turned XPlus: forward is +x, right is -z
        var flags = Flags(P(103, new Vector3Int(5, 0, 5), Rot.XPlus));
        Assert.Equal(F, flags[new Vector3Int(6, 1, 5)]); // offset (0, 1, 1): up one, forward one
        Assert.Equal(WR, flags[new Vector3Int(5, 0, 4)]); // child at right 1, its wall facing +x
        Assert.Equal(2, flags.Count);
    }

    [Fact]
    public void GridPiecesFillTheirCellsInTheTurnedFrame()
    {
        Def(102, (Vector3Int.zero, F));
        var grid = new SubTiler.TilerPiece { id = SubSpawner.ID_GRID, gridId = 102, gridSize = new Vector3Int(2, 1, 3), pos = new Vector3Int(1, 2, 3), rot = Rot.ZMinus };
        var flags = Flags(grid);
        // ZMinus: x runs to -x, z to -z
        var cells = new List<Vector3Int>();
        // The six expected cells: x runs from 1 down to 0 and z from 3 down to 1, with y fixed at
        // 2.
        for (var x = 0; x < 2; x++) for (var z = 0; z < 3; z++) cells.Add(new Vector3Int(1 - x, 2, 3 - z));
        // Vector3Int has no ordering, so both sides are sorted by their text to compare them as
        // sets.
        Assert.Equal(cells.OrderBy(c => c.ToString()), flags.Keys.OrderBy(c => c.ToString()));
        Assert.All(flags.Values, f => Assert.Equal(F, f));
    }
}
