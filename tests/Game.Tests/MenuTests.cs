/*
 * Boots hosted games through GameRun and drives the input actions and the mouse frame by frame to
 * check the escape menu, saved settings, level transitions, music, the customization seat, the
 * debug menu and the on-screen log. PointAt projects a world point through the menu camera, so
 * ClickMenu can press diegetic 3D buttons with the ordinary Select action. HostAgain resets the
 * engine but keeps the settings folder, so a value saved in one run must be read back in the next.
 * Static fields that outlive a run are put back by reflection at the end of the tests that change
 * them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

// J55-J64: menus, settings, levels, music and debug.
public class MenuTests
{
    static InputAction Action(string name) => InputSystem.actions.FindAction(name);
    /// <summary>
    /// Unlike GameRun.Tap, this runs exactly one frame after the release and no more, so the
    /// assertions that follow see the state one frame after the press ends.
    /// </summary>
    static void Tap(string action) { Action(action).Press(); Engine.RunFrame(); Action(action).Release(); Engine.RunFrame(); }
    /// <summary>
    /// Includes inactive objects, so a test can assert that a panel is hidden; First throws when no
    /// transform has the name, and with duplicate names the unsorted search decides which one is
    /// found.
    /// </summary>
    static GameObject Named(string name) => Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => t.name == name).gameObject;

    // Points the mouse where the menu camera sees a world point (its ScreenPointToRay turned round).
    static void PointAt(Vector3 world)
    {
        // The escape menu is seen through its own camera, so projecting through Camera.main here
        // would miss its buttons.
        var cam = DiegeticEscapeMenu.instance.menuCamera;
        var p = cam.transform.InverseTransformPoint(world);
        // Tangent of half the vertical field of view: a point one metre ahead and t metres up maps
        // to the top edge of the screen.
        float t = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // Worked example: a point straight ahead (p.x = p.y = 0) maps to (pixelWidth/2,
        // pixelHeight/2), the screen centre; the math only holds for points in front of the
        // camera, with p.z above zero.
        Mouse.current.MoveTo(new Vector2((1 + p.x / (p.z * t * cam.aspect)) * cam.pixelWidth / 2, (1 + p.y / (p.z * t)) * cam.pixelHeight / 2));
    }

    // Opens the escape menu in a hosted game, and clicks its buttons by name.
    static void OpenMenu() { GameRun.Host(); Tap("Escape"); }
    /// <summary>
    /// The pointer move and the press both happen before the next frame runs, so the menu sees the
    /// cursor already over the button when Select goes down.
    /// </summary>
    static void ClickMenu(string name) { PointAt(Named(name).transform.position); Tap("Select"); }

    [Fact]
    public void J55_EscapeOpensTheMenuInFrontOfTheCamera_ResumeSettingsBack()
    {
        OpenMenu();
        var cam = Camera.main.transform;
        Assert.True(DiegeticEscapeMenu.showing);
        // The menu is placed 1.5 m along the main camera's forward axis; this checks that position
        // to within 1 cm.
        Assert.True((cam.position + cam.forward * 1.5f - DiegeticEscapeMenu.instance.transform.position).magnitude < 0.01f);
        Assert.True(Named("contentMain").activeSelf && !Named("contentSettings").activeSelf);
        // The dark background fades in over several frames, so its alpha is only checked after 10
        // of them.
        Engine.RunFrames(10);
        Assert.True(Named("DarkBG").GetComponent<Renderer>().material.color.a > 0.8f);
        ClickMenu("Settings");
        Assert.True(Named("contentSettings").activeSelf && !Named("contentMain").activeSelf);
        ClickMenu("Back");
        Assert.True(Named("contentMain").activeSelf);
        ClickMenu("Resume");
        // Hiding after Resume takes one more frame than Tap already gives.
        Engine.RunFrame();
        Assert.False(DiegeticEscapeMenu.showing);
        Assert.False(Named("contentShared").activeSelf);
        // Escape toggles the menu in both directions, with no button needed.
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
        // Leaving records when the disconnect is expected, and the status text is empty again once
        // the stop has finished.
        Assert.NotNull(ConnectionManager.instance.timeDisconnectExpected);
        Assert.Equal("", ConnectionManager.instance.text.text);          // "Disconnecting..." while stopping, cleared once stopped
        Assert.True(Named("contentMain").activeInHierarchy && Named("Host").activeInHierarchy);
        GameRun.Click("Host");
        Engine.RunFrames(20);
        Assert.False(DiegeticEscapeMenu.showing);                        // the new game starts with the menu closed,
        // After a fresh Host, the menu's lp field is still zero, so the menu has not been
        // positioned since the new game began.
        Assert.Equal(Vector3.zero, DiegeticEscapeMenu.instance.lp);      // never having opened it (D11)
        Tap("Escape");
        ClickMenu("Quit");
        Engine.RunFrames(5);
        // Quit sets the quit request and also leaves the game for the main menu.
        Assert.True(Application.quitRequested);
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    // Starts the game again with the same settings folder (the next run), and hosts.
    static void HostAgain()
    {
        // The folder is read before Reset and written back after it; Boot would pick a new random
        // folder and lose the saved settings.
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
        // Two steps up and one down leave a net single step: 1.1 times the starting value,
        // compared to 4 decimals.
        Assert.Equal(before * 1.1f, EscapeMenuMouseSense.Sense, 4);
        // The label shows the value times 100 rounded to one decimal; for example, a start of 0.5
        // gives 0.55, then 550 / 10, which shows as "55".
        Assert.Equal((Mathf.RoundToInt(before * 1100f) / 10f).ToString(), Named("SenseText").GetComponent<TMPro.TMP_Text>().text);
        // Setting the static field to -1 makes the value look not yet loaded, as in a new process,
        // so after HostAgain Sense has to come from the saved settings.
        typeof(EscapeMenuMouseSense).GetField("sense", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, -1f);
        HostAgain();                                                     // a new process reads it back from the settings
        Assert.Equal(before * 1.1f, EscapeMenuMouseSense.Sense, 4);
        // Put back to -1 so the next test loads the value from its own settings folder.
        typeof(EscapeMenuMouseSense).GetField("sense", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, -1f);
    }

    [Fact]
    public void J58_DraggingTheSliderSetsTheMixerVolume_KeptForTheNextRun()
    {
        OpenMenu();
        ClickMenu("Settings");
        var slider = Named("MusicVolume").GetComponent<EscapeMenuDraggable>();
        var mixer = slider.volumeMixerGroup.audioMixer;
        // With nothing saved the music group starts at 0 dB, full volume.
        Assert.True(mixer.GetFloat("volume_music", out var db) && db == 0);  // full volume with nothing saved
        // The press starts at local x 0.4 on the slider; the asserts below pair local x 0.25 with
        // t near 0.75, and x -0.5 with silence.
        PointAt(slider.transform.TransformPoint(new Vector3(0.4f, 0, 0)));
        Action("Select").Press();
        Engine.RunFrames(3);
        PointAt(slider.transform.TransformPoint(new Vector3(0.25f, 0, 0)));   // drag back to three quarters
        Engine.RunFrames(3);
        Action("Select").Release();
        Engine.RunFrames(2);
        Assert.InRange(slider.t, 0.73f, 0.77f);
        Assert.True(mixer.GetFloat("volume_music", out db));
        // The mixer gets 20·log10(t) decibels; with t at 0.75 that is about -2.5 dB, which is why
        // the next run expects a value below -2.
        Assert.Equal(20 * Mathf.Log10(slider.t), db, 3);
        HostAgain();
        slider = Named("MusicVolume").GetComponent<EscapeMenuDraggable>();
        Assert.InRange(slider.t, 0.73f, 0.77f);
        Assert.True(slider.volumeMixerGroup.audioMixer.GetFloat("volume_music", out db) && db < -2);  // applied at start (D12)
        slider.Click(slider.transform.TransformPoint(new Vector3(-0.5f, 0, 0)));   // dragged to the far left edge: silence
        // At the far left edge the mixer reads -80 dB, not the negative infinity the formula would
        // give at t 0.
        Assert.True(slider.volumeMixerGroup.audioMixer.GetFloat("volume_music", out db) && db == -80);
    }

    // Drives Rise until the fade starts (the sub passed the marker) or, with until false, until it stops.
    static int RiseUntil(float rise, bool until)
    {
        // The Rise value stays set after the method returns, so the sub keeps moving until another
        // call or SetValue changes it.
        Action("Rise").SetValue(new Vector2(0, rise));
        int frames = 0;
        while (LevelTransitionManager.instance.transitionInProgress.Value != until && frames++ < 900) Engine.RunFrame();
        return frames;
    }

    [Fact]
    public void J60_DivingOffTheShelfBelowTheMarkerFadesAndMovesToTheCatfishLevel_RisingFirstCancels()
    {
        GameRun.Host();
        Engine.RunFrames(5);
        var sub = SubBehaviour.PlayerSub;
        var ltm = LevelTransitionManager.instance;
        // Taking the seat directly routes Move and Rise to the sub instead of the body.
        sub.GetComponentInChildren<DriversSeat>().TakeSeat();            // the driver's seat taken as the seat does (J41)
        Action("Move").SetValue(new Vector2(0, -1));                     // full astern off the shelf's edge (z -30)
        // 400 frames of full astern carry the sub off the shelf, but it stays in level 1.
        Engine.RunFrames(400);
        Action("Move").SetValue(Vector2.zero);
        Assert.True(LevelTransitionManager.LevelActive(1));
        Tap("DebugMenu");                                                // the sub's section: mend and drain it, to rise again
        // The first ">" steps to the next debug section (the sub), and the second one steps within
        // it to the player sub.
        GuiClick(">");
        GuiClick(">", 1);
        GUI.Click("Drain"); GUI.Click("fix all");
        Engine.RunFrames(2);
        Tap("DebugMenu");
        // 48 frames of rising before the slow sink, so the sub ends below the marker without first
        // settling on the bottom.
        Action("Rise").SetValue(new Vector2(0, 1));
        Engine.RunFrames(48);
        RiseUntil(-0.1f, true);                                          // sinking slowly below the marker
        Assert.True(sub.transform.position.y <= Scenes.LevelMarkerY && sub.transform.position.z < -30);
        // Rising back stops the transition within 100 frames, while the fade has already passed
        // 0.3 and the level has not changed.
        Assert.True(RiseUntil(1, false) < 100);                          // rising back before 2 s cancels the fade
        Assert.True(ScreenFadeToBlack.instance.t > 0.3f);
        Assert.Equal(1, ltm.activeLevelId.Value);
        RiseUntil(-1, true);                                             // the dive
        // 60 frames more, plus the 65 below, add up to about two seconds after passing the marker.
        Engine.RunFrames(60);
        Assert.InRange(ScreenFadeToBlack.instance.t, 0.9f, 1f);          // faded to black
        Assert.Equal(1, ltm.activeLevelId.Value);
        Engine.RunFrames(65);                                            // 2 s after passing the marker: the next level
        Assert.Equal(2, ltm.activeLevelId.Value);
        Assert.True(LevelTransitionManager.LevelActive(2));
        // The catfish level's start point, within one metre; the player spawner is switched off
        // there.
        Assert.True((new Vector3(0, -20, -60) - sub.transform.position).magnitude < 1);  // the catfish level's start
        Assert.False(PlayerSpawner.instance.shouldBeActive.Value);
        Assert.False(ltm.transitionInProgress.Value);
        Engine.RunFrames(60);
        // After the move the fade clears again within a second.
        Assert.True(ScreenFadeToBlack.instance.t < 0.1f);
    }

    [Fact]
    public void J61_HubMusicPlaysInSync_TheCatfishShowRunsInItsLevel()
    {
        GameRun.Host();
        var ltm = LevelTransitionManager.instance;
        var hub = Named("HubMusic").GetComponent<AudioSource>();
        Engine.RunFrames(60 * 14);
        Assert.True(LevelTransitionManager.LevelActive(1));
        // After 14 s the hub music is silent; it starts 15 s after the level began.
        Assert.False(hub.isPlaying);                                     // the cycle starts 15 s after the level began
        Engine.RunFrames(120);
        Assert.True(hub.isPlaying);
        // The playback position equals the time since the last transition minus 15 s, to 2
        // decimals, so every client that shares the server time hears the same spot.
        Assert.Equal(Time.time - ltm.serverTimeLastTransition.Value - 15, hub.time, 2);
        // Writing the level id directly skips the dive; three frames are enough for the hub music
        // to stop and the show to start.
        ltm.activeLevelId.Value = 2;                                     // the dive's end (J60)
        Engine.RunFrames(3);
        Assert.False(hub.isPlaying);
        var c = GameRun.Find<CatfishBehavior>();
        // its last frame drawn is static: the stand-in's frame count starts again with each test, Unity's never does
        typeof(TwoLayerParticleSystem).GetField("lastDrawFrame", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, -1);
        Assert.True(c.goMusic.GetComponent<AudioSource>().isPlaying && c.goBossMusic.GetComponent<AudioSource>().isPlaying);
        Assert.False(c.catfishLightA.enabled);
        // Seven seconds in, the alarm is playing.
        Engine.RunFrames(60 * 7);                                        // the alarm after the 4 s music and 2 s
        Assert.True(c.audioSourceAlarmA.isPlaying);
        // At 15 s the mouth is open, the light has grown past 13 m and the laser fires, while the
        // debris particles stay off.
        Engine.RunFrames(60 * 8);                                        // 15 s: mouth open, lights up, the laser firing
        Assert.True(c.catfishAnimator.GetBool("OpenMouth"));
        Assert.True(c.catfishLightA.enabled && c.catfishLightA.range > 13);
        Assert.True(c.particleLaser.emitting && c.particleLaser.particleRight > 10);
        Assert.False(c.particleDebrisA.emitting);
        Assert.True(c.audioSourceLaser.isPlaying);
        // debugT is the 15 s mark expressed over 36, with 0.1 s either way.
        Assert.InRange(CatfishBehavior.debugT, 14.9f / 36, 15.1f / 36);
    }

    [Fact]
    public void J59_TheCustomizationSeatPreviewsAppliesStoresAndReprintsTheBody()
    {
        GameRun.Host();
        Engine.RunFrames(680);
        var body = PControllerManager.me;
        var booth = GameRun.Find<CharacterCustomizationSeat>();
        // A default argument is enough here, since the seat opens its canvas on any interaction.
        booth.GetComponentInChildren<SeatInteractor>().Interact(default);   // the player's click on the seat
        Engine.RunFrames(2);
        Assert.True(booth.canvas.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        GameRun.Click("Hair", 2);
        // The Hair category is index 6; Color6 is hidden because hair has only four colours.
        Assert.Equal(6, booth.selectedCategory);
        Assert.False(Named("Color6").activeSelf);                        // four hair colours
        GameRun.Click("Color3", 2);
        GameRun.Click("Type2", 2);
        Assert.Equal(Color.white, Named("Beard").GetComponent<UnityEngine.UI.Image>().color);   // its own colour, not the darker outer tone
        // The buttons count from one and the data from zero: Color3 picks hairColors[2], and Type2
        // stores hairType 1.
        var hair = booth.hairColors[2];
        Assert.Equal(hair, booth.playerCustomizationInfo.Value.hairColor);
        Assert.Equal(1, booth.playerCustomizationInfo.Value.hairType);
        var preview = booth.bodyClothesRenderer.transform;
        Assert.True(preview.Find("hair_02").gameObject.activeSelf && !preview.Find("hair_01").gameObject.activeSelf);
        Assert.Equal(hair, preview.Find("hair_02").GetComponent<Renderer>().sharedMaterial.color);
        // Console output is captured around Apply and put back before any assert, so a failure
        // still prints normally.
        var log = new System.IO.StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(log);
        GameRun.Click("Apply", 2);
        System.Console.SetOut(console);
        Assert.DoesNotContain("Exception", log.ToString());              // leaving hides the swatches it still colours
        Assert.True(SessionInfo.TryGetPlayerInfo(FishNet.InstanceFinder.ClientManager.Connection, out var info));
        Assert.Equal(1, info.customizationInfo.hairType);
        Assert.Equal(hair, SettingsManager.Get<Color>("customization_hair_color"));
        Assert.Equal(1, SettingsManager.Get<int>("customization_hair_type"));
        // Applying kills the current body; accepting fate then prints a new one with the stored
        // look.
        Assert.Equal(0, body.GetComponent<Health>().hp.Value);             // crushed
        Assert.False(booth.canvas.activeSelf);
        Engine.RunFrames(200);
        Tap("Select");                                                   // accept your fate
        Engine.RunFrames(700);
        Assert.True(body == null);
        var next = PControllerManager.me;
        Assert.NotNull(next);
        Assert.Equal(1, next.playerCustomization.Value.hairType);
        Assert.True(next.transform.Find("character/hair_02").gameObject.activeSelf);
        booth.GetComponentInChildren<SeatInteractor>().Interact(default);
        Engine.RunFrames(2);
        // Reopening the seat colours the swatches with the hair colour chosen before.
        Assert.Equal(hair, Named("Color3").GetComponentInChildren<UnityEngine.UI.RawImage>().color);   // the hair swatches chosen then
        InteractionDisplay.overrideActionText = null;                    // static, left "" after accepting (the tank's SpawnPlayerAction clears it)
    }

    /// <summary>
    /// Every IMGUI label currently shown, joined with single spaces, so one Contains check can span
    /// several controls.
    /// </summary>
    static string Gui => string.Join(" ", GUI.shown);
    /// <summary>
    /// nth picks among controls that share a label, counting from zero in the order they are shown.
    /// </summary>
    static void GuiClick(string label, int nth = 0) { GUI.Click(label, nth); Engine.RunFrames(2); }

    [Fact]
    public void J62_TheDebugMenuOpensWithItsKeyAndItsSectionsWork()
    {
        GameRun.Host();
        Engine.RunFrames(100);
        // Before the handover the printed body has no owner, so SetHP leaves its hp at 10.
        var printing = GameRun.Find<Health>();                           // the body in the printer: no one's yet
        printing.SetHP(4);
        Assert.Equal(10, printing.hp.Value);                             // only its owner sets its hp
        Engine.RunFrames(580);
        var body = PControllerManager.me;
        var health = body.GetComponent<Health>();
        Tap("DebugMenu");
        Assert.True(DebugMenu.ShowDebugMenu);
        Assert.StartsWith("# Debug Menu Teleport To", Gui);
        Assert.Contains("LTM.activeLevelId: 1", Gui);
        // The menu prints Time.time exactly as the same frame's value.
        Assert.Contains($"Time.time={Time.time}", Gui);
        var spot = DebugTPTarget.targets[0];
        GuiClick("Spot: " + spot.name);
        Assert.True((spot.transform.position - body.transform.position).magnitude < 0.5f);
        GuiClick("Damage");
        Assert.Equal(9, health.hp.Value);
        // Type with no index writes to the first text field, which is Set hp; the index 1 used
        // below selects the item id field.
        GUI.Type("4");                                                   // the "Set hp" field
        Engine.RunFrames(2);
        GuiClick("Set");
        Assert.Equal(4, health.hp.Value);
        GuiClick("Heal");
        Assert.Equal(10, health.hp.Value);
        var hotbar = P_PlayerInvController.me.hotbar.container;
        int Batteries() => Enumerable.Range(0, hotbar.Count).Count(i => hotbar[i]?.id == Scenes.Battery);
        int before = Batteries();
        GUI.Type("1", 1);                                                // the item id field: its button names the item
        Engine.RunFrames(2);
        GuiClick("Battery");
        Assert.Equal(before + 1, Batteries());
        // Each section row has its own "<" and ">" pair, so ">" with index 1 steps within the
        // section and plain ">" moves to the next section.
        Assert.Contains("[<] 0: Containers [>] [<] cId=0 [>]", Gui);
        GuiClick(">", 1);
        Assert.Contains("cont.Count=", Gui);                             // the next container's slots
        GuiClick(">");
        Assert.Contains("1: Sub", Gui);
        Assert.Contains("subId=0", Gui);
        GuiClick(">", 1);
        Assert.Contains($"subId={SubBehaviour.PlayerSub.id.Value} Player sub", Gui);
        Assert.Contains("Water tick:", Gui);
        GuiClick(">");
        Assert.Contains("2: Catfish music", Gui);
        Assert.Contains("  CatfishMusic   BossMusic [P] vol:", Gui);     // loaded a second after enable
        GuiClick("P");                                                   // plays the first source
        var music = GameRun.Find<CatfishBehavior>().goMusic.GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Contains("P CatfishMusic", Gui);
        // Slide moves the shown slider; the value is also saved under a per-source settings key.
        GUI.Slide(0.5f);                                                 // its volume slider, kept in the settings
        Engine.RunFrames(2);
        Assert.Equal(0.5f, music.volume);
        Assert.Equal(0.5f, SettingsManager.Get("debug_catfish_CatfishMusic_volume", 1f));
        GuiClick("Die");
        Assert.Equal(0, health.hp.Value);
        Tap("DebugMenu");
        Assert.False(DebugMenu.ShowDebugMenu);
        // Closing the menu leaves no IMGUI labels shown.
        Assert.Empty(GUI.shown);
    }

    [Fact]
    public void J64_MainMenuFishAndGlowWormsPulseWithTheMusic()
    {
        GameRun.Boot();
        var worm = GameRun.Find<GlowWormBehavior>();
        var wormLight = worm.GetComponentInChildren<Light>();
        var fishLight = GameRun.Find<FishBehavior>().GetComponent<Light>();
        // One second in the music is playing, but neither light has started glowing yet.
        Engine.RunFrames(60);                                  // 1 s: before the first beat
        Assert.True(MainMenuSceneStuff.instance.music.isPlaying);
        Assert.Equal(0f, wormLight.range);
        Assert.Equal(0f, fishLight.range);
        // At 135 frames the glow is just past its peak after the 2 s beat; 180 frames later it has
        // faded.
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
        var log = GameRun.Find<HUDLog>();
        for (int i = 1; i <= 25; i++) HUDLog.Log("line " + i);
        Engine.RunFrame();
        var lines = log.text.text.TrimEnd('\n').Split('\n');
        Assert.Equal(20, lines.Length);
        Assert.EndsWith("]: line 6", lines[0]);
        Assert.EndsWith("]: line 25", lines[19]);
        Assert.True(log.text.enabled);
        // 61 s later the text is hidden, because each line lasts for one minute.
        Engine.RunFrames(61 * 60);
        Assert.False(log.text.enabled);
    }
}
