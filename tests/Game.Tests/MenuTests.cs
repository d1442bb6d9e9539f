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

    // Starts the game again with the same settings folder (the next run), and hosts.
    static void HostAgain()
    {
        var settings = Application.persistentDataPath;
        Engine.Reset();
        Application.persistentDataPath = settings;
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        Engine.RunFrame();
        GameRun.Click("Host");
        Engine.RunFrames(20);
    }

    [Fact]
    public void J57_SensitivityButtonsChangeTheLookSpeed_KeptForTheNextRun()
    {
        OpenMenu();
        ClickMenu("Settings");
        var before = EscapeMenuMouseSense.Sense;
        ClickMenu("SensePlus");
        ClickMenu("SensePlus");
        ClickMenu("SenseMinus");
        Assert.Equal(before * 1.1f, EscapeMenuMouseSense.Sense, 4);
        Assert.Equal((Mathf.RoundToInt(before * 1100f) / 10f).ToString(), Named("SenseText").GetComponent<TMPro.TMP_Text>().text);
        typeof(EscapeMenuMouseSense).GetField("sense", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, -1f);
        HostAgain();                                                     // a new process reads it back from the settings
        Assert.Equal(before * 1.1f, EscapeMenuMouseSense.Sense, 4);
    }

    [Fact]
    public void J58_DraggingTheSliderSetsTheMixerVolume_KeptForTheNextRun()
    {
        OpenMenu();
        ClickMenu("Settings");
        var slider = Named("MusicVolume").GetComponent<EscapeMenuDraggable>();
        var mixer = slider.volumeMixerGroup.audioMixer;
        Assert.True(mixer.GetFloat("volume_music", out var db) && db == 0);  // full volume with nothing saved
        PointAt(slider.transform.TransformPoint(new Vector3(0.4f, 0, 0)));
        Action("Select").Press();
        Engine.RunFrames(3);
        PointAt(slider.transform.TransformPoint(new Vector3(0.25f, 0, 0)));   // drag back to three quarters
        Engine.RunFrames(3);
        Action("Select").Release();
        Engine.RunFrames(2);
        Assert.InRange(slider.t, 0.73f, 0.77f);
        Assert.True(mixer.GetFloat("volume_music", out db));
        Assert.Equal(20 * Mathf.Log10(slider.t), db, 3);
        HostAgain();
        slider = Named("MusicVolume").GetComponent<EscapeMenuDraggable>();
        Assert.InRange(slider.t, 0.73f, 0.77f);
        Assert.True(slider.volumeMixerGroup.audioMixer.GetFloat("volume_music", out db) && db < -2);  // applied at start (D12)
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
