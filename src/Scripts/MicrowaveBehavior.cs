/*
 * Runs a networked print sequence that consumes a blueprint item in the slot and spawns a new item
 * from it. Button clicks go through server RPCs that set isPrinting and stamp the server time of
 * the change. Each instance's Update converts that stamp to local time and derives a 0–1 progress
 * over 27.3 seconds, which drives sounds, slot motion, light and door through AnimMgr frames. Near
 * the end, the controlling instance destroys the blueprint and spawns the result, and the close
 * button then resets the state.
 */
using UnityEngine;
using FishNet.Object;
using FishNet.Object.Synchronizing;

public class MicrowaveBehavior : NetworkBehaviour
{
    public ContainerSpawner blueprintSlot;
    public Diegetic_InteractableSlot blueprintInteractableSlot;
    public Transform printOutputSpot;
    public Material matPrintBlocked;
    public Material matPrintReady;
    public MicrowaveButton microwaveButton;
    public AudioSource sourceShredder;
    public AudioSource sourceMicrowave;
    public Transform door;
    public Light microwaveLight;
    public MicrowaveButton resetButton;

    /// <summary>
    /// Synced so every instance computes the same progress; serverTimePrintStateChanged holds the
    /// server's Time.time at the last start or reset.
    /// </summary>
    public readonly SyncVar<bool> isPrinting = new SyncVar<bool>();
    public readonly SyncVar<float> serverTimePrintStateChanged = new SyncVar<float>();
    
    /// <summary>
    /// Set by StartPrinting and cleared by TryCreateItem, so one start spawns at most one item even
    /// though TryCreateItem is called every frame past the threshold.
    /// </summary>
    bool pendingSpawn;
    BoxCollider resetButtonCollider;
    Renderer buttonRenderer;
    bool readyToPrint;
    AnimMgr animMgr;
    bool waitingForClose = false;
    Vector3 initialBPLP;

    void OnEnable()
    {
        microwaveButton.onClick = StartButtonClicked;
        resetButton.onClick = CloseButtonClicked;
        buttonRenderer = microwaveButton.GetComponent<Renderer>();
        animMgr = new();

        // Stored so Update can offset the slot from it each frame and OnDisable can put the slot
        // back.
        initialBPLP = blueprintSlot.transform.localPosition;
        blueprintInteractableSlot = blueprintSlot.GetComponent<Diegetic_InteractableSlot>();
        resetButtonCollider = resetButton.GetComponent<BoxCollider>();
    }

    void OnDisable()
    {
        blueprintSlot.transform.localPosition = initialBPLP;
    }

    [ServerRpc(RequireOwnership = false)]
    void StartPrinting()
    {
        // The server checks its own readyToPrint as well as the one on the clicking client.
        if (!readyToPrint) return;

        isPrinting.Value = true;
        serverTimePrintStateChanged.Value = Time.time;
        pendingSpawn = true;
    }

    [ServerRpc(RequireOwnership = false)]
    void ResetPrint()
    {
        if (!waitingForClose) return;

        isPrinting.Value = false;
        serverTimePrintStateChanged.Value = Time.time;
    }

    void StartButtonClicked()
    {
        if (!readyToPrint) return;
        StartPrinting();
    }

    void CloseButtonClicked()
    {
        if (!waitingForClose) return;
        ResetPrint();
    }

