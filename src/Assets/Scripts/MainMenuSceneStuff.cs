/*
 * Publishes the most recently enabled instance and its music source, whose playback time drives
 * the fish and glow worm triggers.
 */
using FishNet.Managing;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuSceneStuff : MonoBehaviour
{
    public static MainMenuSceneStuff instance;
    public AudioSource music;

    private void OnEnable()
    {
        instance = this;
    }
}
