/*
 * Orbits this transform around a target at a fixed distance using look input, and scales both the
 * target and the radar's zoom by a smoothed zoom factor. While this camera point is active, zoom
 * is kept locally and sent to the server through SetZoom. Other clients follow the synced value.
 * CameraMgr gates all input reads on this camera point.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using FishNet.Object;
using FishNet.Object.Synchronizing;

public class Prototype_OrbitCam : NetworkBehaviour
{
    public Transform target;
    public float yRot = 30f;
    public float camDist = 1.5f;
    
    private Vector3 tScale;
    public float xRot;
    private float zoomLocal = 1f;
    public readonly SyncVar<float> zoom = new(1f);
    public float zoomSmoothed = 1f;
    public InputAction lookAction;
    public InputAction zoomAction;
    public Prototype_RadarCamCubemapExtras radar;
    public static readonly float ZOOM_MIN = 0.1f;
    public static readonly float ZOOM_MAX = 4f;

    /// <summary>
    /// The active viewer uses its own value, so scrolling takes effect before the synced value
    /// returns; everyone else follows the SyncVar.
    /// </summary>
    float Zoom => camControlPoint.IsCameraHere ? zoomLocal : zoom.Value;

    [ServerRpc(RequireOwnership = false)]
    void SetZoom(float newZoom)
    {
        zoom.Value = newZoom;
    }
    
    CameraPoint camControlPoint;

    void OnEnable()
    {
        tScale = target.localScale;
        camControlPoint = GetComponent<CameraPoint>();
        lookAction = InputSystem.actions.FindAction("Look");
        zoomAction = InputSystem.actions.FindAction("Zoom");

        Cursor.lockState = CursorLockMode.Locked;
    }
    
    void LateUpdate()
    {
        Vector3 offset = new(0, 0, -camDist);
        offset = Quaternion.Euler(xRot, yRot, 0) * offset;
        transform.position = target.position + offset;
        transform.LookAt(target);

        // Keeps the local value in step while not in control, so zooming resumes from the shared
        // value once control returns.
        if (!camControlPoint.IsCameraHere)
            zoomLocal = zoom.Value;

        float sense = EscapeMenuMouseSense.Sense;
        Vector2 inp = CameraMgr.ReadInputIfActive<Vector2>(lookAction, camControlPoint);
        // Pitch is clamped to ±89 degrees so LookAt never reaches straight up or down, where the
        // orbit would flip.
        xRot = Mathf.Clamp(xRot + -inp.y * sense, -89, 89);
        yRot = yRot + inp.x * sense;

        float zoomInputY = CameraMgr.ReadInputIfActive<Vector2>(zoomAction, camControlPoint).y;

        if (zoomInputY != 0f)
        {
            // Each step scales zoom by 1 + 0.25·input; for example input 1 turns 1 into 1.25,
            // always clamped to 0.1–4.
            zoomLocal = Mathf.Clamp(zoomLocal * (1f + zoomInputY * 0.25f), ZOOM_MIN, ZOOM_MAX);
            SetZoom(zoomLocal);
        }

        // The step is the gap times min(gap, 5·dt). For example, a gap of 2 at dt 0.016 moves
        // 0.16, while a gap of 0.01 moves only 0.0001, so zoom eases in slowly.
        zoomSmoothed += (Zoom - zoomSmoothed) * Mathf.Min(Mathf.Abs(Zoom - zoomSmoothed), (Time.deltaTime * 5f));

        radar.zoom = zoomSmoothed;
        target.localScale = tScale * zoomSmoothed;
    }
}
