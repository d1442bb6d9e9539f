/*
 * Fires timed effects keyed to the current state on Animator layer 0. Each AnimEffects entry names
 * a state, and the first entry whose name matches the current state is active. When the active
 * entry changes, its effects are re-armed and a timer restarts. Each effect then fires once as
 * soon as its time offset has passed: it may emit sparks, play a one-shot clip at its volume, set
 * a light's colour and intensity, and set a renderer's material colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationEffects : MonoBehaviour
{
    [System.Serializable]
    public class Effect
    {
        public float time;
        public float clipVolume;
        public AudioClip clip;
        public SparkEmitter emitter;
        public int sparkCount;
        public Light light;
        public Color setColor;
        public float setStrength;
        /// <summary>
        /// Cleared whenever its entry becomes active and set when the effect fires, limiting it to
        /// once per activation.
        /// </summary>
        [HideInInspector]
        public bool triggered;
        public Renderer renderer;
        public Color setRendererColor;
    }

    [System.Serializable]
    public class AnimEffects
    {
        public string stateName;
        public List<Effect> effects;
    }

    public List<AnimEffects> animEffects;
    Animator animator;
    AudioSource audioSource;

    void OnEnable()
    {
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
    }

    int lastActiveAnimIndex = -1;
    float animIndexChangeTime;

    void Update()
    {
        var state = animator.GetCurrentAnimatorStateInfo(0);
        int activeAnimIndex = -1;
        for (int i = 0; i < animEffects.Count; i++)
        {
            if (state.IsName(animEffects[i].stateName))
            {
                activeAnimIndex = i;
                break;
            }
        }

        // Timing follows changes of the matched entry. A state that loops, or goes straight back
        // to a state with the same entry, does not re-arm its effects.
        if (activeAnimIndex != lastActiveAnimIndex) //change detect
        {
            if (activeAnimIndex >= 0)
                foreach (var ef in animEffects[activeAnimIndex].effects)
                    ef.triggered = false;

            animIndexChangeTime = Time.time;
            lastActiveAnimIndex = activeAnimIndex;
        }

        //fire events
        if (activeAnimIndex >= 0)
            foreach (var ef in animEffects[activeAnimIndex].effects)
                if (!ef.triggered && Time.time - animIndexChangeTime >= ef.time)
                {
                    ef.triggered = true;

                    if (ef.emitter != null) ef.emitter.Emit(ef.sparkCount);
                    if (ef.clip != null) audioSource.PlayOneShot(ef.clip, ef.clipVolume);
                    if (ef.light != null)
                    {
                        ef.light.color = ef.setColor;
                        ef.light.intensity = ef.setStrength;
                    }
                    if (ef.renderer != null)
                    {
                        // Reading Renderer.material gives this renderer its own material instance,
                        // so the colour change doesn't touch other renderers sharing the asset.
                        ef.renderer.material.color = ef.setRendererColor;
                    }
                }
    }
}
