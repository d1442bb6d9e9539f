/*
 * Wires the plus and minus menu buttons to scale mouse sensitivity by 1.1 or its reciprocal. The
 * result is clamped to the range 0.0001 to 1, saved and displayed.
 */
using FishNet;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EscapeMenuMouseSense : MonoBehaviour
{
    public static EscapeMenuMouseSense instance;
    public EscapeMenuButtonBehavior btnMinus;
    public EscapeMenuButtonBehavior btnPlus;
    public TMP_Text senseText;
    bool initialized;

    public static float Sense
    {
        get
        {
            // A value of -1 means the setting isn't loaded yet. The saved value, defaulting to
            // 0.1, is then read once and clamped.
            if (sense == -1)
            {
                sense = SettingsManager.Get<float>("mouse_sensitivity", 1f * .1f);
                sense = Mathf.Clamp(sense, 0.0001f, 1f);
            }
            return sense;
        }
    }
    static float sense = -1;

    void OnEnable()
    {
        if (!initialized)
        {
            initialized = true;
            btnPlus.onClick = new UnityAction(() => Multiply(1.1f));
            btnMinus.onClick = new UnityAction(() => Multiply(0.9090909f));


            // Displays sense × 100 with one decimal, so 0.1234 shows as 12.3.
            senseText.text = (Mathf.RoundToInt(EscapeMenuMouseSense.Sense * 1000f) / 10f).ToString();
        }
    }

    void Multiply(float val)
    {
        // The Sense read in OnEnable has already loaded the value, so the -1 marker isn't what
        // gets scaled here.
        sense = Mathf.Clamp(sense * val, 0.0001f, 1f);
        SettingsManager.Set("mouse_sensitivity", sense);
        
        senseText.text = (Mathf.RoundToInt(sense * 1000f) / 10f).ToString();
    }
}
