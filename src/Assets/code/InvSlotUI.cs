/*
 * Visual state for one inventory slot: the item sprite, count, durability bar, hotkey label, hand
 * overlay and outlines. HotbarUI fills the fields and calls UpdateHovered once per frame, and that
 * call also advances the selection animation, so a slot nobody updates stops animating.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using Unity.VisualScripting;

public class InvSlotUI : MonoBehaviour
{
    public int hotbarIx;

    public int displayedId = 0;
    public int displayedCount = 0;
    public TMP_Text hotkeyTxt;
    public RectTransform content;
    public Image bg;
    public Image itemSprite;
    public Image restrictionSprite;
    public Image handOverlay;
    public List<Image> outlines;
    /// <summary>
    /// Each outline's alpha is captured on enable, so hover brightening is always added to the
    /// original value rather than compounding.
    /// </summary>
    private List<float> outlineStartingAlpha;
    public RawImage durability;
    public RawImage durabilityBG;
    public TMP_Text countText;

    public bool selected = false;
    public bool showCell = true;
    private float selectedT = 0;
    
    public float hoveredT = 0;
    private void OnEnable()
    {
        outlineStartingAlpha = new List<float>();
        foreach (var comp in outlines)
        {
            outlineStartingAlpha.Add(comp.color.a);
        }
    }

    public void UpdateHovered(bool hovered)
    {
        // Animate selected %
        selectedT = Mathf.Clamp01(selectedT + Time.deltaTime * 10 * (selected ? 1 : -1));
        // Selection eases in over 0.1 s and raises the content by up to 16 units.
        content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, selectedT * 16, content.sizeDelta.y);
        // Animate hovered %
        float s = 5;
        hoveredT = Mathf.Clamp01(hoveredT + Time.deltaTime * (hovered?1:-1) * s);
        bg.enabled = showCell;
        for (int i = 0; i < outlines.Count; i++)
        {
            var comp = outlines[i];
            comp.enabled = showCell;
            // Hover adds up to 1 to each outline's starting alpha, clamped to 1, over 0.2 s.
            comp.color = new Color(comp.color.r, comp.color.g, comp.color.b, Mathf.Clamp01(outlineStartingAlpha[i] + hoveredT));
        }
    }
}
