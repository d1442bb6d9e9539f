// The "MainMenu" scene, and the base of the "Game" scene that the session jobs need.
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting.Multipass;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The player body, built by the player area (PlayerPrefabs).
    static GameObject playerPrefab;
    // The Game scene's "Main Camera" (the escape menu's camera rides on it).
    static Transform gameCamera;

    /// <summary>
    /// The network manager carries both the Multipass and FishySteamworks transports on one object.
    /// </summary>
    static void MainMenuScene()
    {
        var network = Obj("NetworkManager", null, typeof(NetworkManager), typeof(Multipass), typeof(FishySteamworks.FishySteamworks));
        Obj("SessionInfo", null, typeof(NetworkObject), typeof(SessionInfo));
        Obj("CursorManager", null, typeof(CursorManager));
        Obj("Stuff", null, typeof(Stuff));
        var sceneStuff = Obj("MainMenuSceneStuff", null, typeof(MainMenuSceneStuff), typeof(AudioSource));
        var music = sceneStuff.GetComponent<AudioSource>();
        // The music is a 120-unit looping clip, handed to MainMenuSceneStuff.
        music.clip = new AudioClip { name = "MainMenuMusic", length = 120f };
        music.loop = true;
        sceneStuff.GetComponent<MainMenuSceneStuff>().music = music;

        // With sorting order 10, the connection overlay draws in front of the menu canvas at 0.
        var overlay = ScreenCanvas("ConnectionCanvas", 10);
        var connection = overlay.gameObject.AddComponent<ConnectionManager>();
        connection.canvas = overlay.GetComponent<Canvas>();
        connection.bg = Rect("bg", overlay, ScreenSize / 2, ScreenSize, typeof(RawImage)).GetComponent<RawImage>();
        connection.bgVignette = Rect("vignette", overlay, ScreenSize / 2, ScreenSize, typeof(Image)).GetComponent<Image>();
        connection.text = Text("message", overlay, new Vector2(960, 600));
        connection.buttonOk = Button("OK", overlay, new Vector2(960, 400), "OK");

        var canvas = ScreenCanvas("MainMenuCanvas", 0);
        var menu = canvas.gameObject.AddComponent<MainMenu>();
        // Two full-screen content rects hold the menu's two pages. Host, Join and Exit are stacked
        // 120 pixels apart at y 700, 580 and 460. Back sits alone near the top of the join page,
        // at y 980.
        menu.contentMain = Rect("contentMain", canvas, ScreenSize / 2, ScreenSize).gameObject;
        menu.contentJoin = Rect("contentJoin", canvas, ScreenSize / 2, ScreenSize).gameObject;
        menu.buttonHost = Button("Host", menu.contentMain.transform, new Vector2(960, 700), "Host");
        menu.buttonJoin = Button("Join", menu.contentMain.transform, new Vector2(960, 580), "Join");
        menu.buttonExit = Button("Exit", menu.contentMain.transform, new Vector2(960, 460), "Exit");
        menu.buttonBack = Button("Back", menu.contentJoin.transform, new Vector2(960, 980), "Back");

        HudLog();
    }

    static void HudLog()
    {
        // The HUD log uses sorting order 20, above both the menu and the connection overlay.
        var canvas = ScreenCanvas("HUDLogCanvas", 20);
        var log = canvas.gameObject.AddComponent<HUDLog>();
        // The 800x360 background centred at (400, 900) covers x 0 to 800 and y 720 to 1080, the
        // top-left corner of the screen.
        log.bg = Rect("bg", canvas, new Vector2(400, 900), new Vector2(800, 360), typeof(RawImage)).GetComponent<RawImage>();
        log.text = Text("text", canvas, new Vector2(400, 900));
    }

    static void GameBase()
    {
        Obj("ServerTimeManager", null, typeof(NetworkObject), typeof(ServerTimeManager));
        Obj("CursorManager", null, typeof(CursorManager));

        var camera = Obj("Main Camera", null, typeof(Camera), typeof(BoxLightReciever), typeof(CameraWaterDetector));
        camera.tag = "MainCamera";
        var detector = camera.GetComponent<CameraWaterDetector>();
        detector.waterFilter = Obj("WaterFilter", camera.transform, typeof(MeshRenderer));
        // The water filter starts inactive.
        detector.waterFilter.SetActive(false);
        camera.AddComponent<CameraMgr>().fogRangeMult = 1;
        // The camera is kept in gameCamera for the escape menu's camera.
        gameCamera = camera.transform;

        var spawner = Obj("PlayerSpawner", null, typeof(NetworkObject), typeof(CameraPoint), typeof(PlayerSpawner));
        // The spawner stands at (0, Deck + 1, -4). Its print spot at local (0, -1, 3) therefore
        // lands at world (0, Deck, -1), the same spot as the printer seat.
        spawner.transform.position = new Vector3(0, Deck + 1, -4);
        var ps = spawner.GetComponent<PlayerSpawner>();
        ps.printSpot = Obj("PrintSpot", spawner.transform).transform;
        ps.printSpot.localPosition = new Vector3(0, -1, 3);
        ps.playerPrefab = playerPrefab;
        PrinterArm(ps);
    }
}
