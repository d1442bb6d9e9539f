/*
 * Plays the hub music only while level 1 is loaded, starting it at a position worked out from the
 * server time of the last transition, so clients line up in the same cycle of the clip plus 30 s
 * of silence.
 */
using UnityEngine;

public class HubMusic : MonoBehaviour
{
    AudioSource audioSource;

    private void OnEnable()
    {
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!LevelTransitionManager.LevelActive(1))
        {
            if (audioSource.isPlaying) audioSource.Stop();
        }
        else
        {
            if (!audioSource.isPlaying)
            {
                // Synchronize music using the server time.
                float timeSinceLastTransition = Time.time - ServerTimeManager.ToLocalTime(LevelTransitionManager.instance.serverTimeLastTransition);
                float cycleLength = audioSource.clip.length + 30;
                int cycle = Mathf.FloorToInt(timeSinceLastTransition / cycleLength);
                float timeSinceCycle = timeSinceLastTransition - (cycleLength * cycle);
                // A cycle is 15 s of silence, the clip, then 15 s; with a 60 s clip, 100 s after
                // the transition gives cycle 1 at 10 s, minus 15 is -5, so playback waits.
                timeSinceCycle -= 15;
                if (timeSinceCycle >= 0 && timeSinceCycle < audioSource.clip.length)
                {
                    audioSource.Play();
                    audioSource.time = timeSinceCycle;
                    Debug.Log($"hub music starting. timeSinceCycle={timeSinceCycle} cycle={cycle}");
                }
            }
        }
    }
}
