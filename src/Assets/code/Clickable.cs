/*
 * Draws an animated UI button that reacts to the mouse only while the cursor is unlocked and its
 * canvas is the highest-sorted interactive canvas. All instances share two static layer fields:
 * each Update registers its canvas sort order, and LateUpdate rolls this frame's maximum into the
 * value compared against on the next frame. Hovering eases a shared fraction that shifts the
 * content and blends the inner and middle colours. Pressing Select while hovered starts a timed
 * press animation that overshoots, and when the animation completes it invokes onSelect with data.
 */
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class Clickable : MonoBehaviour
{

    public float animationSpeed = 5;

    public Image bgOuter;
    public Image bgMid;
    public Image bgInner;
    public Image bgShadow;

    public TMP_Text text;
    public GameObject content;

    public delegate void OnSelect(object data);
    public OnSelect onSelect;

    public Color primaryColorClicked;
    public Color primaryColorHovered;
    public Color primaryColorDefault;
    public Color secondaryColorClicked;
    public Color secondaryColorHovered;
    public Color secondaryColorDefault;

    public object data;
    private float hoverT;
    private float? clickTime;
    public InputAction selectAction;

    public bool debugLog = false;

    private void OnEnable()
    {
        selectAction = InputSystem.actions.FindAction("Select");
    }

    /// <summary>
    /// Holds the maximum sort order registered so far this frame. LateUpdate resets it to -1, so
    /// the &gt;= 0 check lets only the first LateUpdate of a frame copy the value.
    /// </summary>
    private static int highestKnownCanvasLayer;
    private static int lastHighestKnownCanvasLayer;

    private void LateUpdate()
    {
        if(highestKnownCanvasLayer >= 0)
        {
            lastHighestKnownCanvasLayer = highestKnownCanvasLayer;
            highestKnownCanvasLayer = -1;
        }
    }

    /// <summary>
    /// A missing canvas counts as layer 0. The result compares against the previous frame's
    /// maximum, so a newly raised canvas takes effect one frame late.
    /// </summary>
    public static bool RegisterInteractableCanvas(Canvas c)
    {
        var layer = c?.sortingOrder ?? 0;
        highestKnownCanvasLayer = Mathf.Max(highestKnownCanvasLayer, layer);
        return layer == lastHighestKnownCanvasLayer;
    }

    private void Update()
    {
        bool highestCanvasLayer = RegisterInteractableCanvas(GetComponentInParent<Canvas>());

        if(Cursor.lockState != CursorLockMode.None || !highestCanvasLayer)
        {
            hoverT = 0;
            return;
        }

        var rectTransform = (RectTransform)transform;

        var localPos = MouseFix.pos;
        var size = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
        var rect = new Rect((Vector2)rectTransform.position - size * rectTransform.pivot, size);
        // The 10-unit inset keeps clicks on the button's edge from counting as hovers.
        var hovered
            = localPos.x >= rect.xMin + 10 && localPos.x <= rect.xMax - 10
           && localPos.y >= rect.yMin + 10 && localPos.y <= rect.yMax - 10;
        hoverT = Mathf.Clamp01(hoverT + Time.deltaTime * (hovered ? 1 : -1) * animationSpeed);

        float overshoot = 1.2f;
        var shadowRt = (RectTransform)content.transform;

        if (clickTime is {} _clickTime)
        {
            // Progress runs from 0 to 1 over 1/animationSpeed seconds, which is 0.2 s at the
            // default speed of 5.
            float t = Mathf.Clamp01((Time.time - _clickTime) * animationSpeed);
            if (t == 1)
            {
                // The callback fires on the frame the animation completes. Clearing clickTime and
                // hoverT returns the button to its default look on the next frame.
                onSelect?.Invoke(data);
                clickTime = null;
                hoverT = 0;
            }
            
            // The sine argument runs from 0 to π − asin(1/1.2). It peaks at 1.2 when the argument
            // reaches π/2 and ends at sin(asin(0.833)) × 1.2 = 1, so the press overshoots and then
            // settles exactly on the clicked state.
            t = Mathf.Sin((Mathf.PI - Mathf.Asin(1/overshoot)) * t) * overshoot;

            shadowRt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 30 + 15 * t, rectTransform.sizeDelta.x);
            bgInner.color = Color.LerpUnclamped(primaryColorHovered, primaryColorClicked, t);
            bgMid.color = Color.LerpUnclamped(secondaryColorHovered, secondaryColorClicked, t);
        }
        else
        {
            float t = hoverT;
            // When idle, the content slides right by up to 30 units as the hover fraction rises.
            shadowRt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 30 * t, rectTransform.sizeDelta.x);
            bgInner.color = Color.LerpUnclamped(primaryColorDefault, primaryColorHovered, t);
            bgMid.color = Color.LerpUnclamped(secondaryColorDefault, secondaryColorHovered, t);
            
            if (hovered && selectAction.triggered)
            {
                clickTime = Time.time;
            }
        }
        
    }
}
