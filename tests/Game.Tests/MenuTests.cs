using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

// J55-J64: menus, settings, levels, music and debug.
public class MenuTests
{
    static InputAction Action(string name) => InputSystem.actions.FindAction(name);
    static void Tap(string action) { Action(action).Press(); Engine.RunFrame(); Action(action).Release(); Engine.RunFrame(); }
    static GameObject Named(string name) => Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => t.name == name).gameObject;

    // Points the mouse where the menu camera sees a world point (its ScreenPointToRay turned round).
    static void PointAt(Vector3 world)
    {
        var cam = DiegeticEscapeMenu.instance.menuCamera;
        var p = cam.transform.InverseTransformPoint(world);
        float t = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        Mouse.current.MoveTo(new Vector2((1 + p.x / (p.z * t * cam.aspect)) * cam.pixelWidth / 2, (1 + p.y / (p.z * t)) * cam.pixelHeight / 2));
    }

    // Opens the escape menu in a hosted game, and clicks its buttons by name.
    static void OpenMenu() { GameRun.Host(); Tap("Escape"); }
    static void ClickMenu(string name) { PointAt(Named(name).transform.position); Tap("Select"); }

    [Fact]
    public void J55_EscapeOpensTheMenuInFrontOfTheCamera_ResumeSettingsBack()
    {
        OpenMenu();
        var cam = Camera.main.transform;
        Assert.True(DiegeticEscapeMenu.showing);
        Assert.True(Vector3.Distance(cam.position + cam.forward * 1.5f, DiegeticEscapeMenu.instance.transform.position) < 0.01f);
        Assert.True(Named("contentMain").activeSelf && !Named("contentSettings").activeSelf);
        Engine.RunFrames(10);
        Assert.True(Named("DarkBG").GetComponent<Renderer>().material.color.a > 0.8f);
        ClickMenu("Settings");
        Assert.True(Named("contentSettings").activeSelf && !Named("contentMain").activeSelf);
        ClickMenu("Back");
        Assert.True(Named("contentMain").activeSelf);
        ClickMenu("Resume");
        Engine.RunFrame();
        Assert.False(DiegeticEscapeMenu.showing);
        Assert.False(Named("contentShared").activeSelf);
        Tap("Escape");
        Assert.True(DiegeticEscapeMenu.showing);
        Tap("Escape");
        Assert.False(DiegeticEscapeMenu.showing);
    }
    [Fact]
    public void J56_LeaveReturnsToTheMainMenu_QuitAlsoEndsTheProgram()
    {
        OpenMenu();
        ClickMenu("Leave");
        Engine.RunFrames(5);
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.NotNull(ConnectionManager.instance.timeDisconnectExpected);
        Assert.Equal("", ConnectionManager.instance.text.text);          // "Disconnecting..." while stopping, cleared once stopped
        Assert.True(Named("contentMain").activeInHierarchy && Named("Host").activeInHierarchy);
        GameRun.Click("Host");
        Engine.RunFrames(20);
        Assert.False(DiegeticEscapeMenu.showing);                        // the new game starts with the menu closed,
        Assert.Equal(Vector3.zero, DiegeticEscapeMenu.instance.lp);      // never having opened it (D11)
        Tap("Escape");
        ClickMenu("Quit");
        Engine.RunFrames(5);
        Assert.True(Application.quitRequested);
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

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
