using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// J55-J64: menus, settings, levels, music and debug.
public class MenuTests
{
    [Fact]
    public void J64_MainMenuFishAndGlowWormsPulseWithTheMusic()
    {
        GameRun.Boot();
        var worm = Object.FindObjectOfType<GlowWormBehavior>();
        var wormLight = worm.GetComponentInChildren<Light>();
        var fishLight = Object.FindObjectOfType<FishBehavior>().GetComponent<Light>();
        Engine.RunFrames(60);                                  // 1 s: before the first beat
        Assert.True(MainMenuSceneStuff.instance.music.isPlaying);
        Assert.Equal(0f, wormLight.range);
        Assert.Equal(0f, fishLight.range);
        Engine.RunFrames(75);                                  // the glow peaks a moment after the beat at 2 s
        Assert.True(worm.debug_glowT > 0.5f);
        Assert.True(wormLight.range > 1f);
        Assert.True(fishLight.range > 2f);
        Engine.RunFrames(180);                                 // the glow fades before the next beat
        Assert.True(worm.debug_glowT < 0.2f);
    }

    [Fact]
    public void J63_TheOnScreenLogShowsTheLastTwentyLinesForAMinute()
    {
        GameRun.Host();
        var log = Object.FindObjectOfType<HUDLog>();
        for (int i = 1; i <= 25; i++) HUDLog.Log("line " + i);
        Engine.RunFrame();
        var lines = log.text.text.TrimEnd('\n').Split('\n');
        Assert.Equal(20, lines.Length);
        Assert.EndsWith("]: line 6", lines[0]);
        Assert.EndsWith("]: line 25", lines[19]);
        Assert.True(log.text.enabled);
        Engine.RunFrames(61 * 60);
        Assert.False(log.text.enabled);
    }
}
