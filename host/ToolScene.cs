// The tools area: the foam sprayer's prefab (BlowTorchBehavior), foam bubbles, the tank gun's muzzle flash and bullet-hit
// explosion, smoke; the body's sprayer and tank-gun controllers; in the "Game" scene the melee aim HUD, the smoke manager,
// a rack of tool supply boxes on the deck, and a shooting target behind the sunk sub with a teleporter down to it.
using FishNet.Object;
using UnityEngine;

public static partial class Scenes
{
    static GameObject smokePrefab;

    static partial void ToolPrefabs()
    {
        smokePrefab = Prefab("SmokeParticle", typeof(SmokeParticle), typeof(MeshRenderer));
        var bubble = Prefab("FoamBubble", typeof(MeshRenderer));
        bubble.GetComponent<MeshRenderer>().sharedMaterial = new Material { name = "Bubble" };
        Obj("Foam", bubble.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = new Material { name = "Foam" };

        // The sprayer item again (replacing the bare one by name), with its torch and the tip the spray leaves from.
        var torch = Prefab("Item_FoamSprayer", typeof(RenderedItem), typeof(BlowTorchBehavior)).GetComponent<BlowTorchBehavior>();
        torch.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        torch.firePrefab = bubble;
        torch.tipPos = At("TipPoint", torch.transform, new Vector3(0, 0, 0.3f));
        torch.audioTorchBase = torch.gameObject.AddComponent<AudioSource>();
        torch.audioTorchBase.clip = new AudioClip { name = "TorchBase", length = 3 };
        torch.torchBaseTimeLoopStart = 0.5f;
        torch.torchBaseTimeLoopEnd = 2.5f;
        torch.audioFireClicks = Obj("Clicks", torch.transform, typeof(AudioSource)).GetComponent<AudioSource>();
        torch.audioFireClicks.clip = new AudioClip { name = "TorchClicks", length = 1 };
        torch.startColor = torch.endColor = Color.white;

        var flash = Prefab("GunFlash", typeof(NetworkObject), typeof(GunFlashBehavior)).GetComponent<GunFlashBehavior>();
        flash.visuals = Obj("visuals", flash.transform, typeof(MeshRenderer));
        var boom = Prefab("BulletExplosion", typeof(NetworkObject), typeof(AudioSource), typeof(BulletExplosionBehavior)).GetComponent<BulletExplosionBehavior>();
        boom.visuals = Obj("visuals", boom.transform, typeof(MeshRenderer));
        boom.sparks.Add(Obj("spark", boom.visuals.transform, typeof(MeshRenderer)).transform);
        boom.clips.Add(new AudioClip { name = "Explosion", length = 1.5f });

        if (playerPrefab == null) return;
        var sprayers = playerPrefab.GetComponent<PController_Sprayers>();
        sprayers.firePrefab = bubble;
        sprayers.handCollisionMask = ~(1 << IgnoreRaycast);
        sprayers.startColor = sprayers.endColor = Color.white;
        var guns = playerPrefab.GetComponent<PController_TankGuns>();
        guns.muzzleFlashPrefab = flash.gameObject;
        guns.bulletHitExplosionPrefab = boom.gameObject;
        guns.collisionMask = ~(1 << IgnoreRaycast);
        guns.shotClips.Add(new AudioClip { name = "TankGunShot", length = 1 });
        guns.reticle = new Texture2D(32, 32) { name = "Reticle" };
    }

    // Where the range's teleporter puts the body: on the seabed (y -3) behind the sunk sub, whose stern wall is at
    // z -2.5, looking along +z at the target held against that wall's lowest row (the lower deck's bottom cells).
    static readonly Vector3 RangeSpot = new Vector3(0, -2.95f, -5.5f), TargetSpot = new Vector3(0, -2.4f, -2.75f);

    static partial void ToolScene()
    {
        Obj("SmokeParticleManager", null, typeof(SmokeParticleManager)).GetComponent<SmokeParticleManager>().smokePrefab = smokePrefab;

        // The melee aim: a circle, a dot the mouse moves inside it, the slash line to the opposite edge and its arrow head.
        var hud = ScreenCanvas("MeleeCanvas", 7);
        var aim = Rect("MeleeAimUI", hud, ScreenSize / 2, new Vector2(200, 200), typeof(CanvasGroup), typeof(MeleeAimUI)).GetComponent<MeleeAimUI>();
        aim.circleBounds = Rect("Circle", aim.transform, ScreenSize / 2, new Vector2(200, 200), typeof(UICircle)).GetComponent<UICircle>();
        aim.aimDot = Rect("Dot", aim.transform, ScreenSize / 2, new Vector2(16, 16), typeof(UICircle)).GetComponent<UICircle>();
        aim.arrowLine = Rect("Line", aim.transform, ScreenSize / 2, new Vector2(200, 200), typeof(UILine)).GetComponent<UILine>();
        aim.arrowHead = Rect("ArrowHead", aim.transform, ScreenSize / 2, new Vector2(16, 16), typeof(UIArrowHead)).GetComponent<UIArrowHead>();

        // A rack of supply boxes, one per tool, within reach below the row of containers.
        foreach (var (name, id, x) in new[] { ("SprayerBox", FoamSprayer, 0f), ("TankGunBox", TankGun, 0.3f), ("KnifeBox", Knife, 0.6f) })
        {
            var box = Obj(name, null, typeof(BoxCollider), typeof(Interactable_InfiniteItemBox));
            box.transform.position = new Vector3(x, Deck + 0.7f, 1.1f);
            box.GetComponent<BoxCollider>().size = Vector3.one * 0.25f;
            var supply = box.GetComponent<Interactable_InfiniteItemBox>();
            supply.itemId = id;
            supply.spots.Add(Obj("spot", box.transform).transform);
        }

        // The range: a teleporter on the deck (above, between the first two) and the target it faces down there.
        var tp = Box("RangeTeleporter", new Vector3(0.75f, Deck + 2.3f, 1.5f), new Vector3(0.6f, 0.6f, 0.2f), typeof(NetworkObject), typeof(DebugTPInteractor));
        tp.isTrigger = true;
        var tpi = tp.GetComponent<DebugTPInteractor>();
        tpi.actionText = "Teleport to the range";
        tpi.dest = Obj("RangeTPTarget", null, typeof(DebugTPTarget)).transform;
        tpi.dest.position = RangeSpot;
        var target = Box("ShootingTarget", TargetSpot, new Vector3(0.8f, 0.8f, 0.1f), typeof(NetworkObject), typeof(Shootable), typeof(ShootableTarget));
        target.transform.rotation = Quaternion.Euler(0, 180, 0);
        At("TargetEdge", target.transform, new Vector3(0.35f, 0, 0));   // an edge of it: where it is shows the spin
    }
}
