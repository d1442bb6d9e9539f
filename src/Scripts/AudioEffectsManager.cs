/*
 * Muffles audio underwater. Awake creates any unassigned low-pass or reverb filter, disabled, and
 * Update enables them wherever SubBehaviour.AnyAirAt reports no air at this position.
 */
using UnityEngine;

public class AudioEffectsManager : MonoBehaviour
{
    public bool lowPassInWater = true;
    public bool reverbInWater = true;
    public AudioLowPassFilter lpf;
    public AudioReverbFilter reverb;

    void Awake()
    {
        if (lpf == null)
        {
            lpf = gameObject.AddComponent<AudioLowPassFilter>();
            lpf.cutoffFrequency = 1000f;
            lpf.enabled = false;
        }

        if (reverb == null)
        {
            reverb = gameObject.AddComponent<AudioReverbFilter>();
            reverb.reverbPreset = AudioReverbPreset.Underwater;
            reverb.enabled = false;
        }
    }

    void Update()
    {
        bool inWater = !SubBehaviour.AnyAirAt(transform.position);

        if (inWater)
        {
            if (lowPassInWater) lpf.enabled = true;
            if (reverbInWater) reverb.enabled = true;
        }
        else
        {
            // Out of water both filters go off whatever the flags say; the flags only gate turning
            // them on.
            lpf.enabled = false;
            reverb.enabled = false;
        }
    }
}
