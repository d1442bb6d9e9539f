// The player area: the player body prefab that PlayerSpawner prints, Stuff's network transform proxy prefabs, the printer's
// arm, and the "Game" scene's deck above the sea with a ladder up to a loft, a teleporter and the action prompt.
using FishNet.Component.Transforming;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Audio;

public static partial class Scenes
{
    // The top of the deck the players stand on, just above the sea (SubPhysics.WATER_SURFACE_Y): below it is water.
    public const float Deck = 1250f;
    /// <summary>
    /// Layer 2 is Unity's built-in Ignore Raycast layer.
    /// </summary>
    const int IgnoreRaycast = 2;
    static GameObject transformProxyPrefab, netTransformProxyPrefab, sparkPrefab;

    static partial void PlayerPrefabs()
    {
        transformProxyPrefab = Prefab("NetworkTransformProxy", typeof(NetworkObject), typeof(NetworkTransform));
        netTransformProxyPrefab = Prefab("NetTransformProxy", typeof(NetworkObject), typeof(NetTransformProxy));
        // The network proxy spawns the NetworkTransform prefab as its dummy, so that prefab is
        // made first.
        netTransformProxyPrefab.GetComponent<NetTransformProxy>().dummyPrefab = transformProxyPrefab;
        sparkPrefab = Prefab("CarbonSpark", typeof(MeshRenderer));
        // The spark and its glow child are the prefab the printer's emitter fires.
        Obj("glow", sparkPrefab.transform, typeof(MeshRenderer));

        // The physics capsule's centre of 0.9 and height of 1.8 span from the feet to 1.8 m, with
        // a 0.35 m radius. This matches the body's trigger capsule below.
        var proxy = Prefab("PlayerPhysicsProxy", typeof(CharacterController));
        proxy.layer = IgnoreRaycast;
        var cc = proxy.GetComponent<CharacterController>();
        cc.center = Vector3.up * 0.9f;
        cc.height = 1.8f;
        cc.radius = 0.35f;
        // ItemPrefabs adds the starting inventory only if playerPrefab is set, so PlayerPrefabs
        // runs first.
        playerPrefab = PlayerBody(proxy);
    }

    /// <summary>
    /// Creates a named child with the given components at a local position and returns its
    /// transform, so calls can be nested to build chains of bones.
    /// </summary>
    static Transform At(string name, Transform parent, Vector3 local, params System.Type[] components)
    {
        var t = Obj(name, parent, components).transform;
        t.localPosition = local;
        return t;
    }

    /// <summary>
    /// Adds a player controller to the body and sets its priority.
    /// </summary>
    static T Controller<T>(GameObject body, int priority) where T : PController
    {
        var c = body.AddComponent<T>();
        c.priority = priority;
        return c;
    }

    /// <summary>
    /// Adds a child container spawner to the body, with its slot count and restrictions.
    /// </summary>
    static ContainerSpawner Container(Transform body, string name, int slots, params ItemSlotRestriction[] restrictions)
    {
        var spawner = Obj(name, body, typeof(ContainerSpawner)).GetComponent<ContainerSpawner>();
        spawner.data = new ContainerData { slotCount = slots, slotRestrictions = restrictions };
        return spawner;
    }

