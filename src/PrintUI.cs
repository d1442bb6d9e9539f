/*
 * Animates the printer menu's character and speech bubble in LateUpdate: the bubble sways and
 * pulses on sine waves. While the mouse is inside printerArea, the printer's spine and chest turn
 * toward it and its head looks at it. Select inside the area triggers a Wave animation at most
 * once every 10 s. For 2.5 s after a wave the head looks toward the camera, and mouse tracking
 * resumes once 6 s have passed. The cursor is requested while the component is enabled.
 */
using UnityEngine;

public class PrintUI : MonoBehaviour
{
    public Transform defaultLookPos;

    public RectTransform speechBubble; //for transform stuff
    public RectTransform speechSpot;

    //analog look
    public float lastWaveTime = -100f;

    public RectTransform printerArea;
    public Transform printerHead;
    public Transform printerSpine;
    public Transform printerChest;

    UnityEngine.InputSystem.InputAction selectAction;
    void OnEnable()
    {
        CursorManager.SetCursorRequested(this, true);
        selectAction = UnityEngine.InputSystem.InputSystem.actions.FindAction("Select");
    }
    void OnDisable() => CursorManager.SetCursorRequested(this, false);

    bool initialized;
    float spineRot;
    float chestRot;
    Vector3 actualLookPos;
    void LateUpdate()
    {
        // actualLookPos is seeded from the default look point on the first frame, so the head
        // doesn't swing in from the world origin.
        if (!initialized)
        {
            initialized = true;
            actualLookPos = defaultLookPos.transform.position;
        }

        //bubble thing
        {
            // sin(t·π·0.75) repeats every 2/0.75 ≈ 2.67 s, rolling the bubble ±6° and shifting it
            // ±96 units (1920 × 0.05) sideways.
            float wave = Mathf.Sin(Time.time * Mathf.PI * 0.75f);
            speechBubble.localEulerAngles = Vector3.forward * wave * 6;
            speechBubble.transform.position = speechSpot.transform.position + Vector3.right * 1920 * 0.05f * wave;

            // At double frequency the scale stays between 0.9 and 1.0, since |w·0.5+0.5| lies in
            // 0..1.
            wave = Mathf.Sin(Time.time * Mathf.PI * 0.75f * 2);
            speechBubble.localScale = Vector3.one * (0.9f + 0.1f * Mathf.Abs(wave * 0.5f + 0.5f));
        }

        //look at mouse
        {
            //bounds
            var pos = MouseFix.pos;
            var size = Vector2.Scale(printerArea.rect.size, printerArea.lossyScale);
            var bounds = new Rect(printerArea.position - size * printerArea.pivot, size);
            var insideBounds = !(pos.x < bounds.xMin + 10 || pos.x > bounds.xMax - 10 || pos.y < bounds.yMin + 10 || pos.y > bounds.yMax - 10);

            var lookPos = defaultLookPos.position;

            //rotations
            float spineTargetRot = 0;
            float chestTargetRot = 0;

            //wave
            float center = bounds.xMin * 0.5f + bounds.xMax * 0.5f;
            // The vertical reference sits three quarters of the way up the area.
            float aboveCenter = bounds.yMin * 0.25f + bounds.yMax * 0.75f;
            if (Time.time - lastWaveTime > 6 && insideBounds)
            {
                // Offsets are measured in area widths and heights. At the right edge, (xMax −
                // center)/width = 0.5 gives a spine yaw of −7.5°. At the top, chest pitch is 0.25
                // × −15 = −3.75°, and at the bottom it is −0.75 × −15 = +11.25°.
                spineTargetRot = Mathf.Clamp((pos.x - center) / bounds.width, -1, 1) * -15;
                chestTargetRot = Mathf.Clamp((pos.y - aboveCenter) / bounds.height, -1, 1) * -15;

                var ray = StageCamera.instance.cam.ScreenPointToRay(pos);
                // The look target lies on the mouse ray at 95% of the stage camera distance.
                lookPos = ray.origin + ray.direction * StageCamera.instance.distance * 0.95f;

                if (selectAction.WasPressedThisFrame() && Time.time - lastWaveTime > 10)
                {
                    lastWaveTime = Time.time;
                    StageCamera.instance.printerAnimator.SetTrigger("Wave");
                }
            }
            
            if (Time.time - lastWaveTime < 2.5f)
            {
                var camPos = StageCamera.instance.transform.position;
                var printerHeadPos = printerHead.position;

                var camPrinterHeadDiff = camPos - printerHeadPos;
                // During a wave the target is 2 units from the head toward the camera.
                lookPos = printerHeadPos + camPrinterHeadDiff.normalized * 2;
            }

            //actuallook pos
            {
                var diff = lookPos - actualLookPos;
                // Jumps over 6 units snap at once; smaller gaps close at up to 20 units per
                // second.
                if (diff.magnitude > 6)
                    actualLookPos = lookPos;
                else
                    actualLookPos += Mathf.Min(diff.magnitude, Time.deltaTime * 20) * diff.normalized;
            }

            //rotate parts
            float difference;
            difference = spineTargetRot - spineRot;
            // Spine and chest turn toward their targets at up to 50° per second. Outside the area,
            // or during the wave cooldown, the targets are 0, so both return to rest.
            spineRot += Mathf.Min(Mathf.Abs(difference), Time.deltaTime * 50) * Mathf.Sign(difference);
            printerSpine.localEulerAngles = new Vector3(0, spineRot, 0);

            difference = chestTargetRot - chestRot;
            chestRot += Mathf.Min(Mathf.Abs(difference), Time.deltaTime * 50) * Mathf.Sign(difference);
            printerChest.localEulerAngles = new Vector3(chestRot, 0, 0);

            printerHead.LookAt(actualLookPos);
        }
    }
}
