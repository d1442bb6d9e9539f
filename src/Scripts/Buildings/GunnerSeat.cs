/*
 * Holds two seat-side behaviours. The first is a look-driven turret that yaws its own transform
 * and pitches a child "Gun1". The second is a gunner seat that pairs itself with a hardpoint gun
 * tile on the same channel. The seat retries pairing on every update until the sub's tiler has
 * tiles and a matching tile is found. It then takes that tile's camera point and registers itself
 * on the tile's gun. Once paired, it copies the gun tile's rotation onto its content and adds a
 * recoil wobble timed from the gun's last local shot.
 */
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;

public class PrototypeShipWeaponController : MonoBehaviour
{
    float lookSensitivity = 45;
    float currentElevation = 180;
    InputAction lookAction;

    private void OnEnable()
    {
        lookAction = InputSystem.actions.FindAction("Look");
    }

    private void Update()
    {
        var gun = transform.Find("Gun1");

        // Handle Horizontal Rotation
        var inputValue = lookAction.ReadValue<Vector2>();
        float newAngle = transform.localEulerAngles.y + inputValue.x * lookSensitivity * Time.deltaTime;
        transform.localEulerAngles = new Vector3(0, newAngle, 0);

        // Handle Vertical Rotation
        currentElevation = Mathf.Clamp(currentElevation - inputValue.y * Time.deltaTime * lookSensitivity, 90, 225);
        gun.transform.rotation = Quaternion.Euler(currentElevation, transform.localEulerAngles.y, 0);
    }
}

public class GunnerSeat : Seat
{
    bool initialized;
    public Transform content;

    public AudioSource triggerAudio;

    public ContainerSpawner ammoContainer;

    RenderedSubTile gunTile;
    int channel = -1;
    RenderedSubTile rst;
    HardpointGunBehavior gun;
    protected override void SeatEnable()
    {
        rst = GetComponentInParent<RenderedSubTile>();
    }
    protected override void SeatUpdate()
    {
        if (gunTile != null)
        {
            // Elapsed time times 3, clamped, gives a window of about 0.33 s: the first 0.1 of it
            // ramps recoil up to 1, and the rest decays linearly to 0. For example, 0.1 s after a
            // shot the ratio is 0.3, giving 1 - 0.2/0.9 ≈ 0.78.
            float recoil = Mathf.Clamp01((Time.time - gun.localLastShootTime) * 3);
            if (recoil < 0.1f)
            {
                recoil = recoil * 10;
            }
            else
            {
                recoil = 1 - (recoil - 0.1f) / 0.9f;
            }

            // The sine wobble swings up to 15 degrees either side, scaled by the recoil envelope.
            content.localEulerAngles = gunTile.transform.localEulerAngles + Vector3.up * Mathf.Sin(Time.time * 14) * 15 * recoil;
        }
        if (initialized || rst.Sub.tiler.allTiles.Count == 0)
            return;
        channel = rst.Get<HardpointChannelData>().Channel;
        var tiles = new List<RenderedSubTile>();
        rst.Sub.tiler.TryGetTiles(35, tiles);
        foreach (var tile in tiles)
        {
            if (tile.Get<HardpointChannelData>()?.Channel == channel)
            {
                gunTile = tile;
                break;
            }
        }
        if (gunTile == null) return;
        initialized = true;
        cameraPoint = gunTile.GetComponentInChildren<CameraPoint>();
        gun = gunTile.GetComponent<HardpointGunBehavior>();
        gun.seat = this;
    }
}
