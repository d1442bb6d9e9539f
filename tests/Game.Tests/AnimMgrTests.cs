using System;
using Xunit;

// The keyframe timeline that the microwave, spawner arm and catfish sequences run on.
public class AnimMgrTests
{
    static (bool, bool, bool, float)[] Pass(AnimMgr a, float t)
    {
        a.FrameBegin(t, 40);
        var r = new (bool, bool, bool, float)[3];
        int[] durations = { 10, 20, 10 };
        for (int i = 0; i < 3; i++)
        {
            bool inFrame = a.IsInFrame(durations[i], out bool start, out bool end);
            r[i] = (inFrame, start, end, (float)Math.Round(a.subT, 3));
        }
        return r;
    }

    [Fact]
    public void TheTimelineStartsRunsAndEndsEachFrameOnce()
    {
        var a = new AnimMgr();
        Assert.All(Pass(a, 0f), f => Assert.False(f.Item1));
        Assert.Equal((true, true, false, 0f), Pass(a, 0f)[0]);
        Assert.Equal(new[] { 0, 10, 30 }, a.frameStarts);
        Assert.Equal(40, a.frames);

        var mid = Pass(a, 0.5f);
        Assert.Equal((true, false, true, 1f), mid[0]);     // a passed frame ends
        Assert.Equal((true, true, false, 0.5f), mid[1]);
        Assert.False(mid[2].Item1);

        var later = Pass(a, 0.6f);
        Assert.False(later[0].Item1);                       // an ended frame is done
        Assert.Equal((true, false, false, 0.7f), later[1]);

        var end = Pass(a, 1f);
        Assert.Equal((true, false, true, 1f), end[1]);
        Assert.Equal((true, true, true, 1f), end[2]);       // a skipped-to frame still starts and ends
    }

    [Fact]
    public void RewindingStartsTheFramesAgain()
    {
        var a = new AnimMgr();
        Pass(a, 0f);
        Pass(a, 0f);
        Pass(a, 0.5f);
        var rewound = Pass(a, 0f);
        Assert.Equal((true, true, false, 0f), rewound[0]);
    }
}
