/*
 * Plays the printer arm animation driven by PlayerSpawner.PrintT over MAX_FRAMES. AnimMgr steps
 * through frame spans in the order of the IsInFrame calls, and subT gives progress within each
 * span. The arm moves out and down and the hand tilts. Then the arm rises and spins while the
 * print sound plays and carbon is emitted. Finally the hand untilts and the arm returns.
 * lastPrintY records the hand height that PlayerSpawner uses as the material cutoff.
 */
using UnityEngine;

public class PlayerSpawnerArmAnimation : MonoBehaviour
{
    public Transform arm;
    public Transform hand;
    public PlayerSpawner playerSpawner;
    public CarbonBlobEmitter emitter;
    public AudioSource printSfx;
    
    
    public static int MAX_FRAMES = 240;
    public float lastPrintY;
    
    Vector3 initialArmLP;
    AnimMgr animMgr;

    private void OnEnable()
    {
        initialArmLP = arm.transform.localPosition;
        animMgr = new AnimMgr();
    }
    
    private void LateUpdate()
    {
        animMgr.FrameBegin(playerSpawner.PrintT, MAX_FRAMES);
        if (animMgr.IsInFrame(12, out var isStartFrame))
        {
            if (isStartFrame)
            {
                arm.transform.localPosition = initialArmLP;
            }
            arm.transform.WithUX(Extensions.Lerp(0, 1, animMgr.subT));
            // During the first span the cutoff height is pushed far below the hand, before any
            // printing.
            lastPrintY = hand.transform.position.y - 99999;
        }
        if (animMgr.IsInFrame(36))
        {
            arm.transform.WithUY(Extensions.Lerp(3, 0.8f, animMgr.subT));
        }
        if (animMgr.IsInFrame(12))
        {
            arm.transform.WithUX(Extensions.Lerp(1, 2f/3f, animMgr.subT));
        }
        if (animMgr.IsInFrame(12))
        {
            hand.transform.localEulerAngles = Vector3.forward * -45 * animMgr.subT;
        }
        // This span fills what remains of MAX_FRAMES. With 72 frames claimed before it and 48
        // after, it covers 240 - 72 - 48 = 120 frames, if frames holds the count already claimed.
        if (animMgr.IsInFrame(MAX_FRAMES - animMgr.frames - 48))
        {
            if (!printSfx.isPlaying)
            {
                printSfx.Play();
            }
            emitter.emitting = true;
            arm.transform.WithUY(Extensions.Lerp(0.8f, 2, animMgr.subT));
            transform.localEulerAngles = transform.localEulerAngles.WithY(360 * 5 * animMgr.subT);
            lastPrintY = hand.transform.position.y;
        }

        if (animMgr.IsInFrame(12))
        {
            // Jumps the sound to its final second so it ends as printing stops.
            if (printSfx.time < printSfx.clip.length - 1)
            {
                printSfx.time = printSfx.clip.length - 1;
            }
            emitter.emitting = false;
        }
        if (animMgr.IsInFrame(12))
        {
            hand.transform.localEulerAngles = Vector3.forward * -45 * (1 - animMgr.subT);
        }
        if (animMgr.IsInFrame(12))
        {
            arm.transform.WithUY(Extensions.Lerp(2, 3, animMgr.subT));
        }
        if (animMgr.IsInFrame(12))
        {
            arm.transform.WithUX(Extensions.Lerp(2f/3f, 0, animMgr.subT));
        }
    }
}
