using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Programmatic UI for melee aiming: circular boundary with constrained movement and directional indicator.
/// </summary>
public class MeleeAimUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so when several instances exist the last one to wake wins.
    /// </summary>
    public static MeleeAimUI instance;

    [Header("UI Elements")]
    [Tooltip("The circular boundary graphic.")]
    public UICircle circleBounds;
    [Tooltip("The dot that moves with mouse input (filled circle).")]
    public UICircle aimDot;
    [Tooltip("Arrow line showing slash direction from dot to opposite edge.")]
    public UILine arrowLine;
    [Tooltip("Optional arrow head at the end of the line.")]
    public UIArrowHead arrowHead;

    [Header("Config")]
    [Tooltip("Radius of the circular bounds in pixels.")]
    public float circleRadius = 100f;
    [Tooltip("Mouse sensitivity for moving the aim dot.")]
    public float mouseSensitivity = 2f;

    private Vector2 dotOffset = Vector2.zero; // Current dot position relative to center
    private CanvasGroup canvasGroup;
    private Canvas canvas;

    private void Awake()
    {
        instance = this;
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        canvas = GetComponentInParent<Canvas>();

        // Hide needs canvasGroup, so it has to run after the component is fetched or added. The
        // aim UI therefore starts invisible.
        Hide();
    }

    public void Show()
    {
        dotOffset = Vector2.zero;
        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        UpdateVisuals();
    }

    public void Hide()
    {
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Update aim position from mouse delta.
    /// </summary>
    public void UpdateAimPosition(Vector2 mouseDelta)
    {
        // The offset is clamped back onto the rim rather than zeroed. With radius 100, an offset
        // of (120,160) (length 200) becomes (60,80).
        dotOffset += mouseDelta * mouseSensitivity;

        // Constrain to circle boundary
        if (dotOffset.magnitude > circleRadius)
        {
            dotOffset = dotOffset.normalized * circleRadius;
        }

        UpdateVisuals();
    }

    /// <summary>
    /// Get current aim angle in degrees (0 = right, 90 = up).
    /// </summary>
    public float GetCurrentAngle()
    {
        // A centred dot has no defined direction, so it reports 0, the same value as aiming right.
        if (dotOffset.magnitude < 0.01f)
            return 0f;

        return Mathf.Atan2(dotOffset.y, dotOffset.x) * Mathf.Rad2Deg;
    }

    private void UpdateVisuals()
    {
        if (aimDot != null)
        {
            aimDot.rectTransform.anchoredPosition = dotOffset;
        }

        // Arrow from dot position to opposite edge of circle (slash direction)
        if (arrowLine != null)
        {
            // A zero offset normalizes to zero, so both line ends sit at the centre and UILine
            // draws nothing.
            Vector2 oppositeEdge = -dotOffset.normalized * circleRadius;
            arrowLine.SetPoints(dotOffset, oppositeEdge);
        }

        // Arrow head at opposite edge pointing toward dot
        if (arrowHead != null)
        {
            Vector2 oppositeEdge = -dotOffset.normalized * circleRadius;
            arrowHead.rectTransform.anchoredPosition = oppositeEdge;
            // Points away from the dot, matching UIArrowHead, whose tip lies along local +x.
            float angle = Mathf.Atan2(-dotOffset.y, -dotOffset.x) * Mathf.Rad2Deg;
            arrowHead.rectTransform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }

    public void ResetDot()
    {
        dotOffset = Vector2.zero;
        UpdateVisuals();
    }
}