    // The body: its model and bones, camera points, physics and every controller (the highest priority claims input first).
    static GameObject PlayerBody(GameObject physicsProxy)
    {
        var body = Prefab("Player", typeof(NetworkObject), typeof(PControllerManager));
        body.layer = IgnoreRaycast;
        var mgr = body.GetComponent<PControllerManager>();
        mgr.physicsProxyPrefab = physicsProxy;
        // A kinematic rigidbody with a trigger capsule, so the body registers triggers without
        // being moved by physics.
        body.AddComponent<Rigidbody>().isKinematic = true;
        var trigger = body.AddComponent<CapsuleCollider>();
        trigger.isTrigger = true;
        trigger.center = Vector3.up * 0.9f;
        trigger.height = 1.8f;
        trigger.radius = 0.35f;

        var character = Obj("character", body.transform, typeof(Animator), typeof(NetworkObject));
        foreach (var part in new[] { "beard_01", "beard_02", "dive_suit", "eyebrows", "eyes_01", "eyes_02", "glasses_01", "glasses_02", "hair_01",
            "hair_02", "pants_01", "shorts_01", "shirt_01", "shirt_02", "body_arms", "body_legs", "body_torso", "body_head", "eyes_dead", "DiveSuit", "Helmet" })
            Obj(part, character.transform, typeof(SkinnedMeshRenderer));
        // The worn suit and helmet models start hidden.
        character.transform.Find("DiveSuit").gameObject.SetActive(false);
        character.transform.Find("Helmet").gameObject.SetActive(false);
        // Each bone is offset from its parent, so Hips is 0.9 m up, then Spine 1.0, Spine1 1.1 and
        // Spine2 1.2. Neck follows at 1.4 and Head at 1.5.
        var spine2 = At("Spine2", At("Spine1", At("Spine", At("Hips", Obj("Mini Simple Armature", character.transform).transform,
            Vector3.up * 0.9f), Vector3.up * 0.1f), Vector3.up * 0.1f), Vector3.up * 0.1f);
        var head = At("Head", At("Neck", spine2, Vector3.up * 0.2f), Vector3.up * 0.1f);
        var mouth = At("mouth", head, Vector3.zero, typeof(SkinnedMeshRenderer));
        // Each arm runs from a shoulder 0.15 m above Spine2 and 0.2 m to the side, with the elbow
        // and then the hand each 0.3 m lower. The array order is shoulder, elbow, hand, so
        // right[2] is the right hand.
        Transform[] Arm(string side, float x)
        {
            var shoulder = At(side + "Arm", spine2, new Vector3(x, 0.15f, 0));
            var elbow = At(side + "ForeArm", shoulder, Vector3.down * 0.3f);
            return new[] { shoulder, elbow, At(side + "Hand", elbow, Vector3.down * 0.3f) };
        }
        var right = Arm("Right", 0.2f);
        var left = Arm("Left", -0.2f);

        // The head camera is 1.6 m up with priority 5. The death camera has priority 10, so once
        // its object is activated it takes over.
        var eyes = At("HeadCamera", body.transform, Vector3.up * 1.6f, typeof(CameraPoint));
        var headCam = eyes.GetComponent<CameraPoint>();
        headCam.isActive = headCam.onlyIfOwner = headCam.allowsActions = true;
        headCam.priority = 5;
        var deathCam = At("DeathCamera", body.transform, Vector3.up, typeof(CameraPoint), typeof(MeshRenderer)).GetComponent<CameraPoint>();
        deathCam.isActive = deathCam.onlyIfOwner = true;
        deathCam.priority = 10;
        deathCam.gameObject.SetActive(false);
        var knees = At("Knees", body.transform, Vector3.up * 0.5f);

        mgr.animator = character.GetComponent<Animator>();
        mgr.headTransform = eyes;
        mgr.headCameraPoint = headCam;

        // Sync and rendering first (they follow what the others did); then physics, looking, pointing and using; death on top.
        Controller<PController_EquipmentRenderer>(body, 1).character = character;
        Controller<PController_BodyClothesRenderer>(body, 2);
        var held = Controller<PController_HeldItemRenderer>(body, 3);
        // The held item follows the right hand, with the shoulder as its second reference point.
        held.handTransform = right[2];
        held.shoulderTransform = right[0];
        var hands = Controller<PController_HandSync>(body, 4);
        hands.rightArmTransforms.AddRange(right);
        hands.leftArmTransforms.AddRange(left);
        // Arm syncing also drives the arms' renderer on the character model.
        hands.armsRenderer = character.transform.Find("body_arms").GetComponent<Renderer>();
        var mouthAnim = Controller<PController_MouthAnimator>(body, 5);
        mouthAnim.headTransform = head;
        mouthAnim.mouthTransforms.Add(mouth);
        mouthAnim.mouthLocalPos = new Vector3(0, -0.05f, 0.1f);
        Controller<PController_HideMyHead>(body, 6).headTransform = head.gameObject;
        var tilt = Controller<PController_PlayerHeadTiltSync>(body, 7);
        tilt.bodyTransform = character.transform;
        tilt.headTransform = head;
        tilt.cameraHeadTransform = eyes;
        tilt.animator = mgr.animator;
        Controller<PController_LookDirectionSync>(body, 8).headCameraPoint = headCam;
        Controller<PController_PosSync>(body, 9);
        Controller<PController_Oxygen>(body, 10);
        Controller<PController_Menu>(body, 11);
        Controller<PController_GroundedPhysics>(body, 20).debugShowGroundDetectionSphere = false;
        var water = Controller<PController_WaterPhysics>(body, 21);
        water.headCameraTransform = eyes;
        water.kneesTransform = knees;
        Controller<PController_ToggleLight>(body, 22);
        Controller<PController_Look>(body, 30).headTransform = eyes;
        Controller<PController_UseItems>(body, 31);
        Controller<PController_Ping>(body, 32);
        Controller<PController_Alt>(body, 33).headCamSpot = eyes;
        Controller<PController_HotbarControls>(body, 34);
        // The mask leaves out layer 2, so interaction rays pass through the player's own body and
        // physics proxy, which are both on that layer.
        Controller<PController_Interactor>(body, 35).interactableLayerMask = ~(1 << IgnoreRaycast);
        Controller<PController_Melee>(body, 36);
        Controller<PController_Sprayers>(body, 37);
        Controller<PController_TankGuns>(body, 38);
        Controller<PController_BrainInput>(body, 40);
        Controller<PController_HealthMgr>(body, 50).deathCamera = deathCam;
        Controller<PController_SpawnAnim>(body, 51);
        // The body starts with 10 hit points.
        body.AddComponent<Health>().startingHp = 10;

        // Hands have 1 slot and the hotbar 5. Equipment has 3 slots restricted to suit, head and
        // light at indexes 0 to 2; ItemPrefabs may raise it to 4 with a tank slot.
        var inv = body.AddComponent<P_PlayerInvController>();
        inv.hands = Container(body.transform, "Hands", 1);
        inv.hotbar = Container(body.transform, "Hotbar", 5);
        inv.equipment = Container(body.transform, "Equipment", 3, Slot(0, "suit", "equip-suit"), Slot(1, "head", "equip-head"), Slot(2, "light", "equip-light"));
        return body;
    }

