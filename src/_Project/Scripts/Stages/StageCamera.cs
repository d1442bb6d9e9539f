/*
 * Renders this camera into a screen-sized texture shown by a RawImage and places 3D objects so
 * they line up with UI anchors. The printer model sits distance units along the ray through
 * screenLocation. Three spinning category sprites sit one unit farther along the rays through
 * their own anchors, with labels 45 pixels above them. The most recently enabled instance is kept
 * in the static instance field.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Experimental.Rendering;

public class StageCamera : MonoBehaviour
{
    public static StageCamera instance;

    public Camera cam;
    public float distance = 3;
    private RenderTexture rt;
    private Vector2Int lastScreenSize = Vector2Int.zero;
    public RawImage camImg;
    public Transform printerRoot;
    public RectTransform screenLocation, printerNameTag;

    public Animator printerAnimator;

    public RectTransform catTools, catBodies, catTrinkets;
    public RectTransform spriteLocTools, spriteLocBodies, spriteLocTrinkets;
    public RectTransform labelTools, labelBodies, labelTrinkets;

    public Transform spriteTools, spriteBodies, spriteTrinkets;

    private void OnEnable()
    {
        instance = this;
        cam = GetComponent<Camera>();
        cam.enabled = true;
        camImg.enabled = true;
    }
    private void LateUpdate()
    {
        Vector2Int ss = new(Screen.width, Screen.height);
        // Rebuilds the render texture only when the screen size changes, destroying the old one
        // first; the first frame always builds it because lastScreenSize starts at zero.
        if (ss != lastScreenSize)
        {
            lastScreenSize = ss;
            if (rt != null)
                Destroy(rt);
            rt = new RenderTexture(ss.x, ss.y, 24, GraphicsFormat.R8G8B8A8_SRGB);
            camImg.texture = rt;
            cam.targetTexture = rt;
        }

        printerNameTag.position = screenLocation.position;

        // Origin plus direction times distance places the printer that many world units from the
        // camera along the ray through the anchor.
        printerRoot.position = (cam.ScreenPointToRay(screenLocation.position) is Ray screenRay) ?
            screenRay.origin + screenRay.direction * distance : Vector3.zero;

        Ray ray = cam.ScreenPointToRay(spriteLocTools.position);
        labelTools.position = spriteLocTools.position + Vector3.up * 45;
        spriteTools.transform.position = ray.origin + ray.direction * (distance + 1);
        // Spins each sprite about its local up axis at 45 degrees per second.
        spriteTools.transform.localEulerAngles = Vector3.up * Time.time * 45;

        ray = cam.ScreenPointToRay(spriteLocBodies.position);
        labelBodies.position = spriteLocBodies.position + Vector3.up * 45;
        spriteBodies.transform.position = ray.origin + ray.direction * (distance + 1);
        spriteBodies.transform.localEulerAngles = Vector3.up * Time.time * 45;

        ray = cam.ScreenPointToRay(spriteLocTrinkets.position);
        labelTrinkets.position = spriteLocTrinkets.position + Vector3.up * 45;
        spriteTrinkets.transform.position = ray.origin + ray.direction * (distance + 1);
        spriteTrinkets.transform.localEulerAngles = Vector3.up * Time.time * 45;
    }
}
