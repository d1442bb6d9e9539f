/*
 * Implements a tank-gun aiming mode for the owner while ADS is held with a "tank_gun" item
 * selected. It handles screen-edge turning, places the right hand along a lowered cursor ray, and
 * on each rate-limited Select press raycasts up to 20 units from the camera. A shot spawns a
 * networked hit explosion and muzzle flash, notifies any Shootable, and shakes the camera. Shot
 * audio plays on every instance from a counter: the owner counts locally, Shoot increments the
 * shotCount SyncVar, and others play a clip whenever the counter passes lastPlayedShotCount.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing.Helping;
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_TankGuns : PController
{
    InputAction useAction;
    InputAction actionClick;
    PController_HandSync handSync;
    P_PlayerInvController inv;
    PController_Look lookController;
    public Texture2D reticle;
    public float fireDelay = 0.4f;
    float lastFireTime;
    public List<AudioClip> shotClips;
    AudioSource audioSource;
    public readonly SyncVar<int> shotCount = new SyncVar<int>();
    int ownerShotCount;
    int lastPlayedShotCount;

    public GameObject muzzleFlashPrefab;
    public LayerMask collisionMask;
    public GameObject bulletHitExplosionPrefab;

    void OnEnable()
    {
        useAction = InputSystem.actions.FindAction("ADS");
        actionClick = InputSystem.actions.FindAction("Select");
        handSync = GetComponent<PController_HandSync>();
        inv = GetComponent<P_PlayerInvController>();
        lookController = GetComponent<PController_Look>();

        if (audioSource != null) return;    // added on the first enable
        audioSource = gameObject.AddComponent<AudioSource>();
        // Sound goes to the first mixer group matching "SoundFX", and a spatialBlend of 1 makes it
        // fully 3D.
        audioSource.outputAudioMixerGroup = AudioSystem.instance.mixer.FindMatchingGroups("SoundFX")[0];
        audioSource.spatialBlend = 1;
        audioSource.volume = 0.8f;

        gameObject.AddComponent<AudioEffectsManager>();
    }

    [ServerRpc] void Shoot() { shotCount.Value++; }

    public override bool ShouldLookInputBeActive()
    {
        if (!(useAction?.IsPressed() ?? false)) return false;
        if (inv.UsableSelectedItem?.def?.Get<UseData>()?.useType != "tank_gun") return false;
        if (Seat.anyActiveSeats) return false;
        if (DiegeticEscapeMenu.showing) return false;
        return true;
    }

    public override bool ShouldRun() => true;

    RaycastHit[] raycastHits = new RaycastHit[100];

    public override void Perform()
    {
        var sc = IsOwner ? ownerShotCount : shotCount.Value;
        // Several shots arriving in one frame play a single clip, because lastPlayedShotCount
        // jumps straight to the new count.
        if (sc > lastPlayedShotCount)
        {
            lastPlayedShotCount = sc;
            audioSource.clip = shotClips[Random.Range(0, shotClips.Count)];
            audioSource.Play();
        }

        if (!IsOwner) return;

        var controllingCursor = mgr.activeLookInputController == this;
        CursorManager.SetCursorRequested(this, controllingCursor, reticle: reticle);
        if (!controllingCursor) return;

        // A cursor outside the window skips aiming, hand placement and shooting for this frame.
        if (MouseFix.pos.x < 0 || MouseFix.pos.x >= Screen.width || MouseFix.pos.y < 0 || MouseFix.pos.y >= Screen.height) return;
        var screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        var diffFromScreenCenter = MouseFix.pos - screenCenter;
        var screenHalfHeight = Screen.height * 0.5f; // how far mouse can go in each y-direction
        // Horizontal travel is limited to a 16:9 area; at 2560x1080, the half width is 960 and the
        // edge band is 0.2 × 540 = 108, so x turning ramps from an offset of 852 to 960.
        var screenHalfWidth = Mathf.Min(Screen.width, Screen.height * 16 / 9f) * 0.5f; // how far mouse can go in each x-direction
        var invCornerRadiusPropW = 0.2f * Mathf.Min(screenHalfHeight, screenHalfWidth);
        var diffCloseToEdgeMouseEffect = new Vector2(
            Mathf.Sign(diffFromScreenCenter.x) * Mathf.Clamp01((Mathf.Abs(diffFromScreenCenter.x) - screenHalfWidth + invCornerRadiusPropW) / invCornerRadiusPropW),
            Mathf.Sign(diffFromScreenCenter.y) * Mathf.Clamp01((Mathf.Abs(diffFromScreenCenter.y) - screenHalfHeight + invCornerRadiusPropW) / invCornerRadiusPropW)
        );
        lookController.overrideInput = diffCloseToEdgeMouseEffect * 4000 * Time.deltaTime;

        // The hand ray keeps the cursor's x, halves y and drops it by 20% of the screen height;
        // only the nearest solid non-player hit under 0.6 shortens the hand distance.
        var ray = mgr.ScreenPointToRay(new Vector2(MouseFix.pos.x, Mathf.Max(0, MouseFix.pos.y * 0.5f - Screen.height * 0.2f)));
        var hits = Physics.RaycastNonAlloc(ray, raycastHits, 1.0f, collisionMask, QueryTriggerInteraction.Collide);
        var rayDist = 0.6f;
        for (var i = 0; i < hits; i++)
        {
            var hit = raycastHits[i];
            if (hit.collider.isTrigger || hit.distance >= rayDist
                || hit.collider.gameObject.GetComponentInParent<PControllerManager>() != null
                || hit.collider.gameObject.TryGetComponent<PControllerManager>(out _)
                || hit.collider.gameObject == mgr.physicsProxy.gameObject) continue;
            rayDist = hit.distance;
        }
        var dirScaleFactor = Mathf.Max(0.2f, Vector3.Dot(ray.direction, mgr.animator.transform.forward));
        var rhLocOrig = Mathf.Min(rayDist, 1 - 0.5f * Mathf.Clamp01(ray.direction.y), 0.65f / dirScaleFactor) * ray.direction;
        var rhLocOrigWP = ray.origin + rhLocOrig;
        handSync.MoveRightHandTo(rhLocOrigWP);

        // Fires once per click rather than while held, at most once per fireDelay.
        if (actionClick.WasPressedThisFrame() && Time.time - lastFireTime > fireDelay)
        {
            lastFireTime = Time.time;

            var shotRay = Camera.main.ScreenPointToRay(MouseFix.pos);
            // The ray starts 0.5 units ahead of the camera and ignores triggers.
            shotRay.origin += shotRay.direction * 0.5f;
            if (Physics.Raycast(shotRay, out var hit, 20, collisionMask, QueryTriggerInteraction.Ignore))
            {
                var bulletHitExplosion = Instantiate(bulletHitExplosionPrefab);
                bulletHitExplosion.transform.position = hit.point;
                // A random unit vector projected onto the hit plane gives the explosion a random
                // heading along the surface, with its up axis along the normal.
                var randomNormal = Random.onUnitSphere; randomNormal = (randomNormal - hit.normal * Vector3.Dot(hit.normal, randomNormal)).normalized;
                bulletHitExplosion.transform.rotation = Quaternion.LookRotation(randomNormal, hit.normal);
                Spawn(bulletHitExplosion);

                var hittable = hit.collider.GetComponentInParent<Shootable>();
                if (hittable) hittable.ClientShotAt(hit.point, shotRay.direction);
            }

            // The local count rises first, so the owner's next Perform plays the shot sound
            // without waiting for the SyncVar.
            ownerShotCount++;
            Shoot();
            var cp = GetComponentInChildren<CameraPoint>();
            cp.shakeIntensity = 1;
            cp.shakeTime = 0.3f;
            var muzzleFlash = Instantiate(muzzleFlashPrefab);
            var gunProd = handSync.lastRenderedRHWP - transform.position;
            // The flash sits 0.3 units out along the flattened direction from the body to the
            // rendered hand, and 0.05 units along the camera's up axis.
            gunProd = (gunProd - Vector3.up * gunProd.y).normalized;
            muzzleFlash.transform.position = handSync.lastRenderedRHWP + gunProd * 0.3f + Camera.main.transform.up * 0.05f;
            muzzleFlash.transform.rotation = Quaternion.LookRotation(shotRay.direction);
            Spawn(muzzleFlash);
        }
    }
}
