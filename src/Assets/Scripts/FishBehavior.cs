/*
 * Moves a fish back and forth along X between turnaround points swimDist either side of xOffset,
 * with a two-second eased U-turn, and feeds a per-fish wiggle time to its shader. Fish with
 * trigger times get an added Light. It flares each time the main menu music passes a trigger,
 * rising over the first 0.2 seconds and fading over the rest of four seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class FishBehavior : MonoBehaviour
{
    public List<float> triggerTimes;
    public float swimDist = 25;
    public Color lightColor;
    public Color lightTriggerColor;
    public float lightTriggerRange;
    public float lightRange;
    public bool goingRight;
    public float xOffset;

    public float baseSpeed = 5f;
    float turnAroundStartTime;
    public float boostTime;

    public float wiggleT;

    Material mat;
    Light sublight;

    bool everActivated;

    private void OnEnable()
    {
        var r = GetComponentInChildren<Renderer>();
        // Each fish gets its own material copy so its _WiggleT doesn't affect other fish, and
        // OnDestroy destroys that copy.
        mat = r.material = Instantiate(r.sharedMaterial);
        goingRight = UnityEngine.Random.Range(0, 2) == 0;
        wiggleT = Random.Range(0f, 100f);
        baseSpeed += Random.Range(-0.2f, 0.2f);
        transform.localScale *= Random.Range(0.5f, 1.5f);
        if (triggerTimes.Count > 0)
        {
            sublight = gameObject.AddComponent<Light>();
        }
    }

    private void OnDestroy()
    {
        Destroy(mat);
    }

    void Update()
    {
        wiggleT += Time.deltaTime;
        // For example, swimDist 25 and xOffset 3 give 28 while going right and -22 while going
        // left.
        var turnAroundX = (goingRight ? 1 : -1) * swimDist + xOffset;
        if (turnAroundStartTime > 0)
        {
            var timeSinceTurnAroundStart = Mathf.Clamp01((Time.time - turnAroundStartTime) / 2);
            // Wiggle runs up to twice as fast mid-turn. The extra factor 1 - (2p - 1)^2 is 0 at p
            // = 0 and p = 1, and 1 at p = 0.5.
            wiggleT += (1 - Mathf.Pow(Mathf.Abs((2 * (timeSinceTurnAroundStart - 0.5f))), 2)) * Time.deltaTime;
            transform.localEulerAngles = Vector3.up * (goingRight ? -90 + 180 * timeSinceTurnAroundStart : 90 + 180 * timeSinceTurnAroundStart);
            // goingRight has already flipped, so the factor (2p - 1) gives full speed in the old
            // direction at p = 0, zero at p = 0.5 and full speed in the new direction at p = 1.
            // The forward z term adds a sideways arc.
            transform.position += Vector3.right * Time.deltaTime * baseSpeed * (timeSinceTurnAroundStart * 2 - 1) * (goingRight ? 1 : -1) 
                                  + new Vector3(0, 0, transform.forward.z) * Time.deltaTime * baseSpeed;
            // Clamp01 makes exactly 1 reachable, which ends the turn.
            if (timeSinceTurnAroundStart == 1)
            {
                turnAroundStartTime = 0;
            }
        }
        else
        {
            transform.position += Vector3.right * Time.deltaTime * baseSpeed * (goingRight ? 1 : -1);
            transform.localEulerAngles = Vector3.up * (goingRight ? 90 : -90);
            // Passing the turnaround point flips direction at once and starts the timed turn in
            // the branch above.
            if ((turnAroundX > 0 && transform.localPosition.x > turnAroundX) || (turnAroundX < 0 && transform.localPosition.x < turnAroundX))
            {
                turnAroundStartTime = Time.time;
                goingRight = !goingRight;
            }
        }
        mat.SetFloat("_WiggleT", wiggleT);

        var glowT = 0f;
        foreach (var triggerTime in triggerTimes)
        {
            // Each trigger gives 0 before its time, 1 at its time, and falls to 0 four seconds
            // later. The strongest trigger wins.
            var triggerGlowT = MainMenuSceneStuff.instance.music.time < triggerTime ? 0 : Mathf.Clamp01(1 - (MainMenuSceneStuff.instance.music.time - triggerTime) / 4);
            glowT = Mathf.Max(glowT, triggerGlowT);
        }
        var attackTime = 0.05f;
        if (glowT > 0)
        {
            // The attack reshapes the ramp. Above 0.95 (the first 0.2 s), glow rises from 0 to 1.
            // Below that it is scaled by 1/0.95, so 0.95 maps to 1 and the curve stays continuous.
            if (glowT > 1 - attackTime)
            {
                glowT = (1 - glowT) / attackTime;
            }
            else
            {
                glowT /= (1 - attackTime);
            }
            everActivated = true;
        }

        if (sublight != null)
        {
            // Range stays 0 until the first trigger, so the light has no effect before then.
            if (!everActivated)
            {
                sublight.range = 0f;
            }
            else
            {
                sublight.color = Color.Lerp(lightColor, lightTriggerColor, glowT);
                sublight.range = lightRange + (lightTriggerRange - lightRange) * glowT;
                sublight.intensity = 0.2f + 0.5f * glowT;
            }
        }
    }
}
