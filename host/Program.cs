// The start: stand-in for the Unity player executable. Builds the scenes in code, runs frames, reads typed commands.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.Register();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"[scene {scene.name} loaded]");
        SceneManager.LoadScene("MainMenu");
        var console = new HostConsole(Console.Out);
        Engine.RunFrame();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (!console.Execute(line)) break;
        }
        return 0;
    }
}