    void Update()
    {
        // Ready only when idle and the slot's first item has id 32; the null-conditionals make a
        // missing container or an empty slot count as not ready.
        readyToPrint = !isPrinting.Value && blueprintSlot.container?[0]?.id == 32;
        
        float timeChanged = serverTimePrintStateChanged.Value;
        timeChanged = ServerTimeManager.ToLocalTime(timeChanged);
        float seq = Time.time;
        seq -= timeChanged;
        // Example: 13.65 s after the change gives 0.5, and 27.3 s or more clamps to 1.
        seq /= 27.3f;
        seq = Mathf.Clamp01(seq);
        
        // After a reset the timestamp is recent, but isPrinting is false, so progress is forced
        // back to 0.
        if (!isPrinting.Value)
            seq = 0f;

        blueprintInteractableSlot.lockWhenOccupied = seq > 0f;

        // The clamp makes exactly 1 reachable, and progress stays there until reset; only then is
        // the close button shown and clickable.
        waitingForClose = seq == 1f;
        microwaveButton.message = readyToPrint ? "Start Cookin" : "";
        resetButton.message = waitingForClose ? "Close Door" : "";
        resetButtonCollider.enabled = waitingForClose;
        buttonRenderer.sharedMaterial = microwaveButton.message == "" ? matPrintBlocked : matPrintReady;

        // Maps progress onto 273 frames, which is ten per second of the 27.3 s sequence.
        animMgr.FrameBegin(seq, 273);

        float blueprintDownPct = 0f;
        float doorOpenPct = 0f;
        float lightPct = 0f;

        animMgr.IsInFrame(1);
        bool begin, end;

        if (animMgr.IsInFrame(72, out begin, out end))
        {
            if (begin) sourceShredder.Play();
            if (end) sourceShredder.Stop();
            
            // Clamp01 of subT times 1.4 reaches 1 once subT passes about 0.71, so the slot is
            // fully lowered before this range ends.
            blueprintDownPct = Mathf.Clamp01(animMgr.subT * 1.4f);
        }

        if (animMgr.IsInFrame(200, out begin, out end))
        {
            if (begin) sourceMicrowave.Play();
            if (end) sourceMicrowave.Stop();
            
            blueprintDownPct = 1f;
            // The door stays shut until subT 0.75 and is fully open by about 0.783 (0.75 + 1/30),
            // which is 120 degrees.
            doorOpenPct = Mathf.Clamp01((animMgr.subT - 0.75f) * 30f);
            // The light ramps up by subT 0.05 with a ±0.1 sine flicker, and from 0.7 it fades to
            // zero by 0.75, before the door opens.
            lightPct = Mathf.Clamp01((Mathf.Clamp01(animMgr.subT * 20f) + Mathf.Sin(Time.time * 30f) * 0.1f));

            if (animMgr.subT > 0.7f)
                lightPct = Mathf.Clamp01(1f - (animMgr.subT - 0.7f) * 20f);

            // Reached every frame past 0.75; the guards in TryCreateItem make it act once per
            // start.
            if (animMgr.subT > 0.75f)
            {
                TryCreateItem();
            }
        }

        microwaveLight.intensity = lightPct * 3f;
        microwaveLight.enabled = lightPct > 0f;
        // The slot sinks up to 0.6 units and jitters by 0.02 only while it is partly lowered.
        blueprintSlot.transform.localPosition = initialBPLP
            + Vector3.down * blueprintDownPct * 0.6f
            + (
                blueprintDownPct > 0f && blueprintDownPct < 1f? Vector3.up * Mathf.Sin(Time.time * 100f) * 0.02f :
                Vector3.zero
            );
        door.transform.localEulerAngles = Vector3.up * doorOpenPct * 120f;
    }

    void TryCreateItem()
    {
        // Only the controller performs the container actions; other instances just animate.
        if (!IsController) return;
        if (blueprintSlot.container[0] == null) return;
        if (!pendingSpawn) return;
        pendingSpawn = false;

        // The blueprint's durability carries the id of the item to spawn, rounded to an int.
        int id = Mathf.RoundToInt(blueprintSlot.container[0].durability);

        // Destroys one blueprint from slot 0 before spawning the result at printOutputSpot.
        ContainerManager.instance.TryPerformAction(new()
        {
            sourceContainerId = blueprintSlot.container.id.Value,
            sourceIndex = 0,
            sourceItem = blueprintSlot.container[0],
            sourceAmt = 1,
            destContainerId = ContainerManager.SPECIALDEST_DESTROY
        });

        ContainerManager.debugLog = true;
        Debug.Log($"TryCreateItem called id={id}");
        ContainerManager.instance.TryPerformAction(new()
        {
            sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
            sourceItem = new Item()
            {
                id = id,
                count = 1,
                durability = 1f,
            },
            dropWp = printOutputSpot.position
        });
    }
}
