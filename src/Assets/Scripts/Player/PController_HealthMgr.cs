/*
 * Shows a player's death and lets its owner leave afterwards. Each LatePerform compares health
 * with the last value seen. A drop to zero or below turns on the death camera, plays the death
 * animation and shows dead eyes, and a rise above zero hides the camera again. While dead, the
 * owner orbits the death camera with look input, pulls it in front of obstacles and writes its
 * angles and distance to a networked proxy. Other clients read that proxy back to place their copy
 * of the camera. After three seconds, the owner can press Select to have the server destroy the
 * player.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class PController_HealthMgr : PController
{
    /// <summary>
    /// The instance owned by the local client, set and cleared as ownership changes.
    /// </summary>
    public static PController_HealthMgr me;

    [HideInInspector]
    public Health health;

    public CameraPoint deathCamera;

    /// <summary>
    /// Networked object, spawned by the server for the owner, that carries the death camera's
    /// angles and distance to other clients.
    /// </summary>
    public readonly SyncVar<NetworkObject> deathCamProxy = new();
    /// <summary>
    /// Starts true so that the first positive health value seen turns the death camera off.
    /// </summary>
    bool deathCamActive = true;

    InputAction lookAction;
    InputAction actionClick;

    int lastHealth;
    float deathTime;
    GameObject deadEyes;
    bool fateAccepted;

    void OnEnable()
    {
        lookAction = InputSystem.actions.FindAction("Look");
        actionClick = InputSystem.actions.FindAction("Select");

        health = GetComponent<Health>();
        // The dead-eyes child must exist at this path, and it stays hidden until death.
        deadEyes = transform.Find("character/eyes_dead").gameObject;
        deadEyes.SetActive(false);
    }

    public override void OnOwnershipClient(FishNet.Connection.NetworkConnection prevOwner)
    {
        if (IsOwner)
            me = this;
        else if (me == this)
            me = null;
    }

    public override void OnOwnershipServer(FishNet.Connection.NetworkConnection prevOwner)
    {
        deathCamProxy.Value?.GiveOwnership(Owner);
    }

    public override void ServerInit()
    {
        deathCamProxy.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
        // Spawned with the player's owner so that client can write the camera pose.
        Spawn(deathCamProxy.Value.gameObject, Owner);
    }

    public override void ServerDestroy()
    {
        Despawn(deathCamProxy.Value);
        deathCamProxy.Value = null;
    }

    public override bool ShouldRun()
    {
        return true;
    }

    public override bool ShouldLookInputBeActive()
    {
        // This controller wants look and movement input only for the owner, and only while the
        // last seen health is zero or below.
        return IsOwner && !(lastHealth > 0);
    }

    public override bool ShouldMovementInputBeActive()
    {
        return IsOwner && !(lastHealth > 0);
    }

    RaycastHit[] hitResults = new RaycastHit[100];
    public override void LatePerform()
    {
        if (deathCamProxy.Value == null) return; // not spawned yet

        // A max hp of zero means the health values have not arrived yet.
        if (health.maxHp.Value == 0) return; // not initialized yet

        if (lastHealth != health.hp.Value)
        {
            lastHealth = health.hp.Value;
            if (lastHealth <= 0 && !deathCamActive)
            {
                deathCamActive = true;

                deathCamera.gameObject.SetActive(true);
                var r = deathCamera.gameObject.GetComponent<Renderer>();
                r.sharedMaterial.SetInt("_PrintYCutoffSet", 0);
                // The owner does not see the death camera's own renderer, but everyone else does.
                r.enabled = !IsOwner;

                mgr.animator.SetTrigger("Dead");
                deadEyes.SetActive(true);

                deathTime = Time.time;
            }
            else if (lastHealth > 0 && deathCamActive)
            {
                deathCamActive = false;
                {
                    deathCamera.gameObject.SetActive(false);
                }
            }
        }

        if (deathCamActive)
        {
            // Tips the character back over 0.3 seconds. At 0.15 s after death, deathMag is 0.5 and
            // the X angle is -45.
            var deathMag = Mathf.Clamp01((Time.time - deathTime) / 0.3f);
            mgr.animator.transform.localEulerAngles = mgr.animator.transform.localEulerAngles.WithX(-90 * deathMag);

            if (IsOwner)
            {
                if (Time.time > deathTime + 3)
                {
                    // The prompt appears three seconds after death and stays until the fate is
                    // accepted.
                    InteractionDisplay.overrideActionText = fateAccepted ? null : "Accept Your Fate";
                    if (actionClick.WasPressedThisFrame())
                    {
                        fateAccepted = true;
                        InteractionDisplay.overrideActionText = null;
                        MoveOn();
                    }
                }

                if (!DiegeticEscapeMenu.showing)
                {
                    var mouseSense = EscapeMenuMouseSense.Sense;
                    var lookInput = lookAction.ReadValue<Vector2>();
                    // Euler X comes back in the range 0 to 360, so values above 180 are mapped
                    // down for the clamp to work. For example, 350 becomes -10.
                    var prevX = deathCamera.transform.localEulerAngles.x - ((deathCamera.transform.localEulerAngles.x > 180) ? 360 : 0);
                    var newXAngle = Mathf.Clamp(prevX - lookInput.y * mouseSense, -89, 89);
                    var newYAngle = deathCamera.transform.localEulerAngles.y + lookInput.x * mouseSense;
                    deathCamera.transform.localEulerAngles = new Vector3(newXAngle, newYAngle, 0);

                    deathCamera.transform.localPosition = Vector3.zero;
                    // Casts backwards from the player along the camera for up to 3 units, ignoring
                    // triggers. It keeps the nearest hit whose collider has no
                    // PController_TerrainExclHandler, and with no such hit the camera sits the
                    // full 3 units away.
                    var hits = Physics.RaycastNonAlloc(new Ray(transform.position, -deathCamera.transform.forward), hitResults, 3, ~0, QueryTriggerInteraction.Ignore);
                    var hitT = 3f;
                    for (int i = 0; i < hits; ++i)
                    {
                        var hit = hitResults[i];
                        if (hit.collider.GetComponent<PController_TerrainExclHandler>() == null && hit.distance < hitT)
                        {
                            hitT = hit.distance;
                        }
                    }
                    deathCamera.transform.position -= deathCamera.transform.forward * hitT;

                    deathCamProxy.Value.transform.localEulerAngles = deathCamera.transform.localEulerAngles;
                    // Only z carries the distance, which other clients read back below.
                    deathCamProxy.Value.transform.localPosition = Vector3.forward * hitT;
                }
            }
            else
            {
                // Non-owners rebuild the same pose from the proxy by copying the angles and then
                // pulling back along forward by the stored distance.
                deathCamera.transform.localEulerAngles = deathCamProxy.Value.transform.localEulerAngles;
                deathCamera.transform.localPosition = Vector3.zero;
                deathCamera.transform.position -= deathCamera.transform.forward * deathCamProxy.Value.transform.localPosition.z;
            }
        }
    }

    [ServerRpc]
    void MoveOn()
    {
        // Runs on the server when the owner accepts their fate.
        Destroy(gameObject);
    }
}
