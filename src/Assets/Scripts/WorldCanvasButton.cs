/*
 * Makes a UI image on a world-space canvas behave as a button. Each frame it casts a ray from the
 * mouse position onto the canvas plane and tests the hit against the image's rect. While hovered
 * it fades toward hoverColor, and a Select press sends a server RPC that invokes onClick.
 */
using System;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class WorldCanvasButton : NetworkBehaviour
{
    Canvas canvas;
    Plane plane;
    float hoverT;
    Color baseColor;
    Image img;
    public Color hoverColor = Color.green;
    public UnityAction onClick;

    InputAction actionClick;
    
    private void OnEnable()
    {
        canvas = GetComponentInParent<Canvas>();
        plane = new Plane();
        img = GetComponent<Image>();
        baseColor = img.color;
        actionClick = InputSystem.actions.FindAction("Select");
    }

    void OnDisable()
    {
        img.color = baseColor;
    }

    private void Update()
    {
        var ray = Camera.main.ScreenPointToRay(MouseFix.pos);
        plane.SetNormalAndPosition(canvas.transform.forward, canvas.transform.position);
        var rt = transform as RectTransform;
        bool isHovering = false;
        // Only plane hits between 0 and 2 units from the camera count.
        if (plane.Raycast(ray, out var dist) && dist is > 0 and < 2)
        {
            var diff = ray.GetPoint(dist) - transform.position;
            // The hit offset is projected onto the button's right and up axes. The rect is scaled
            // by localScale to match those distances.
            var diffCanvasSpace = new Vector2(Vector3.Dot(diff, transform.right), Vector3.Dot(diff, transform.up));
            var rect = new Rect(
                rt.rect.x * transform.localScale.x,
                rt.rect.y * transform.localScale.y,
                rt.rect.width * transform.localScale.x,
                rt.rect.height * transform.localScale.y
            );
            isHovering = rect.Contains(diffCanvasSpace);
        }

        // At a rate of 20 per second, a full hover fade takes 0.05 seconds each way.
        hoverT = Mathf.Clamp01(hoverT + Time.deltaTime * 20 * (isHovering ? 1 : -1));
        img.color = Color.Lerp(baseColor, hoverColor, hoverT);
        if (isHovering && actionClick.WasPressedThisFrame())
        {
            ClickRPC();
        }
    }

    /// <summary>
    /// Any client may call it. onClick is invoked where the RPC is received, so the handler
    /// assigned on the server side is the one that runs.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void ClickRPC()
    {
        onClick?.Invoke();
    }
}
