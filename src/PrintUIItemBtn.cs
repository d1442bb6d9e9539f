/*
 * References for one item button in the print menu, plus the item id it currently previews.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrintUIItemBtn : MonoBehaviour
{
    public Image bg;
    public RectTransform spriteSpot;
    public TMP_Text label;
    public GameObject disabledX;
    public int renderedItemId;
}
