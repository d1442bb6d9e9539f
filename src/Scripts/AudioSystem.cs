/*
 * Keeps the most recently enabled instance as a static singleton that holds the audio mixer and
 * survives scene loads.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Audio;

public class AudioSystem : MonoBehaviour
{
    public static AudioSystem instance;
    public AudioMixer mixer;

    void OnEnable()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
