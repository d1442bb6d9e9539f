// Things in the sub and on the deck: the door, light switch and ceiling light, the helm's and the radar's seats, the gunner
// seat, the hardpoint gun and its bullet, the radar (tile prefabs, placed by SubLayout), and in the "Game" scene a seat,
// the microwave and the tutorial screen on the deck, to the body's left as it is printed.
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;

public static partial class Scenes
{
    static GameObject bulletPrefab;

    static partial void ThingPrefabs()
    {
        // Clicks pass through the sub's solid interior boxes (its rigidbody's pieces, on the sub physics layer).
        var interactor = playerPrefab != null ? playerPrefab.GetComponent<PController_Interactor>() : null;
        if (interactor != null) interactor.interactableLayerMask = interactor.interactableLayerMask & ~(1 << SubPhysLayer);

        // Door (tile 7): two cells high on its cell's +z face, solid until open; hears the water (AudioEffectsManager).
        var door = Tile("DoorTile");
        door.AddComponent<DoorInteractable>();
        var doorBox = door.AddComponent<BoxCollider>();
        doorBox.center = new Vector3(0, 1, 0.5f);
        doorBox.size = new Vector3(1, 2, 0.1f);
        var hiss = door.AddComponent<AudioSource>();
        hiss.clip = new AudioClip { name = "DoorHiss" };
        hiss.playOnAwake = false;
        door.AddComponent<AudioEffectsManager>();
        Obj("Panel", door.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = new Material { name = "Door" };

        // Light switch (tile 8, channel 0) on its cell's -x wall.
        var sw = Tile("LightSwitchTile").AddComponent<LightSwitchBehavior>();
        sw.gameObject.AddComponent<AudioSource>();
        var swBox = sw.gameObject.AddComponent<BoxCollider>();
        swBox.center = new Vector3(-0.45f, 1.2f, 0);
        swBox.size = Vector3.one * 0.2f;
        swBox.isTrigger = true;
        sw.indicator = Obj("Indicator", sw.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        sw.pole = Obj("Pole", sw.transform).transform;
        sw.matOn = new Material { name = "SwitchOn" };
        sw.matOff = new Material { name = "SwitchOff" };
        sw.clipOn = new AudioClip { name = "SwitchOn" };
        sw.clipOff = new AudioClip { name = "SwitchOff" };

        // Ceiling light (tile 5): a swinging lamp with a light and a box light.
        var lamp = Obj("Lamp", ceilingLightTilePrefab.transform, typeof(CeilingLightBehavior));
        lamp.transform.localPosition = new Vector3(0, 0.95f, 0);
        Obj("LampLight", lamp.transform, typeof(Light));
        Obj("LampBoxLight", lamp.transform, typeof(BoxLight)).GetComponent<BoxLight>().isBoxLight = true;

        // The helm's driver's seat and the radar's seat: clicked to sit.
        SeatClicker(helmTilePrefab.GetComponentInChildren<DriversSeat>(), "Drive", new Vector3(0, 0.5f, 0.4f));

        // Bullet and hardpoint gun (tile 35): yaw on the tile, pitch on its barrel, the gunner's view at the muzzle.
        bulletPrefab = Prefab("Bullet", typeof(BulletBehavior));
        var gun = gunHardpointTilePrefab.AddComponent<HardpointGunBehavior>();
        var shot = gun.gameObject.AddComponent<AudioSource>();
        shot.clip = new AudioClip { name = "GunShot" };
        shot.playOnAwake = false;
        gun.bulletPrefab = bulletPrefab;
        gun.bulletSpeed = 40;
        var barrel = Obj("Barrel", gun.transform);
        barrel.transform.localPosition = new Vector3(0, 0.5f, 0);
        gun.camControlPoint = Obj("CameraPoint", barrel.transform, typeof(CameraPoint)).GetComponent<CameraPoint>();
        gun.camControlPoint.transform.localPosition = new Vector3(0, 0.3f, 0.8f);
        gun.camControlPoint.priority = 7;
        gun.camControlPoint.blurryUnderWater = true;
        gun.pointLight = Obj("MuzzleLight", barrel.transform, typeof(Light)).GetComponent<Light>();
        gun.muzzleFlash = Obj("MuzzleFlash", barrel.transform, typeof(VisualEffect)).GetComponent<VisualEffect>();

        // Gunner seat (tile 9, channel 0): finds the gun of its channel; its ammo slot starts with a full battery (a cell).
        var gunner = Obj("GunnerSeat", Tile("GunnerSeatTile").transform, typeof(GunnerSeat), typeof(ContainerSpawner), typeof(DiegeticContainer))
            .GetComponent<GunnerSeat>();
        gunner.content = Obj("Content", gunner.transform).transform;
        gunner.triggerAudio = gunner.gameObject.AddComponent<AudioSource>();
        gunner.triggerAudio.clip = new AudioClip { name = "Trigger" };
        gunner.ammoContainer = gunner.GetComponent<ContainerSpawner>();
        gunner.ammoContainer.data = new ContainerData { slotCount = 1, slotRestrictions = new[] { new ItemSlotRestriction { spriteName = "", allowedTypeIds = new[] { Battery } } } };
        gunner.ammoContainer.initialItems.Add(new Item { id = Battery, count = 1, durability = 1 });
        gunner.ammoContainer.debugName = "GunAmmo";
        var ammo = Obj("AmmoSlot", gunner.transform, typeof(BoxCollider), typeof(Diegetic_InteractableSlot), typeof(Diegetic_ItemRenderer));
        ammo.transform.localPosition = new Vector3(0.35f, 0.8f, 0);
        ammo.GetComponent<BoxCollider>().size = Vector3.one * 0.25f;
        ammo.GetComponent<BoxCollider>().isTrigger = true;
        SeatClicker(gunner, "Man the gun");

        // Radar (tile 6): an orbit camera round a target, the radar display, and a seat that looks through it.
        var target = Obj("RadarTarget", radarTilePrefab.transform).transform;
        target.localPosition = new Vector3(0, 1.2f, 0);
        var radar = Obj("Radar", radarTilePrefab.transform, typeof(Camera), typeof(AudioSource), typeof(Prototype_RadarCamCubemapExtras))
            .GetComponent<Prototype_RadarCamCubemapExtras>();
        radar.transform.localPosition = target.localPosition;
        radar.pingSound = new AudioClip { name = "Ping" };
        radar.mesh = new Mesh();
        radar.dotInstanceCubeMapShader = new Shader();
        var orbit = Obj("OrbitCam", radarTilePrefab.transform, typeof(CameraPoint), typeof(Prototype_OrbitCam)).GetComponent<Prototype_OrbitCam>();
        orbit.target = target;
        orbit.radar = radar;
        orbit.GetComponent<CameraPoint>().priority = 7;
        var radarSeat = Obj("RadarSeat", radarTilePrefab.transform, typeof(Seat)).GetComponent<Seat>();
        radarSeat.cameraPoint = orbit.GetComponent<CameraPoint>();
        SeatClicker(radarSeat, "Use the radar");
    }

    // A seat's spot, hand spots and a clickable box (on the seat, or the controls ahead of it).
    static void SeatClicker(Seat seat, string text, Vector3? clickAt = null)
    {
        if (seat.spot == null) seat.spot = Obj("Spot", seat.transform).transform;
        if (seat.rightHandSpot == null) seat.rightHandSpot = Obj("RightHand", seat.transform).transform;
        if (seat.leftHandSpot == null) seat.leftHandSpot = Obj("LeftHand", seat.transform).transform;
        seat.rightHandSpot.localPosition = new Vector3(0.25f, 1.1f, 0.4f);
        seat.leftHandSpot.localPosition = new Vector3(-0.25f, 1.1f, 0.4f);
        var click = Obj("SeatInteractor", seat.transform, typeof(BoxCollider), typeof(SeatInteractor));
        click.transform.localPosition = clickAt ?? new Vector3(0, 0.3f, 0);
        click.GetComponent<BoxCollider>().size = Vector3.one * 0.5f;
        click.GetComponent<BoxCollider>().isTrigger = true;
        click.GetComponent<SeatInteractor>().seatDisplayText = text;
        click.GetComponent<SeatInteractor>().seatDisplayTextTaken = "Taken";
    }

    static partial void ThingScene()
    {
        // A teleporter beside the deck's two, down to the helm of the sub resting on the seabed ("Teleport to the sub" goes
        // over its roof).
        var tp = Obj("SunkSubTeleporter", null, typeof(NetworkObject), typeof(DebugTPInteractor)).AddComponent<BoxCollider>();
        tp.transform.position = new Vector3(1.5f, Deck + 1.6f, 1.5f);
        tp.size = new Vector3(0.6f, 0.6f, 0.2f);
        tp.isTrigger = true;
        tp.GetComponent<DebugTPInteractor>().actionText = "Teleport to the sunk sub";
        tp.GetComponent<DebugTPInteractor>().dest = Obj("SunkSubTPTarget", null, typeof(DebugTPTarget)).transform;
        tp.GetComponent<DebugTPInteractor>().dest.position = new Vector3(0, -0.9f, 2);

        // A seat on the deck behind-left of the print spot (0, Deck, -1), facing +z.
        var seat = Obj("DeckSeat", null, typeof(NetworkObject), typeof(Seat)).GetComponent<Seat>();
        seat.transform.position = new Vector3(-1.6f, Deck, -2f);
        seat.cameraPoint = Obj("CameraPoint", seat.transform, typeof(CameraPoint)).GetComponent<CameraPoint>();
        seat.cameraPoint.transform.localPosition = Vector3.up * 1.2f;
        SeatClicker(seat, "Sit");

        // The microwave on the deck left of the print spot, its front (buttons, slot, the blueprint's label) facing +x.
        var mw = Obj("Microwave", null, typeof(NetworkObject), typeof(MicrowaveBehavior)).GetComponent<MicrowaveBehavior>();
        mw.transform.position = new Vector3(-1.3f, Deck + 0.6f, -0.3f);
        var slot = Obj("BlueprintSlot", mw.transform, typeof(BoxCollider), typeof(ContainerSpawner), typeof(DiegeticContainer),
            typeof(Diegetic_InteractableSlot), typeof(Diegetic_ItemRenderer));
        slot.transform.localPosition = new Vector3(0.2f, 0.2f, 0);
        slot.transform.localRotation = Quaternion.Euler(0, 90, 0);
        slot.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
        slot.GetComponent<BoxCollider>().isTrigger = true;
        mw.blueprintSlot = slot.GetComponent<ContainerSpawner>();
        mw.blueprintSlot.data = new ContainerData { slotCount = 1, slotRestrictions = new ItemSlotRestriction[0] };
        mw.blueprintSlot.initialItems.Add(new Item { id = Blueprint, count = 1, durability = Knife });
        mw.blueprintSlot.debugName = "MicrowaveSlot";
        mw.printOutputSpot = Obj("Output", mw.transform).transform;
        mw.printOutputSpot.localPosition = new Vector3(0.5f, -0.6f, 0);
        mw.matPrintBlocked = new Material { name = "PrintBlocked" };
        mw.matPrintReady = new Material { name = "PrintReady" };
        mw.microwaveButton = MicrowaveBtn("StartButton", mw.transform, new Vector3(0.2f, 0, 0.25f));
        mw.resetButton = MicrowaveBtn("CloseButton", mw.transform, new Vector3(0.2f, 0, -0.25f));
        mw.sourceShredder = Obj("Shredder", mw.transform, typeof(AudioSource)).GetComponent<AudioSource>();
        mw.sourceMicrowave = Obj("Hum", mw.transform, typeof(AudioSource)).GetComponent<AudioSource>();
        mw.door = Obj("Door", mw.transform).transform;
        mw.microwaveLight = Obj("Light", mw.transform, typeof(Light)).GetComponent<Light>();

        // The tutorial screen left of the print spot at eye height, facing the body turned left (-x); states move it a little.
        var screen = Obj("TutorialScreen", null, typeof(NetworkObject), typeof(TutorialScreenBehavior)).GetComponent<TutorialScreenBehavior>();
        screen.movementAudioSource = screen.gameObject.AddComponent<AudioSource>();
        for (int i = 0; i < 5; i++)
        {
            var at = Obj("TutorialState" + i, null).transform;
            at.position = new Vector3(-1.4f, Deck + 1.5f, -1f + 0.02f * i);
            screen.stateLocations.Add(at);
            screen.stateScreens.Add(Obj("Screen" + i, screen.transform));
        }
        var canvas = Obj("Canvas", screen.transform, typeof(RectTransform), typeof(Canvas)).transform;
        canvas.rotation = Quaternion.Euler(0, -90, 0);
        screen.btnState0 = CanvasBtn("BtnStart", canvas, -0.2f, 0.1f);
        screen.btnState1 = CanvasBtn("BtnNext", canvas, 0, 0.1f);
        screen.btnAnimal1 = CanvasBtn("BtnAnimal1", canvas, 0.2f, 0.1f);
        screen.btnAnimal2 = CanvasBtn("BtnAnimal2", canvas, -0.1f, -0.1f);
        screen.btnAnimal3 = CanvasBtn("BtnAnimal3", canvas, 0.1f, -0.1f);
        var deposit = Obj("ShapeDeposit", screen.transform, typeof(BoxCollider), typeof(ContainerSpawner), typeof(DiegeticContainer), typeof(Diegetic_InteractableSlot));
        deposit.transform.localPosition = new Vector3(0, -0.4f, 0);
        deposit.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
        deposit.GetComponent<BoxCollider>().isTrigger = true;
        var cs = deposit.GetComponent<ContainerSpawner>();
        cs.data = new ContainerData { slotCount = 1, slotRestrictions = new ItemSlotRestriction[0] };
        cs.debugName = "ShapeDeposit";
        screen.shapeDepositSlots.Add(cs);
    }

    static MicrowaveButton MicrowaveBtn(string name, Transform parent, Vector3 local)
    {
        var b = Obj(name, parent, typeof(BoxCollider), typeof(MeshRenderer), typeof(MicrowaveButton));
        b.transform.localPosition = local;
        b.GetComponent<BoxCollider>().size = Vector3.one * 0.12f;
        b.GetComponent<BoxCollider>().isTrigger = true;
        return b.GetComponent<MicrowaveButton>();
    }

    static WorldCanvasButton CanvasBtn(string name, Transform canvas, float x, float y)
    {
        var b = Obj(name, canvas, typeof(RectTransform), typeof(Image), typeof(WorldCanvasButton));
        b.transform.localPosition = new Vector3(x, y, 0);
        ((RectTransform)b.transform).sizeDelta = new Vector2(0.15f, 0.1f);
        b.GetComponent<Image>().color = Color.gray;
        return b.GetComponent<WorldCanvasButton>();
    }
}
