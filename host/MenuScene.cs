// The menus, settings, levels, music and debug parts of the scenes: the escape menu, the on-screen log, the main menu's
// fish and glow worms.
using System.Collections.Generic;
using TMPro;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class Scenes
{
    // The game's audio mixer (an asset) and its music group, whose exposed volume is "volume_music".
    static AudioMixerGroup musicGroup;

    static partial void MenuPrefabs()
    {
        // Made once here and shared by the hub music source in Levels and the volume slider in
        // EscapeMenu, so MenuPrefabs must run before MenuScene.
        musicGroup = new AudioMixerGroup { name = "Music", audioMixer = new AudioMixer { name = "Mixer" } };
    }

    static partial void MenuScene()
    {
        HudLog();
        EscapeMenu();
        Levels();
        // Catfish runs before DebugMenus because it fills catfishAudio, which the catfish music
        // debug section reads.
        Catfish();
        DebugMenus();
        CustomizationBooth();
    }

    // The customization seat on the deck, right of the print spot (its handle at eye height): its seat and camera, a preview body, the crusher,
    // and the screen canvas of Clickable2 buttons (categories, types, colour swatches, Cancel, Apply) shown while seated.
    static void CustomizationBooth()
    {
        var booth = Obj("CustomizationSeat", null, typeof(NetworkObject), typeof(Seat), typeof(CharacterCustomizationSeat));
        // The booth stands at deck height, 3 m to the side and 1 m back from the origin.
        booth.transform.position = new Vector3(3, Deck, -1);
        var seat = booth.GetComponent<Seat>();
        seat.cameraPoint = Obj("CameraPoint", booth.transform, typeof(CameraPoint)).GetComponent<CameraPoint>();
        // The seat camera is 1.6 m up and 1.5 m behind the seat. Its priority of 20 is above the
        // player's head camera (5) and death camera (10).
        seat.cameraPoint.transform.localPosition = new Vector3(0, 1.6f, -1.5f);
        seat.cameraPoint.priority = 20;
        seat.spot = Obj("Spot", booth.transform).transform;
        seat.rightHandSpot = Obj("RightHand", booth.transform).transform;
        seat.leftHandSpot = Obj("LeftHand", booth.transform).transform;
        var chair = Obj("SeatInteractor", booth.transform, typeof(BoxCollider), typeof(SeatInteractor));
        // The clickable handle is 1.5 m up, at eye height for a player standing beside the seat.
        chair.transform.localPosition = new Vector3(0, 1.5f, 0);
        chair.GetComponent<BoxCollider>().isTrigger = true;               // clicked, not bumped into
        chair.GetComponent<SeatInteractor>().seatDisplayText = "Customize";
        chair.GetComponent<SeatInteractor>().seatDisplayTextTaken = "Taken";
        var c = booth.GetComponent<CharacterCustomizationSeat>();
        c.seat = seat;
        c.crusher = Obj("Crusher", booth.transform).transform;
        // The crusher starts 3 m above the seat.
        c.crusher.localPosition = new Vector3(0, 3, 0);
        c.crushSfx1 = c.crusher.gameObject.AddComponent<AudioSource>();
        c.crushSfx2 = c.crusher.gameObject.AddComponent<AudioSource>();
        // Both crush sources share one 2 s clip and do not play until triggered.
        c.crushSfx1.playOnAwake = c.crushSfx2.playOnAwake = false;
        c.crushSfx1.clip = c.crushSfx2.clip = new AudioClip { name = "Crush", length = 2 };
        var preview = Obj("Mannequin", booth.transform, typeof(NetworkObject), typeof(PController_BodyClothesRenderer));
        // The same first eighteen part names as the player character's model, without the dead
        // eyes and the worn suit and helmet.
        foreach (var part in new[] { "beard_01", "beard_02", "dive_suit", "eyebrows", "eyes_01", "eyes_02", "glasses_01", "glasses_02", "hair_01",
            "hair_02", "pants_01", "shorts_01", "shirt_01", "shirt_02", "body_arms", "body_legs", "body_torso", "body_head" })
            Obj(part, preview.transform, typeof(SkinnedMeshRenderer));
        c.bodyClothesRenderer = preview.GetComponent<PController_BodyClothesRenderer>();
        // Each list offers the colours for one category; the six swatch buttons below are the most
        // any list needs.
        c.hairColors = new List<Color> { Color.black, new Color(0.4f, 0.25f, 0.1f), Color.yellow, Color.red };
        c.eyeColors = new List<Color> { Color.blue, Color.green, new Color(0.4f, 0.25f, 0.1f) };
        c.clothesColors = new List<Color> { Color.white, Color.black, Color.red, Color.green, Color.blue, Color.yellow };
        c.skinColors = new List<Color> { new Color(1f, 0.85f, 0.7f), new Color(0.8f, 0.6f, 0.45f), new Color(0.55f, 0.4f, 0.3f), new Color(0.3f, 0.2f, 0.15f) };

        var canvas = ScreenCanvas("CustomizationCanvas", 5);
        c.canvas = canvas.gameObject;
        // Each button is a 160 × 60 image with a Clickable2, and its label is centred at the same
        // point.
        Clickable2 B(string name, float x, float y)
        {
            var b = Rect(name, canvas, new Vector2(x, y), new Vector2(160, 60), typeof(Image), typeof(Clickable2)).GetComponent<Clickable2>();
            b.colorClicked = Color.white;
            Text("label", b.transform, new Vector2(x, y), name);
            return b;
        }
        // Category buttons form a column at x 200, 80 px apart, from 900 down to 420.
        c.catBeard = B("Beard", 200, 900); c.catEyes = B("Eyes", 200, 820); c.catGlasses = B("Glasses", 200, 740); c.catShirt = B("Shirt", 200, 660);
        c.catPants = B("Pants", 200, 580); c.catSkin = B("Skin", 200, 500); c.catHair = B("Hair", 200, 420);
        c.type1 = B("Type1", 500, 900); c.type2 = B("Type2", 700, 900); c.type3 = B("Type3", 900, 900);
        var colors = new Clickable2[6];
        for (int i = 0; i < 6; i++)
        {
            // Three swatches per row at x 500, 700 and 900, in rows at y 780 and 700. For example,
            // i = 4 gives x 700 and y 700.
            colors[i] = B("Color" + (i + 1), 500 + 200 * (i % 3), 780 - 80 * (i / 3));
            // The swatch patch is a 40 × 40 RawImage placed at its button's own position.
            Rect("swatch", colors[i].transform, colors[i].transform.position, new Vector2(40, 40), typeof(RawImage));
        }
        c.color1 = colors[0]; c.color2 = colors[1]; c.color3 = colors[2]; c.color4 = colors[3]; c.color5 = colors[4]; c.color6 = colors[5];
        c.cancel = B("Cancel", 1500, 150); c.apply = B("Apply", 1720, 150);
        // The canvas starts inactive and is shown only while the seat is in use.
        canvas.gameObject.SetActive(false);
    }

    // The hub's level marker lies below the seabed shelf (top y -3, 60 m square; the sub rests on it at y -1): the dive is
    // taking the sub off the shelf and down past it. The catfish level (id 2, the one LevelTransitionManager goes to)
    // starts the sub beside the shelf, deeper down.
    public const float LevelMarkerY = -4;

    static void Levels()
    {
        // Sort value 30 puts the fade above the HUD (5) and interaction (6) canvases, so a fade
        // covers them.
        var fade = ScreenCanvas("FadeCanvas", 30);
        Rect("ScreenFade", fade, ScreenSize / 2, ScreenSize, typeof(RawImage), typeof(ScreenFadeToBlack));
        var ltm = Obj("LevelTransitionManager", null, typeof(NetworkObject), typeof(LevelTransitionManager)).GetComponent<LevelTransitionManager>();
        // The marker is a child of the manager but is placed in world space at y = LevelMarkerY.
        ltm.top = Obj("LevelMarker", ltm.transform).transform;
        ltm.top.position = new Vector3(0, LevelMarkerY, 0);
        // Ids 1 and 2 tell the hub and catfish levels apart; the transition manager is the one
        // that goes to level 2.
        Obj("HubLevel", null, typeof(NetworkObject), typeof(HubLevelBehaviour)).GetComponent<HubLevelBehaviour>().id = 1;
        var catfish = Obj("CatfishLevel", null, typeof(NetworkObject), typeof(CatfishLevelBehaviour)).GetComponent<CatfishLevelBehaviour>();
        catfish.id = 2;
        catfish.levelStartPos = Obj("LevelStart", catfish.transform).transform;
        // The sub starts 20 m down and 60 m along -z, 30 m short of the catfish at z -90.
        catfish.levelStartPos.position = new Vector3(0, -20, -60);
        var hubMusic = Obj("HubMusic", null, typeof(AudioSource), typeof(HubMusic)).GetComponent<AudioSource>();
        hubMusic.playOnAwake = false;
        hubMusic.clip = new AudioClip { name = "HubMusic", length = 60 };
        // Routing through the music group lets the escape menu's music slider change the hub music
        // volume.
        hubMusic.outputAudioMixerGroup = musicGroup;
    }

    // The catfish show: its animator, lights, laser markers, particle systems, sounds and music (played in level 2).
    static void Catfish()
    {
        var go = Obj("Catfish", null, typeof(NetworkObject), typeof(CatfishBehavior), typeof(Animator));
        go.transform.position = new Vector3(0, -20, -90);
        var c = go.GetComponent<CatfishBehavior>();
        c.clipMusic = new AudioClip { name = "CatfishMusic", length = 4 };
        c.catfishAnimator = go.GetComponent<Animator>();
        c.catfishLightA = Obj("LightA", go.transform, typeof(Light)).GetComponent<Light>();
        c.catfishLightB = Obj("LightB", go.transform, typeof(Light)).GetComponent<Light>();
        c.catfishLaserLight = Obj("LaserLight", go.transform, typeof(Light)).GetComponent<Light>();
        c.catfishLaserLightMarkerStart = Obj("LaserStart", go.transform).transform;
        c.catfishLaserLightMarkerEnd = Obj("LaserEnd", go.transform).transform;
        c.catfishLaserLightMarkerEnd.localPosition = new Vector3(0, 0, 20);
        // The names array order sets which particle system goes to which field below: index 0 is
        // BreathInA, and so on up to 6 for DebrisB.
        var particles = new TwoLayerParticleSystem[7];
        string[] names = { "BreathInA", "BreathInB", "Laser", "LaserDecorationA", "LaserDecorationB", "DebrisA", "DebrisB" };
        for (int i = 0; i < 7; i++)
        {
            particles[i] = Obj(names[i], go.transform, typeof(TwoLayerParticleSystem)).GetComponent<TwoLayerParticleSystem>();
            particles[i].material = new Material { name = "TwoLayerParticle" };
            particles[i].mesh = new Mesh();
            // Every system starts with the same settings: 20 particles per second for 2 s.
            particles[i].particlesPerSecond = 20;
            particles[i].duration = 2;
        }
        c.particleBreathInA = particles[0]; c.particleBreathInB = particles[1]; c.particleLaser = particles[2];
        c.particleLaserDecorationA = particles[3]; c.particleLaserDecorationB = particles[4];
        c.particleDebrisA = particles[5]; c.particleDebrisB = particles[6];
        AudioSource Sound(string name, GameObject on = null)
        {
            // With an object given, the source is added to that object; otherwise a new child
            // named after the sound is made. Each source gets a placeholder 3 s clip that callers
            // may replace.
            var a = (on ?? Obj(name, go.transform)).AddComponent<AudioSource>();
            a.playOnAwake = false;
            a.clip = new AudioClip { name = name, length = 3 };
            return a;
        }
        c.audioSourceSuck = Sound("Suck"); c.audioSourceLaser = Sound("LaserSound"); c.audioSourceRumble = Sound("Rumble");
        c.audioSourceRocksFall = Sound("RocksFall"); c.audioSourceAlarmA = Sound("AlarmA"); c.audioSourceAlarmB = Sound("AlarmB");
        c.goMusic = Obj("Music", go.transform);
        // The catfish music source plays the 4 s clip also stored in clipMusic rather than its
        // placeholder.
        Sound("CatfishMusic", c.goMusic).clip = c.clipMusic;
        c.goBossMusic = Obj("BossMusic", go.transform);
        Sound("BossMusic", c.goBossMusic).clip = new AudioClip { name = "BossMusic", length = 30 };
        // The two music objects are handed to the debug menu through catfishAudio.
        catfishAudio = new List<GameObject> { c.goMusic, c.goBossMusic };
    }

    /// <summary>
    /// Set by Catfish and read by DebugMenus; if DebugMenus ran first, the music section would get
    /// null.
    /// </summary>
    static List<GameObject> catfishAudio;

    // The debug menu (its key: the "DebugMenu" action) and its custom sections: containers, sub, catfish music.
    static void DebugMenus()
    {
        var go = Obj("DebugMenu", null, typeof(DebugMenu));
        // sectionName is set through CustomDebugSection, the type these sections are fetched as.
        Obj("ContainersSection", go.transform, typeof(ContainerManagerDebugMenu)).GetComponent<CustomDebugSection>().sectionName = "Containers";
        Obj("SubSection", go.transform, typeof(SubDebugBehaviour)).GetComponent<CustomDebugSection>().sectionName = "Sub";
        var music = Obj("CatfishMusicSection", go.transform, typeof(CatfishMusicDebugMenu)).GetComponent<CatfishMusicDebugMenu>();
        music.sectionName = "Catfish music";
        music.allAudioObjs = catfishAudio;
    }

    // The escape menu: 3-D buttons 1.5 m in front of the camera when opened, seen and clicked through the menu camera,
    // which rides on the Main Camera. With the Main Camera's 60 degree view a menu point (x, y) is at screen pixel
    // (960 + 623.5 x, 540 + 623.5 y): Resume (960, 727), Settings (960, 602), Leave (960, 478), Quit (960, 353);
    // settings page: sensitivity - (804, 665) and + (1116, 665), the volume slider from (773, 540) to (1147, 540), Back (960, 353).
    static void EscapeMenu()
    {
        var root = Obj("EscapeMenu", null, typeof(DiegeticEscapeMenu));
        var menu = root.GetComponent<DiegeticEscapeMenu>();
        // The menu camera is a child of the game camera, so it follows its view. It stays inactive
        // until the menu opens.
        menu.menuCamera = Obj("MenuCamera", gameCamera, typeof(Camera)).GetComponent<Camera>();
        menu.menuCamera.gameObject.SetActive(false);
        var dark = Obj("DarkBG", root.transform, typeof(MeshRenderer), typeof(MainMenuDarkBG));
        // The dark background is a thin 10 × 10 sheet 0.5 m behind the buttons.
        dark.transform.localPosition = new Vector3(0, 0, 0.5f);
        dark.transform.localScale = new Vector3(10, 10, 0.01f);
        menu.contentShared = Obj("contentShared", root.transform);
        Text3D("title", menu.contentShared.transform, new Vector3(0, 0.45f, 0), "Paused");
        menu.contentMain = Obj("contentMain", root.transform);
        // Buttons are 0.2 m apart, from y 0.3 down to -0.3. The type number passed with each is
        // stored on its EscapeMenuButtonBehavior.
        MenuButton("Resume", menu.contentMain.transform, 1, new Vector3(0, 0.3f, 0));
        MenuButton("Settings", menu.contentMain.transform, 2, new Vector3(0, 0.1f, 0));
        MenuButton("Leave", menu.contentMain.transform, 4, new Vector3(0, -0.1f, 0));
        MenuButton("Quit", menu.contentMain.transform, 5, new Vector3(0, -0.3f, 0));
        menu.contentSettings = Obj("contentSettings", root.transform);
        var sense = Obj("MouseSensitivity", menu.contentSettings.transform, typeof(EscapeMenuMouseSense)).GetComponent<EscapeMenuMouseSense>();
        // The minus and plus buttons are 0.1 wide and type 0, 0.25 m either side of the
        // sensitivity text.
        sense.btnMinus = MenuButton("SenseMinus", sense.transform, 0, new Vector3(-0.25f, 0.2f, 0), 0.1f);
        sense.btnPlus = MenuButton("SensePlus", sense.transform, 0, new Vector3(0.25f, 0.2f, 0), 0.1f);
        sense.senseText = Text3D("SenseText", sense.transform, new Vector3(0, 0.2f, 0));
        var slider = Obj("MusicVolume", menu.contentSettings.transform, typeof(MeshRenderer), typeof(BoxCollider), typeof(EscapeMenuDraggable));
        // The slider is a 0.6 × 0.06 bar, a trigger so it can be pressed and dragged.
        slider.transform.localScale = new Vector3(0.6f, 0.06f, 0.02f);
        slider.GetComponent<BoxCollider>().isTrigger = true;
        var drag = slider.GetComponent<EscapeMenuDraggable>();
        drag.handle = Obj("handle", slider.transform, typeof(MeshRenderer));
        drag.volumeMixerGroup = musicGroup;
        // The key must match the mixer's exposed music volume name.
        drag.volumeKey = "volume_music";
        drag.defaultVolume = 1;
        MenuButton("Back", menu.contentSettings.transform, 6, new Vector3(0, -0.3f, 0));
    }

    /// <summary>
    /// Builds a thin 0.12-high trigger box, width 0.5 by default, with its name as a centred 3-D
    /// label.
    /// </summary>
    static EscapeMenuButtonBehavior MenuButton(string name, Transform parent, int type, Vector3 at, float width = 0.5f)
    {
        var go = Obj(name, parent, typeof(MeshRenderer), typeof(BoxCollider), typeof(EscapeMenuButtonBehavior));
        go.transform.localPosition = at;
        go.transform.localScale = new Vector3(width, 0.12f, 0.02f);
        go.GetComponent<BoxCollider>().isTrigger = true;
        Text3D("label", go.transform, Vector3.zero, name);
        var b = go.GetComponent<EscapeMenuButtonBehavior>();
        b.type = type;
        return b;
    }

    /// <summary>
    /// Builds a TextMeshPro child at a local position, with empty text unless some is given.
    /// </summary>
    static TMP_Text Text3D(string name, Transform parent, Vector3 at, string text = "")
    {
        var t = Obj(name, parent, typeof(TextMeshPro)).GetComponent<TMP_Text>();
        t.transform.localPosition = at;
        t.text = text;
        return t;
    }

    static partial void MainMenuExtras()
    {
        var camera = Obj("Main Camera", null, typeof(Camera));
        // The tag lets Camera.main find this camera in the main menu.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);

        // Each fish and worm gets its own copy of the beat times (2, 6 and 10), so changing one
        // object's list leaves the others alone.
        var beats = new List<float> { 2f, 6f, 10f };
        for (int i = 0; i < 3; i++)
        {
            var fish = Obj("Fish" + i, null, typeof(FishBehavior));
            Obj("body", fish.transform, typeof(MeshRenderer));
            // Fish sit at x -5, 0 and 5, rising 1 m each; the glow worms sit at x -4, 0 and 4, 3 m
            // down and 2 m nearer.
            fish.transform.position = new Vector3(-5 + 5 * i, i, 10);
            var fb = fish.GetComponent<FishBehavior>();
            fb.triggerTimes = new List<float>(beats);
            fb.lightColor = Color.blue;
            fb.lightTriggerColor = Color.cyan;
            // The light range goes from 2 to 8, and its colour from blue to cyan, when a beat
            // triggers.
            fb.lightRange = 2;
            fb.lightTriggerRange = 8;

            var worm = Obj("GlowWorm" + i, null, typeof(GlowWormBehavior));
            Obj("body", worm.transform, typeof(MeshRenderer));
            Obj("light", worm.transform, typeof(Light)).GetComponent<Light>().range = 1;
            worm.transform.position = new Vector3(-4 + 4 * i, -3, 8);
            worm.GetComponent<GlowWormBehavior>().triggerTimes = new List<float>(beats);
        }
    }
}
