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
}