    /// <summary>
    /// Limits one slot index to items with the given tag, showing the given sprite name.
    /// </summary>
    static ItemSlotRestriction Slot(int index, string sprite, string tag) => new ItemSlotRestriction { index = index, spriteName = sprite, allowedTags = new[] { tag } };

    // The printer's arm on the PlayerSpawner: it prints the body (PlayerSpawnerArmAnimation), and its camera shows the print.
    static void PrinterArm(PlayerSpawner spawner)
    {
        var anim = Obj("PrinterArm", spawner.transform, typeof(PlayerSpawnerArmAnimation), typeof(AudioSource)).GetComponent<PlayerSpawnerArmAnimation>();
        anim.playerSpawner = spawner;
        // The arm is 2 m up and 3 m ahead of the spawner, and its hand hangs 1 m below it.
        anim.arm = At("Arm", anim.transform, new Vector3(0, 2, 3));
        anim.hand = At("Hand", anim.arm, Vector3.down);
        anim.emitter = anim.hand.gameObject.AddComponent<CarbonBlobEmitter>();
        anim.emitter.sparkPrefab = sparkPrefab;
        // Spark particles last 1 s and move at speed 1.
        anim.emitter.particleDuration = anim.emitter.particleSpeed = 1;
        anim.printSfx = anim.GetComponent<AudioSource>();
        anim.printSfx.clip = new AudioClip { name = "PrintSfx", length = 10f };
        spawner.playerSpawnerArmAnimation = anim;
        // The spawner's camera point is switched on so the print can be watched.
        spawner.GetComponent<CameraPoint>().isActive = true;
    }

