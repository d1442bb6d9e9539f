/*
 * Drives a hardpoint turret. Whoever has the camera at this gun aims and fires locally, while the
 * server spawns a network transform proxy whose rotation carries the aim to everyone else. The
 * server hands proxy ownership to the seat's current sitter. The owner writes its aim into the
 * proxy, and other clients read it back each LateUpdate. Firing spawns a local bullet at once,
 * then a server RPC drains ammo and relays the shot to other clients, who fast-forward their copy
 * by the elapsed time; empty-ammo clicks relay only the trigger sound.
 */
using System.Linq;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.VFX;

public class HardpointGunBehavior : NetworkBehaviour
{
    public GameObject bulletPrefab;
    public float bulletSpeed;
    public CameraPoint camControlPoint;
    public Light pointLight;
    public readonly SyncVar<NetworkObject> lookProxy = new();
    public float localLastShootTime;
    public VisualEffect muzzleFlash;

    [HideInInspector]
    public GunnerSeat seat;

    InputAction lookAction;
    InputAction clickAction;
    Transform gunTransform;
    Vector2 localRot;
    AudioSource audioSource;
    RenderedSubTile rst;

    float originalLightStrength;
    bool serverInited;
    bool lastLightEnabled;


    void OnEnable()
    {
        lookAction = InputSystem.actions.FindAction("Look");
        clickAction = InputSystem.actions.FindAction("Select");
        rst = GetComponentInParent<RenderedSubTile>();
        gunTransform = transform.Find("Barrel");
        audioSource = GetComponent<AudioSource>();
        gameObject.AddComponent<AudioEffectsManager>();
        originalLightStrength = pointLight.intensity;
    }
    void OnDisable()
    {
        // serverInited is set only in the server branch of Update, so only the instance that
        // spawned the proxy despawns it.
        if (serverInited && lookProxy.Value != null)
        {
            Despawn(lookProxy.Value);
            lookProxy.Value = null;
        }
    }
    void Update()
    {
        // The muzzle light fades over a third of a second; 0.15 s after a shot, br = 1 - 0.45 =
        // 0.55 of the original intensity.
        float br = Mathf.Clamp01(1 - (Time.time - localLastShootTime) * 3);
        bool en = br > 0;
        if (en != lastLightEnabled)
        {
            pointLight.enabled = en;
            lastLightEnabled = en;
        }
        pointLight.intensity = originalLightStrength * br;
        if (!IsServerInitialized) return;
        if (lookProxy.Value == null)
        {
            serverInited = true;
            lookProxy.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
            Spawn(lookProxy.Value.gameObject, Owner);
        }
        if (!seat) return;
        // Ownership moves only when the sitter differs and is found in session info; when the
        // lookup fails, the proxy keeps its current owner.
        if (seat.sitterConnId.Value != lookProxy.Value.OwnerId && SessionInfo.TryGetPlayerInfo(seat.sitterConnId.Value, out var info))
        {
            lookProxy.Value.GiveOwnership(info.conn);
        }
    }
    void LateUpdate()
    {
        if (lookProxy.Value == null) return;
        // Without the camera here, aim follows the synced proxy, so another player's aiming is
        // shown.
        if (!camControlPoint.IsCameraHere)
        {
            localRot = lookProxy.Value.transform.localEulerAngles.XY();
        }
        else
        {
            var inp = CameraMgr.ReadInputIfActive<Vector2>(lookAction, camControlPoint);
            float newXRot = localRot.x, newYRot = localRot.y;
            float sense = EscapeMenuMouseSense.Sense;
            // Pitch stays between 0 (level) and -89, which tilts the barrel upward; yaw is
            // unbounded.
            newXRot = Mathf.Clamp(newXRot - inp.y * sense, -89, 0);
            newYRot += inp.x * sense;
            if (newXRot != localRot.x || newYRot != localRot.y)
            {
                localRot = new(newXRot, newYRot);
                // Only the owner's write reaches the proxy and is replicated; otherwise the new
                // aim stays local.
                if (lookProxy.Value.IsOwner)
                    lookProxy.Value.transform.localEulerAngles = localRot;
            }

        }
        transform.localEulerAngles = new(0, localRot.y, 0);
        gunTransform.localEulerAngles = new(localRot.x, 0, 0);
        // Firing needs the camera here and the turret below a height of 750.
        if (camControlPoint.IsCameraHere && transform.position.y < 750f && clickAction.WasPressedThisFrame())
            ShootClicked();

    }
    public void ShootClicked()
    {
        // Slot 0 of the seat's ammo container is the ammunition; when it is missing or drained, a
        // shot only clicks locally and asks the server to click for others.
        if (seat.ammoContainer[0] == null || seat.ammoContainer[0].durability <= 0)
        {
            seat.triggerAudio.Play();
            ClickServer();
            return;
        }
        var momentum = rst.Sub.velSync.Value.transform.localPosition;
        audioSource.Play();
        muzzleFlash.Play();
        var bullet = Instantiate(bulletPrefab, camControlPoint.transform.position, camControlPoint.transform.rotation).GetComponent<BulletBehavior>();
        bullet.momentum = momentum;
        bullet.speed = bulletSpeed;
        camControlPoint.shakeIntensity = 1;
        camControlPoint.shakeTime = 0.1f;
        localLastShootTime = Time.time;
        seat.triggerAudio.Play();
        bullet.onHit += OnHit;

        ShootServer(momentum, camControlPoint.transform.position, camControlPoint.transform.rotation, ServerTimeManager.ToServerTime(Time.time));
    }
    void OnHit(Vector3 pos, int sub)
    {

    }
    [ServerRpc(RequireOwnership = false)]
    void ShootServer(Vector3 worldMomentum, Vector3 pos, Quaternion rot, float serverTime, NetworkConnection caller = null)
    {
        if (seat.ammoContainer[0] != null)
        {
            // Each shot costs 0.05 durability, so a full item gives about twenty shots before the
            // click path.
            seat.ammoContainer[0].durability = Mathf.Clamp01(seat.ammoContainer[0].durability - 0.05f);
            ContainerManager.SERVER_MarkDirty(seat.ammoContainer.containerId.Value, 0);
        }

        // The caller is skipped because it already spawned its own bullet.
        foreach (var p in SessionInfo.instance.playerInfos)
            if (p.conn != caller)
                OtherPlayerShot(p.conn, worldMomentum, pos, rot, serverTime);
    }
    [TargetRpc]
    void OtherPlayerShot(NetworkConnection _conn, Vector3 worldMomentum, Vector3 pos, Quaternion rot, float serverTime)
    {
        audioSource.Play();
        muzzleFlash.Play();
        var bullet = Instantiate(bulletPrefab, pos, rot).GetComponent<BulletBehavior>();
        bullet.momentum = worldMomentum;
        bullet.speed = bulletSpeed;
        // A shot that arrives 0.05 s after it was fired is moved forward 0.05 s; a negative gap
        // clamps to zero.
        bullet.Move(Mathf.Max(0, Time.time - ServerTimeManager.ToLocalTime(serverTime)));
        camControlPoint.shakeIntensity = 1;
        camControlPoint.shakeTime = 0.1f;
        localLastShootTime = Time.time;
        seat.triggerAudio.Play();
    }
    [ServerRpc(RequireOwnership = false)]
    void ClickServer(NetworkConnection caller = null)
    {
        foreach (var p in SessionInfo.instance.playerInfos)
            if (p.conn != caller)
                OtherPlayerClick(p.conn);
    }
    [TargetRpc]
    void OtherPlayerClick(NetworkConnection _conn)
    {
        seat.triggerAudio.Play();
    }
}
