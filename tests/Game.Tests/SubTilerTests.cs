using UnityEngine;
using Xunit;
using Rot = SubTiler.TilerPiece.TilePieceRotation;

// SubTiler's rotation rules: quarter turns about +y, in the order ZPlus, XPlus, ZMinus, XMinus.
public class SubTilerTests
{
    [Fact]
    public void RotToFwdRightAngleGivesTheTurnedAxes()
    {
        var expected = new[]
        {
            (Vector3Int.forward, Vector3Int.right), (Vector3Int.right, Vector3Int.back),
            (Vector3Int.back, Vector3Int.left), (Vector3Int.left, Vector3Int.forward),
        };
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
        Assert.Equal(Rot.ZPlus, SubTiler.Rotate(Rot.ZMinus, Rot.ZMinus));
        // a child's forward, laid out in its parent's frame, is the forward of the composed rotation
        for (var p = 0; p < 4; p++)
            for (var c = 0; c < 4; c++)
            {
                var (pf, pr, _) = SubTiler.RotToFwdRightAngle((Rot)p);
                var (cf, _, _) = SubTiler.RotToFwdRightAngle((Rot)c);
                Assert.Equal(cf.x * pr + cf.z * pf, SubTiler.RotToFwdRightAngle(SubTiler.Rotate((Rot)p, (Rot)c)).fwd);
            }
    }
}
