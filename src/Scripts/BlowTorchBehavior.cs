/*
 * Spawns short-lived flame bubbles at a tip transform and drives two audio sources for a torch
 * held under a PController_Sprayers parent. FixedUpdate polls the parent for the held and firing
 * flags, and Update reads them each frame. Each frame Update ages, moves, recolours and removes
 * bubbles, starts or stops the click and base-loop audio, and spawns a new bubble once fireDelay
 * has passed. Every bubble gets its own copies of its outer and inner materials, and DestroyBubble
 * frees them with the object. OnDisable clears out all live bubbles.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BlowTorchBehavior : MonoBehaviour
{
    /// <summary>
    /// Tuple fields: spawn time, bubble object, its outer material copy, and a unit drift
    /// direction.
    /// </summary>
    public List<(float, GameObject, Material, Vector3)> bubbles = new List<(float, GameObject, Material, Vector3)>();

    public Color startColor;
    public Color endColor;

    public float fireDelay = 0.15f; // minimum delay before making a new bubble

    public float lastFireTime;

    public GameObject firePrefab;
    public Transform tipPos;

    public bool isHeld;
    public bool isFiring;

    /// <summary>
    /// Running counter written into each new bubble's _MeshIx; it is never reset.
    /// </summary>
    public int totalBubbleCount;

    public float bubbleDuration = 1.5f;
    public float bubbleSpeed = 1.5f;

    public AudioSource audioTorchBase;
    /// <summary>
    /// Loop region of the base clip, in seconds; while firing, playback wraps from the end back to
    /// the start.
    /// </summary>
    public float torchBaseTimeLoopStart;
    public float torchBaseTimeLoopEnd;

    public AudioSource audioFireClicks;

    private void OnEnable()
    {
        // Adds the manager only when absent, so re-enabling does not stack copies.
        if (GetComponent<AudioEffectsManager>() == null)
            gameObject.AddComponent<AudioEffectsManager>();
    }
    private void OnDisable()
    {
        foreach (var tuple in bubbles)
        {
            DestroyBubble(tuple.Item2, tuple.Item3);
        }
        bubbles.Clear();
    }

    private void FixedUpdate()
    {
        // Held means some parent carries PController_Sprayers; firing falls back to false when
        // there is none.
        PController_Sprayers sprayers = GetComponentInParent<PController_Sprayers>();
        isHeld = sprayers != null;
        isFiring = sprayers?.IsFiring ?? false;
    }

    private void Update()
    {
        // Iterates backwards so RemoveAt does not shift entries that are still unvisited.
        for (int i = bubbles.Count - 1; i >= 0; --i)
        {
            float t = Mathf.Clamp01((Time.time - bubbles[i].Item1) / bubbleDuration);
            GameObject fire = bubbles[i].Item2;
            // Scale envelope is min(1, 10t, 1.5 - 1.5t) times 0.2. At t = 0.05 it is 0.5 (scale
            // 0.1), it stays flat at 1 from t = 0.1 to t = 1/3, and at t = 0.8 it is 0.3 (scale
            // 0.06).
            fire.transform.localScale = 0.2f * Mathf.Min(1f, (t * 10f), (1.5f - t * 1.5f)) * Vector3.one;
            fire.transform.position += bubbles[i].Item4 * Time.deltaTime * bubbleSpeed;
            bubbles[i].Item3.SetColor("_Color", Color.Lerp(startColor, endColor, t));
            // Clamp01 pins t at exactly 1 once the age reaches bubbleDuration, so this equality is
            // reached.
            if (t == 1)
            {
                DestroyBubble(fire, bubbles[i].Item3);
                bubbles.RemoveAt(i);
            }
        }

        if (isHeld && !audioFireClicks.isPlaying)
        {
            audioFireClicks.Play();
        }
        if (!isHeld && audioFireClicks.isPlaying)
        {
            audioFireClicks.Stop();
        }

        if (isHeld && isFiring)
        {
            // Restarts from zero when stopped or when playback has run more than 0.2 s past the
            // loop end; otherwise it wraps at the loop end.
            if (!audioTorchBase.isPlaying || audioTorchBase.time >= torchBaseTimeLoopEnd + 0.2f)
            {
                audioTorchBase.time = 0;
                audioTorchBase.Play();
            }
            else if (audioTorchBase.time >= torchBaseTimeLoopEnd)
            {
                audioTorchBase.time = torchBaseTimeLoopStart;
            }
        }
        else
        {
            // When not firing, skips any remaining intro. This branch does not wrap, so playback
            // runs on past the loop end.
            if (audioTorchBase.isPlaying && audioTorchBase.time < torchBaseTimeLoopStart)
            {
                audioTorchBase.time = torchBaseTimeLoopStart;
            }
        }

        // Spawn condition as written: held, not firing, and more than fireDelay since the last
        // spawn.
        if (isHeld && !isFiring && Time.time - lastFireTime > fireDelay)
        {
            lastFireTime = Time.time;
            GameObject fire = GameObject.Instantiate(firePrefab);
            fire.transform.position = tipPos.position;
            // Starts at zero scale; the envelope in the loop above grows it.
            fire.transform.localScale = Vector3.zero;
            Renderer rend = fire.GetComponent<Renderer>();
            // Copies the shared material so per-bubble colour and index changes stay on this
            // bubble.
            Material mat = rend.material = GameObject.Instantiate(rend.sharedMaterial);
            mat.SetInt("_MeshIx", totalBubbleCount);
            Renderer innerRend = fire.transform.GetChild(0).GetComponent<Renderer>();
            Material innerMat = innerRend.material = GameObject.Instantiate(innerRend.sharedMaterial);
            // Inner and outer materials get the same index, and only then does the counter
            // advance.
            innerMat.SetInt("_MeshIx", totalBubbleCount++);
            // Mostly upward, jittered by a random offset of up to 0.2, then normalized.
            bubbles.Add((Time.time, fire, mat, (Vector3.up + UnityEngine.Random.insideUnitSphere * 0.2f).normalized));
        }
    }

    // a bubble's two materials are its own copies: they go with it
    private void DestroyBubble(GameObject fire, Material mat)
    {
        // Skips the child material if the object is already gone; the outer copy is still
        // destroyed.
        if (fire != null)
        {
            Destroy(fire.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial);
        }
        Destroy(mat);
        Destroy(fire);
    }
}
