using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Object.Synchronizing.Internal;
using FishNet.Serializing;
using FishNet.Transporting;
using Unity.VisualScripting;

/// <summary>
/// On the owner, mic volume or the OpenMouth key sets the proxy's X angle (0–60). Every client,
/// including the owner when the head is shown, moves the mouth meshes from that angle.
/// </summary>
public class PController_MouthAnimator : PController
{
  #region STATE_USED_BY_CODE_GEN

  public readonly SyncVar<NetworkObject> mouthProxy = new SyncVar<NetworkObject>();

  #endregion STATE_USED_BY_CODE_GEN

  public Vector3 mouthLocalPos;
  public Vector3 mouthLocalRot;
  public Transform headTransform;
  public List<Transform> mouthTransforms;
  public float ambientAccumulator;
  public float recentVolume;
  public float smoothedMouthStrength;

  public float ambientResetPeriod = 5; // seconds to compute and update ambient noise level
  public float ambientCutoff = 0.1f;
  string micName = "";
  public float recentWeight = 0.01f;
  PController_HideMyHead hideMyHead;
  AudioClip micClip;

  InputAction actionOpenMouth;

  // Per-frame scratch buffer for reading the mic clip.
  float[] clipSamples;
  // True once the player has pressed their OpenMouth key; after that the voice-detection
  // path is abandoned entirely and the mouth is driven strictly by the button held state.
  bool useButtonForMouth = false;
  // Time of the last ambient cutoff recalculation.
  float lastAmbientResetTime;
  // Last-read write position in the looping mic buffer.
  int lastFrameIx;
  bool lastMouthHidden;

  void OnEnable()
  {
    hideMyHead = GetComponent<PController_HideMyHead>();
    actionOpenMouth = InputSystem.actions.FindAction("OpenMouth");

    // Each skinned mouth mesh is replaced by a MeshFilter and MeshRenderer with the same mesh and
    // materials, so LatePerform's transform writes place it directly.
    foreach (Transform t in mouthTransforms)
    {
        if (t.TryGetComponent(out SkinnedMeshRenderer smr))
        {
            MeshRenderer meshRenderer = t.AddComponent<MeshRenderer>();
            MeshFilter meshFilter = t.transform.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = smr.sharedMesh;
            meshRenderer.materials = smr.materials;
            meshRenderer.transform.localPosition = mouthLocalPos;
            Destroy(smr);
        }
    }
  }

  void OnDisable()
  {
    // micName is set only in LatePerform, so this stops only the mic this component started.
    if (micName != "" && Microphone.IsRecording(micName))
    {
      HUDLog.Log("Ending mic " + micName);
      Microphone.End(micName);
      micName = "";
      micClip = null;
      clipSamples = null;
    }
  }

  public override void ServerInit()
  {
    mouthProxy.Value = GameObject
      .Instantiate<GameObject>(Stuff.NetworkTransformProxyPrefab)
      .GetComponent<NetworkObject>();
    // The proxy belongs to the player's owner, and OnOwnershipServer hands it over on each
    // ownership change.
    Spawn(mouthProxy.Value.gameObject, Owner);
  }

  public override void ServerDestroy()
  {
    Despawn(mouthProxy.Value);
    mouthProxy.Value = null;
  }

  public override void OnOwnershipServer(NetworkConnection prevOwner)
  {
    mouthProxy.Value?.GiveOwnership(Owner);
  }

  /// <summary>
  /// This code always applies, to animate other players and to animate your own body.
  /// </summary>
  public override bool ShouldRun() => true;

