/*
 * Drives a networked printer character: idle and wave animations, a head that turns toward a
 * nearby player, buzzing volume, and a timed print that reveals the printed object from the bottom
 * up. The controller decides who is nearby, whom to look at, and when a print starts and ends, and
 * publishes these through SyncVars. Each instance then plays the print phases itself, timed from
 * when printRunning became true. StartPrintServer must succeed before SetPrintObjectServer is
 * called, and PrintFinished clears both at the final phase.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using UnityEngine;

public class CompanyPrinterBehavior : NetworkBehaviour
{
    private const string AnimBoolPlayerNearby = "_PlayerNearby";
    private const string AnimTriggerWave = "Wave";
    private const string ShaderPrintYCutoffSet = "_PrintYCutoffSet";
    private const string ShaderPrintYCutoff = "_PrintYCutoff";

    public Transform detectionArea;

    private Animator animator;

    public AudioSource audioSourcePrint, audioSourceClips, audioSourceBuzzing;

    public Transform headTransform;
    private float lastIdleAnimTime;

    public readonly SyncVar<bool> playerNearby = new();

    private int lastIdleAnim = 2;

    public readonly SyncVar<int> lookAtPlayerId = new();
    public List<NetworkConnection> playersInTheTank = new();

    private void OnEnable()
    {
        animator = GetComponentInChildren<Animator>();
        playerNearby.OnChange += (pval, nval, asServer) =>
        {
            if (asServer)
                return;
            animator.SetBool(AnimBoolPlayerNearby, nval);
        };
        readyLightRenderer.material = Instantiate(readyLightRenderer.material);

        lastIdleAnimTime = Time.time;

        // Non-controllers start their phase clock when the change arrives; the controller sets its
        // own start time in StartPrintServer.
        printRunning.OnChange += (_, nval, _) => {
            if (IsController)
                return;
            localPrintStartTime = nval ? Time.time : -9999;
        };
        // When the printed object changes, the previous object's materials get no cutoff, so every
        // part of it shows.
        printObject.OnChange += (pval, nval, asServer) =>
        {
            if (pval != null)
            {
                printItemRenderers.Clear();
                pval.GetComponentsInChildren(printItemRenderers);
                foreach (Renderer renderer in printItemRenderers)
                {
                    if (renderer == null)
                        continue;
                    foreach (var m in renderer.sharedMaterials)
                    {
                        m.SetInt(ShaderPrintYCutoffSet, 0);
                        m.SetFloat(ShaderPrintYCutoff, 999999999);
                    }
                }
            }
        };
        lookAtPlayerId.OnChange += (pval, nval, asServer) =>
        {
            if (asServer)
                return;
            // -1 means nobody is being looked at, so a pending wave trigger is cleared and does
            // not fire later.
            if (nval == -1)
                animator.ResetTrigger(AnimTriggerWave);
        };
    }
    private void FixedUpdate()
    {
        // Volume is half of a 0..1 level that rises 0.25 per second with a player near and falls
        // 0.5 per second otherwise; e.g. volume 0.2 (level 0.4) over a 0.02 s step with a player
        // near becomes 0.5 × 0.405 = 0.2025.
        audioSourceBuzzing.volume = 0.5f * Mathf.Clamp01(2 * audioSourceBuzzing.volume + Time.deltaTime * 0.25f * (playerNearby.Value ? 1 : -2));
        if (!IsController)
            return;
        // Iterates backwards so that RemoveAt does not skip the entry after a removed connection.
        for (int i = playersInTheTank.Count - 1; i >= 0; i--)
            if (!playersInTheTank[i].IsActive)
                playersInTheTank.RemoveAt(i);

        bool inArea = playersInTheTank.Count > 0;
        bool lookingAtPlayer = false;

        float bestPlayerDist = 100;
        int bestPlayerId = -1;

        foreach (var playerBody in PControllerManager.ALL_PLAYER_BODIES)
        {
            if (playerBody.Owner == null)
                continue;
            // The detection area is a unit cube in its own local space, so a body is inside when
            // each local coordinate lies within ±0.5.
            var pos = detectionArea.worldToLocalMatrix.MultiplyPoint(playerBody.transform.position);
            if (Mathf.Abs(pos.x) <= 0.5f && Mathf.Abs(pos.y) <= 0.5f && Mathf.Abs(pos.z) <= 0.5f)
            {
                inArea = true;
                var fromPrinter = playerBody.transform.position - transform.position;
                float dist = fromPrinter.magnitude;
                if (dist < bestPlayerDist)
                {
                    bestPlayerDist = dist;
                    bestPlayerId = playerBody.OwnerId;

                }

                // Only the watched player can set off a wave, and only while looking toward the
                // printer's head within about 11 degrees (dot above 0.98).
                if (playerBody.OwnerId == localLookAtPlayerId &&
                    playerBody.TryGetComponent<PController_PlayerHeadTiltSync>(out var tiltSync))
                {
                    var toHead = (headTransform.position - tiltSync.HeadPosWorld).normalized;
                    if (Vector3.Dot(toHead, tiltSync.LookDirectionWorld) > 0.98)
                        lookingAtPlayer = true;
                }
                
            }
        }

        // Waves at the watched player if they look back within 3 s of the look change, at most
        // every 5 s and only from Idle. The target is dropped after 5 s, and the nearest player is
        // chosen after 15 s without one. E.g. with a target chosen at t=0, a wave can fire until
        // t=3, and after t=5 the target resets to -1.
        if (localLookAtPlayerId >= 0 && Time.time - lastLookChange < 3 && lookingAtPlayer && Time.time - lastWaveTime > 5 && NoAnimPlaying)
        {
            lastWaveTime = Time.time;
            TriggerAnim(AnimTriggerWave);
        }
        else if (localLookAtPlayerId >= 0 && Time.time - lastLookChange > 5)
        {
            // Setting the local copy too keeps LateUpdate from treating this as a fresh change.
            lookAtPlayerId.Value = localLookAtPlayerId = -1;
            lastLookChange = Time.time;
        }
        else if (localLookAtPlayerId == -1 && bestPlayerId >= 0 && Time.time - lastLookChange > 15)
        {
            lookAtPlayerId.Value = localLookAtPlayerId = bestPlayerId;
            lastLookChange = Time.time;
        }

        if (inArea != playerNearby.Value)
            playerNearby.Value = inArea;

        // A roll equal to the last one is bumped by one, so triggers range over Idle_1 to Idle_3;
        // e.g. after Idle_2 (1), a roll of 1 gives Idle_3.
        if (!printRunning.Value && Time.time - lastIdleAnimTime > 30)
        {
            lastIdleAnimTime = Time.time;
            int idleAnim = Random.Range(0, 2);
            if (idleAnim == lastIdleAnim)
                idleAnim++;
            lastIdleAnim = idleAnim;
            TriggerAnim($"Idle_{idleAnim + 1}");
        }
    }

    [ObserversRpc]
    private void TriggerAnim(string s)
    {
        animator.SetTrigger(s);
    }

    /// <summary>
    /// The printer counts as free only while animator layer 0 is in the Idle state; starting a
    /// print and waving both require this.
    /// </summary>
    public bool NoAnimPlaying => animator.GetCurrentAnimatorStateInfo(0).IsName("Idle");

    /// <summary>
    /// On success printRunning turns true, which starts the phase sequence in LateUpdate on every
    /// instance.
    /// </summary>
    public bool StartPrintServer()
    {
        if (printRunning.Value || !NoAnimPlaying)
            return false;
        printRunning.Value = true;
        localPrintStartTime = Time.time;
        return true;
    }

    [ServerRpc(RequireOwnership = false)]
    public void UpdatePlayerInTank(bool inTank, NetworkConnection conn = null)
    {
        if (inTank)
            playersInTheTank.Add(conn);
        else
            playersInTheTank.Remove(conn);
    }

    public readonly SyncVar<NetworkObject> printObject = new();

    public void SetPrintObjectServer(NetworkObject nob) => printObject.Value = nob;

    private float lastWaveTime = -9999;

    public readonly SyncVar<bool> printRunning = new();

    public Transform printSpot;

    public CarbonBlobEmitter emitterL, emitterR;

    private bool lastLookPosOverriden;
    private int localLookAtPlayerId;
    private float lastLookChange;
    private Vector3 lastLookAtDir;

    public Renderer readyLightRenderer;
    public Light readyLight;

    private float localPrintStartTime = -1000;
    private int localPrintState = -1;

    private List<Renderer> printItemRenderers = new();

    private void LateUpdate()
    {
        float animT = Time.time - localPrintStartTime;
        // Phase by seconds since the start: 0 before 1.5, 1 until 4.5, 2 until 6.5, then 3, and -1
        // with no print running; e.g. at 5 s the phase is 2.
        int phase = printRunning.Value ? (animT < 1.5f ? 0 : animT < 4.5f ? 1 : animT < 6.5f ? 2 : 3) : -1;

        // Reveal progress runs from 0 at 1.5 s to 1 at 5 s; at 3.25 s it is 0.5, putting the
        // cutoff 0.875 above the print spot, half of the full 1.75.
        float printT = Mathf.Clamp01((animT - 1.5f) / 3.5f);
        if (printObject.Value is NetworkObject pobj && pobj != null)
        {
            pobj.transform.position = printSpot.transform.position;
            printItemRenderers.Clear();
            pobj.GetComponentsInChildren(printItemRenderers);
            foreach (Renderer renderer in printItemRenderers)
            {
                if (renderer == null)
                    continue;
                renderer.GetMaterials(rMats);
                bool changed = false;
                for (int i = 0; i < rMats.Count; i++)
                {
                    var m = rMats[i];
                    // Only these two shaders get the cutoff properties; other materials are left
                    // as they are.
                    if (m.shader.name != "Custom/Underwater" && m.shader.name != "Custom/Underwater_Transparent")
                        continue;
                    // Each matching material is cloned once, so cutoff edits never reach the
                    // shared asset; the name marker stops it from being cloned again on later
                    // frames.
                    if (!m.name.Contains("(Clone)"))
                    {
                        rMats[i] = m = Instantiate(rMats[i]);
                        m.name += "(Clone)";
                        changed = true;
                    }
                    if (printT == 1)
                    {
                        m.SetInt(ShaderPrintYCutoffSet, 0);
                        m.SetFloat(ShaderPrintYCutoff, 999999999);
                    }
                    else
                    {
                        m.SetInt(ShaderPrintYCutoffSet, 1);
                        m.SetFloat(ShaderPrintYCutoff, printSpot.transform.position.y + 1.75f * printT);
                    }
                }
                // Materials are written back only when a clone was made, since edits to existing
                // clones already apply.
                if (changed)
                    renderer.SetMaterials(rMats);
                rMats.Clear();
            }
        }

        emitterL.emitting = phase == 1;
        emitterR.emitting = phase == 1;

        // Walks through every phase from the last handled one up to the current one, so a skipped
        // phase still fires its trigger; e.g. going from -1 to 2 fires TakeCarbon, PrintPerform
        // and PrintEnd in order.
        if (phase != localPrintState)
        {
            for (int i = localPrintState + 1; i <= phase; i++)
            {
                if (i == 0)
                {
                    animator.SetTrigger("TakeCarbon");
                }
                else if (i == 1)
                {
                    animator.SetTrigger("PrintPerform");
                    audioSourcePrint.Play();
                }
                else if (i == 2)
                {
                    animator.SetTrigger("PrintEnd");
                    // Jumps the print sound to its final second for the ending.
                    audioSourcePrint.time = audioSourcePrint.clip.length - 1;
                }
                else if (i == 3 && IsController)
                {
                    PrintFinished();
                    localPrintState = -1;
                }
            }
            localPrintState = phase;
        }

        animator.SetBool(AnimBoolPlayerNearby, playerNearby.Value);

        if (localLookAtPlayerId != lookAtPlayerId.Value)
        {
            localLookAtPlayerId = lookAtPlayerId.Value;
            lastLookChange = Time.time;
        }

        // The head counts as overridden when it faces more than about 4 degrees away from the body
        // (dot below 0.9975).
        bool posOverride = Vector3.Dot(headTransform.forward, transform.forward) < .9975f;
        if (posOverride != lastLookPosOverriden)
        {
            lastLookPosOverriden = posOverride;
            lastLookChange = Time.time;
            lastLookAtDir = headTransform.forward;
        }

        // The blend reaches 1 half a second after the last look change.
        float lookBlend = Mathf.Clamp01(2 * (Time.time - lastLookChange));
        PControllerManager player;
        if (!posOverride && !printRunning.Value && lookAtPlayerId.Value >= 0 && 
            PControllerManager.TryGet(lookAtPlayerId.Value, out player))
        {
            // Aims one unit above the player's position.
            lastLookAtDir = (Vector3.up + player.transform.position - headTransform.position).normalized;
            headTransform.rotation = Quaternion.Lerp(headTransform.rotation, Quaternion.LookRotation(lastLookAtDir), lookBlend);
        }
        else if (lookBlend < 1 && lastLookAtDir != Vector3.zero)
        {
            headTransform.rotation = Quaternion.Lerp(Quaternion.LookRotation(lastLookAtDir), headTransform.rotation, lookBlend);
        }
    }

    private List<Material> rMats = new();

    private void PrintFinished()
    {
        printRunning.Value = false;
        printObject.Value = null;
    }
}
