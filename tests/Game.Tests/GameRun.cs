using System.IO;
using UnityEngine;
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
}
