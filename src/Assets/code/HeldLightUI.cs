/*
 * Shows a light icon and label only while some equipment item's definition carries ItemLightData,
 * and swaps the icon between lit and unlit textures based on the local player's toggle-light
 * component.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

public class HeldLightUI : MonoBehaviour
{
    public RawImage lightImg;
    public TMP_Text txt;

    public Texture texUnlit; 
    public Texture texLit;

    InputAction actionToggleLight;
    /// <summary>
    /// Starting at true means the first frame with no light equipped registers as a change and
    /// hides both elements.
    /// </summary>
    private bool lastLightEquipped = true;

    private void OnEnable()
    {
        actionToggleLight = InputSystem.actions.FindAction("ToggleLight");
    }

    private void Update()
    {
        var invCon = P_PlayerInvController.me;
        var lightEquipped = false;
        if (invCon != null)
        {
            for (int i = 0; i < invCon.equipment.Count; i++)
            {
                if (invCon.equipment[i]?.def?.Get<ItemLightData>() != null)
                    lightEquipped = true;
            }
        }

        if (lightEquipped != lastLightEquipped)
        {
            lastLightEquipped = lightEquipped;
            txt.enabled = lightEquipped;
            lightImg.enabled = lightEquipped;
        }

        // A missing controller or toggle component counts as unlit.
        bool lit = PControllerManager.me?.GetComponent<PController_ToggleLight>()?.LightsLit ?? false;
        lightImg.texture = lit ? texLit : texUnlit;
    }
}