    static partial void PlayerScene()
    {
        var stuff = GameStuff();
        stuff.networkTransformProxyPrefab = transformProxyPrefab;
        stuff.networkTransformProxyPrefabForReal = netTransformProxyPrefab;
        // A new AudioSystem is created only if none exists yet.
        if (AudioSystem.instance == null) Obj("AudioSystem", null, typeof(AudioSystem)).GetComponent<AudioSystem>().mixer = new AudioMixer { name = "Mixer" };

        // The deck (12 x 14 m, the print spot near its middle); a loft at its side with a ladder up its front face.
        Box("Deck", new Vector3(0, Deck - 0.5f, 0), new Vector3(12, 1, 14));
        // The loft rises from the deck to Deck + 3 and spans z 3 to 6. The ladder's trigger box
        // covers z 2.6 to 3.0 against the loft's front face and reaches Deck + 3.5.
        Box("Loft", new Vector3(4, Deck + 1.5f, 4.5f), new Vector3(2, 3, 3));
        Box("Ladder", new Vector3(4, Deck + 1.75f, 2.8f), new Vector3(0.8f, 3.5f, 0.4f), typeof(Prototype_Ladder)).isTrigger = true;

        // A teleporter button at eye height ahead of the print spot; it sends the clicker up onto the loft.
        var tp = Box("Teleporter", new Vector3(0, Deck + 1.6f, 1.5f), new Vector3(0.6f, 0.6f, 0.2f), typeof(NetworkObject), typeof(DebugTPInteractor));
        tp.isTrigger = true;
        var tpi = tp.GetComponent<DebugTPInteractor>();
        tpi.actionText = "Teleport";
        tpi.dest = Obj("TPTarget", null, typeof(DebugTPTarget)).transform;
        // The target is at the loft's top surface, Deck + 3, over its centre.
        tpi.dest.position = new Vector3(4, Deck + 3, 4.5f);

        // One more beside it down to the sea just over the sub's roof (the printer is up here, out of the flooding sub).
        var toSub = Box("SubTeleporter", new Vector3(-1.5f, Deck + 1.6f, 1.5f), new Vector3(0.6f, 0.6f, 0.2f), typeof(NetworkObject), typeof(DebugTPInteractor));
        toSub.isTrigger = true;
        toSub.GetComponent<DebugTPInteractor>().actionText = "Teleport to the sub";
        toSub.GetComponent<DebugTPInteractor>().dest = Obj("SubTPTarget", null, typeof(DebugTPTarget)).transform;
        // The sub target is at y 2.1, far below the deck at y 1250.
        toSub.GetComponent<DebugTPInteractor>().dest.position = new Vector3(0, 2.1f, 2);

        var canvas = ScreenCanvas("InteractionCanvas", 6);
        var prompt = canvas.gameObject.AddComponent<InteractionDisplay>();
        // The interact prompt and the cancel hint are stacked near the screen's centre.
        prompt.textInteract = Text("InteractText", canvas, new Vector2(960, 460));
        prompt.textCancel = Text("CancelText", canvas, new Vector2(960, 400), "Tab: stand up");
    }

    static BoxCollider Box(string name, Vector3 position, Vector3 size, params System.Type[] components)
    {
        // Size is set on the collider, not the transform's scale, so each box keeps a scale of 1.
        var box = Obj(name, null, components).AddComponent<BoxCollider>();
        box.transform.position = position;
        box.size = size;
        return box;
    }
}
