// The game's scenes and prefabs, built in code as Unity would load them from the scene and prefab files.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public static void Register()
    {
        SceneManager.RegisterBuilder("MainMenu", BuildMainMenu);
        SceneManager.RegisterBuilder("Game", BuildGame);
    }

    static void BuildMainMenu()
    {
    }

    static void BuildGame()
    {
    }
}
