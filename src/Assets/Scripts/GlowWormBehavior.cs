/*
 * Makes a worm face the main camera, drives its shader wiggle, and brightens its child Light after
 * each trigger time in the main menu music. Glow for a trigger rises over the first attackTime
 * fraction of glowDuration and decays over the rest, then it is squared. At full glow, wiggle runs
 * 11 times faster.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlowWormBehavior : MonoBehaviour
{
    public List<float> triggerTimes;
    float wiggleT;
    Light sublight;
    Material mat;

    public float glowDuration = 5;
    public Color glowColor = Color.green;
    public float glowStrength = 2;
    public float glowRange = 6;
    public float attackTime = 0.05f;
    
    // for DEBUG display
    public float debug_glowT;
    public float debug_wiggleT;

    bool everActivated;

    Color ogColor;
    float ogStrength;
    float ogRange;
    
    private void OnEnable()
    {
        var r = GetComponentInChildren<Renderer>();
        // The copy is made only once, so re-enabling keeps the same material. OnDestroy destroys
        // it.
        if (mat == null)
            r.material = mat = Instantiate(r.sharedMaterial);
        sublight = GetComponentInChildren<Light>();
        // The light's starting color, intensity and range are the resting values that the glow
        // lerps away from.
        ogColor = sublight.color;
        ogStrength = sublight.intensity;
        ogRange = sublight.range;
        wiggleT = Random.Range(0, 100);
    }

    private void OnDestroy()
    {
        Destroy(mat);
    }

    private void Update()
    {
        var t = 0f;
        foreach (var triggerTime in triggerTimes)
        {
            var t2 = MainMenuSceneStuff.instance.music.time < triggerTime ? 0 : Mathf.Clamp01(1 - (MainMenuSceneStuff.instance.music.time - triggerTime) / glowDuration);
            t = Mathf.Max(t, t2);
        }
        if (t > 0)
        {
            if (t > 1 - attackTime)
            {
                t = (1 - t) / attackTime;
            }
            else
            {
                t /= (1 - attackTime);
            }
            everActivated = true;
        }
        // Squaring softens low glow, e.g. 0.5 becomes 0.25.
        t = Mathf.Pow(t, 2);
        debug_glowT = t;
        
        wiggleT += Time.deltaTime * (1 + t * 10);
        debug_wiggleT = wiggleT;
        mat.SetFloat("_WiggleT", wiggleT);
        
        // Range stays 0 until the first trigger has fired.
        if (!everActivated)
        {
            sublight.range = 0;
        }
        else
        {
            sublight.color = Color.Lerp(ogColor, glowColor, t);
            sublight.intensity = ogStrength + (glowStrength - ogStrength) * t;
            sublight.range = ogRange + (glowRange - ogRange) * t;
        }
        
        transform.LookAt(Camera.main.transform);
    }
}
