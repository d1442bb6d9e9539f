/*
 * A simpler, self-configuring button that finds its own images and tints them between a default
 * colour and a clicked colour. A click invokes onSelect immediately and leaves the button in the
 * clicked state. The state only clears through SetClicked(false), so the button works like a
 * toggle or a selected tab.
 */
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine;

public class Clickable2 : MonoBehaviour
{
    public float animationSpeed = 5;

    private Image bgOuter;
    private Image bgInner;

    public delegate void OnSelect(object data);
    public OnSelect onSelect;

    public Color colorClicked;
    private Color colorDefault;
    public object data;
    public bool debugLog = false;
    private InputAction actionClick;
    private float hoverT;
    private float? clickTime;

    private void OnEnable()
    {
        bgInner = GetComponent<Image>();
        var images = GetComponentsInChildren<Image>();
        // GetComponentsInChildren lists this object's own Image first, so index 1 is the first
        // image below it; it is used as an optional outer frame.
        bgOuter = images.Length > 1 ? images[1] : null;
        actionClick = InputSystem.actions.FindAction("Select");
        colorDefault = bgInner.color;
    }

    private void OnDisable()
    {
        bgInner.color = colorDefault;
    }

    public void SetClicked(bool b)
    {
        if (b && clickTime is not null) return;
        // Backdating the click by 10 seconds makes the press animation already finished, so the
        // button jumps straight to colorClicked. A repeated true call is ignored, so a running
        // animation is not restarted.
        clickTime = b ? Time.time - 10 : null;
    }

    private void Update()
    {
        if(Cursor.lockState != CursorLockMode.None)
        {
            hoverT = 0;
            return;
        }
        
        bool mouseInBounds = ((RectTransform)transform).MouseDist() <= 10;
        hoverT = Mathf.Clamp01(hoverT + Time.deltaTime * (mouseInBounds ? 1 : -1) * animationSpeed);

        float overshoot = 1.2f;

        if (clickTime is {} _clickTime)
        {
            float t = Mathf.Clamp01((Time.time - _clickTime) * animationSpeed);
            t = Mathf.Sin((Mathf.PI - Mathf.Asin(1/overshoot)) * t) * overshoot;
            bgInner.color = Color.LerpUnclamped(colorDefault, colorClicked, t);
        }
        else
        {
            float t = hoverT;
            // Hover only blends halfway toward the clicked colour, so hovered and clicked stay
            // distinguishable.
            bgInner.color = Color.LerpUnclamped(colorDefault, colorClicked, t * .5f);
            if (mouseInBounds && actionClick.WasPressedThisFrame())
            {
                clickTime = Time.time;
                onSelect?.Invoke(data);
            }
        }

        if (bgOuter != null)
        {
            // The outer frame is the inner colour darkened to 80%, with the inner colour's alpha
            // kept.
            bgOuter.color = (bgInner.color * .8f).WithA(bgInner.color.a);
        }
    }
}
