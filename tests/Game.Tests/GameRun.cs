using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

// Starts the game as host/ does (its scene builders), in a fresh settings folder, and drives it like a player.
static class GameRun
{
    public static void Boot()
    {
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "SubGameTests", Path.GetRandomFileName());
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        Engine.RunFrame();
    }

    // Boots, clicks Host, and waits until the "Game" scene runs.
    public static void Host()
    {
        Boot();
        Click("Host");
        Engine.RunFrames(20);
    }

    // Clicks an on-screen button (or IMGUI label) and waits out its press animation.
    public static void Click(string name, int frames = 15)
    {
        HostConsole.Click(name);
        Engine.RunFrames(frames);
    }

    // The active component of a type (the first of that name, if one is given).
    public static T Find<T>(string name = null) where T : Component =>
        Object.FindObjectsByType<T>(FindObjectsSortMode.None).First(c => name == null || c.name == name);

    public static InputAction Key(string name) => InputSystem.actions.FindAction(name);

    // Presses an action for one frame, lets it go, and runs a few frames.
    public static void Tap(string action, int frames = 3)
    {
        Key(action).Press();
        Engine.RunFrame();
        Key(action).Release();
        Engine.RunFrames(frames);
    }

    // Sets a value action (Look, Move, ...) for a number of frames, then back to nothing.
    public static void Hold(string action, float x, float y, int frames = 1)
    {
        Key(action).SetValue(new Vector2(x, y));
        Engine.RunFrames(frames);
        Key(action).SetValue(Vector2.zero);
    }

    public static void Point(Vector2 at, int frames = 2)
    {
        Mouse.current.MoveTo(at);
        Engine.RunFrames(frames);
    }

    // Where a world point shows on screen (the main camera's projection).
    public static Vector2 OnScreen(Vector3 world)
    {
        var cam = Camera.main;
        var l = cam.transform.InverseTransformPoint(world);
        float t = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        return new Vector2((l.x / l.z / (t * cam.aspect) + 1) * 0.5f * cam.pixelWidth, (l.y / l.z / t + 1) * 0.5f * cam.pixelHeight);
    }
}
