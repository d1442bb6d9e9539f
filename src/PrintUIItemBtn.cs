using TMPro;
using UnityEngine;
using Button = UnityEngine.UI.Image;

public class PrintUIItemBtn : MonoBehaviour
{
    public Button bg;
    public RectTransform spriteSpot;
    public TMP_Text label;
    public GameObject disabledX;
    public int renderedItemId;
}
