using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The vector, colour and hierarchy helpers of Extensions.
public class ExtensionsTests
{
    [Fact]
    public void VectorAndColourHelpers()
    {
        var v = new Vector3(1, 2, 3);
        Assert.Equal(new Vector2(1, 3), v.XZ());
        Assert.Equal(new Vector2(1, 2), v.XY());
        Assert.Equal(new Vector3(1, 5, 3), v.WithY(5));
        var c = new Color(0.1f, 0.2f, 0.3f, 1f).WithA(0.5f);
        Assert.Equal(0.5f, c.a);
        Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), c.RGB());
        Assert.Equal(0.125f, 0.25f.EaseInOut());
        Assert.Equal(0.875f, 0.75f.EaseInOut(), 5);
    }

    [Fact]
    public void NoRadarLayerSkipsObjectsThatHaveALayer()
    {
        Engine.Reset();
        var root = new GameObject("root");
        var child = new GameObject("child");
        var other = new GameObject("other") { layer = 3 };
        child.transform.SetParent(root.transform);
        other.transform.SetParent(root.transform);
        root.RecursivelySetNoRadar();
        Assert.Equal(7, root.layer);
        Assert.Equal(7, child.layer);
        Assert.Equal(3, other.layer);
    }

    [Fact]
    public void WithUXPlacesByWorldScale()
    {
        Engine.Reset();
        var parent = new GameObject("parent");
        parent.transform.localScale = new Vector3(2, 2, 2);
        var child = new GameObject("child");
        child.transform.SetParent(parent.transform, false);
        child.transform.WithUX(4f);
        Assert.Equal(2f, child.transform.localPosition.x);
        child.transform.localScale = new Vector3(3, 3, 3);     // the child's own scale plays no part
        child.transform.WithUX(4f);
        Assert.Equal(2f, child.transform.localPosition.x);
    }
}