  public override void LatePerform()
  {
    // Nothing runs until the proxy reference has replicated.
    if (mouthProxy.Value == null)
    {
      return;
    }

    if (IsOwner)
    {
        float mouthStrength = 0;
        // The first device is used as a looping 1 s clip at 44000 Hz, so clipSamples holds
        // micClip.samples entries. Reading starts on the next frame.
        if (micName == "" && Microphone.devices.Length > 0)
        {
            micName = Microphone.devices[0];
            Debug.Log("Starting mouth animation based with mic " + micName);
            micClip = Microphone.Start(micName, true, 1, 44000);
            clipSamples = new float[micClip.samples];
        }
        else if (micName != "" && micClip != null && Microphone.IsRecording(micName))
        {
          int newPosIx = Microphone.GetPosition(micName);
          // The whole ring buffer is read each frame, and the loop below wraps past its end by
          // modulo. Equal positions mean no new samples.
          micClip.GetData(clipSamples, 0);
          // Consume every sample that arrived since last frame.
          for (int i = lastFrameIx; i != newPosIx; i = (i + 1) % clipSamples.Length)
          {
            float s = Mathf.Abs(clipSamples[i]);
            ambientAccumulator += s;
            // Moving average per sample with weight 0.01, so it follows roughly the last 100
            // samples.
            recentVolume = (recentVolume * (1 - recentWeight)) + (s * recentWeight);
          }
          lastFrameIx = newPosIx;

          // Every ambientResetPeriod, the accumulated sample volume becomes the new ambient baseline,
          // so a change of microphone or surroundings doesn't permanently break the noise detection.
          if (Time.time - lastAmbientResetTime > ambientResetPeriod)
          {
            // The baseline is the per-second sum of absolute samples. Example: an average level of
            // 0.01 over 5 s gives 2200 / 5 = 440, and 440 × 0.75 / 44000 = 0.0075. The first reset
            // comes only after 5 s; until then the initial 0.1 gives a threshold clamped to 0.003.
            ambientCutoff = ambientAccumulator / ambientResetPeriod;
            ambientAccumulator = 0;
            lastAmbientResetTime = Time.time;
          }
          // Mouth opens as the recent volume rises above the ambient cutoff.
          mouthStrength = Mathf.Clamp01((recentVolume - Mathf.Clamp(ambientCutoff * 0.75f / 44000, 0.003f, 0.3f)) * 50);
        }

        // The flag is never cleared, so after the first press the mic level is ignored for this
        // component's lifetime.
        if (actionOpenMouth.IsPressed()) {
          useButtonForMouth = true;
        }
        if (useButtonForMouth) {
          mouthStrength = actionOpenMouth.IsPressed() ? 1 : 0;
        }

        // Mouth response is asymmetric: noticeable close lag
        // — speed at which mouth closes after a word,
        // less close lag when a new word is detected (speed at which jaw opens)
        if (mouthStrength >= smoothedMouthStrength * 0.9f)
        {
          // Opening closes a fraction of the gap each frame. At 60 fps, 10 × deltaTime is 1/6 of
          // the gap.
          smoothedMouthStrength += (mouthStrength - smoothedMouthStrength) * Mathf.Clamp01(Time.deltaTime * 10);
        }
        else {
          // Closing is linear at 3 per second, so a fully open mouth shuts in about 0.33 s. Min
          // keeps the value from going below 0.
          smoothedMouthStrength -= Mathf.Min(Time.deltaTime * 3, smoothedMouthStrength);
        }
        smoothedMouthStrength = Mathf.Clamp01(smoothedMouthStrength);
        // Rotation is reset so the proxy's local X angle alone carries the strength. Full strength
        // is 60 degrees.
        mouthProxy.Value.transform.position = headTransform.position;
        mouthProxy.Value.transform.rotation = Quaternion.identity;
        // Opening/closing of mouth
        mouthProxy.Value.transform.localEulerAngles = Vector3.right * smoothedMouthStrength * 60;

        // The meshes are toggled only on a change. lastMouthHidden starts false, so they are first
        // disabled on the first hidden frame.
        bool mouthHidden = !hideMyHead.neverHide;
        if (mouthHidden != lastMouthHidden)
        {
          lastMouthHidden = mouthHidden;
          foreach (var t in mouthTransforms)
            t.gameObject.SetActive(!mouthHidden);
        }
        // The owner's own mouth is only positioned while the head is shown
        if (!hideMyHead.neverHide)
        {
          return;
        }
    }
    // Move the mouth meshes with the head and the proxy's opening angle
    foreach (var t in mouthTransforms)
    {
        // A proxy angle of 60 (fully open) moves each mesh 0.06 back along its forward, and an
        // angle of 0 leaves it at the offset position.
        t.position = headTransform.position;
        t.rotation = headTransform.rotation * Quaternion.Euler(mouthLocalRot);
        // Working around a mirrored bone transform.
        t.localScale = new Vector3(1, -1, 1);
        // Translating the local offset into world space, then positioning with it.
        t.position += mouthLocalPos.x * t.right + mouthLocalPos.y * t.up + mouthLocalPos.z * t.forward;
        // Opening/closing of mouth
        t.position -= t.forward * (mouthProxy.Value.transform.localEulerAngles.x * 0.06f / 60);
    }
  }
}
