using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;
using static Scenes;
using static GameRun;

// J52-J54: the knife's slash and stab, the foam sprayer's repair of a hull hole, the tank gun's shot.
public class ToolTests
{
    static Transform Named(string name) => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).First(t => t.name == name);

    // Clicks a thing in the world with the free cursor (Alt held).
    static void AltClick(string name)
    {
        Key("AltCursor").Press();
        Point(OnScreen(Named(name).position));
        Tap("Select");
        Key("AltCursor").Release();
        Engine.RunFrames(2);
    }

    // The host's body, printed and handed over, with a tool from the rack in its first free hotbar cell, selected.
    static P_PlayerInvController BodyWith(string toolBox)
    {
        GameRun.Host();
        Engine.RunFrames(680);
        Tap("Hotbar5");
        AltClick(toolBox);
        return P_PlayerInvController.me;
    }

    static HoleBehavior[] Holes() => Object.FindObjectsByType<HoleBehavior>(FindObjectsSortMode.None);

    static void Look(float x, float y)
    {
        // The look input is held for one frame, then cleared, and two more frames run so the turn
        // has been applied.
        Key("Look").SetValue(new Vector2(x, y));
        Engine.RunFrame();
        Key("Look").SetValue(Vector2.zero);
        Engine.RunFrames(2);
    }

    [Fact]
    public void J52_TheKnifeAimsSwingsAlongTheAimedLineAndStabs()
    {
        var inv = BodyWith("KnifeBox");
        var melee = PController_Melee.me;
        var hand = inv.GetComponent<PController_HandSync>();
        var aimUI = MeleeAimUI.instance.GetComponent<CanvasGroup>();
        Look(900, 0);                                           // away from the teleporter, which Select would click
        Point(new Vector2(960, 540));
        Key("Select").Press();
        Engine.RunFrames(2);
        Assert.True(melee.IsAiming);
        Assert.Equal(1f, aimUI.alpha);
        // 60 pixels above the screen centre puts the dot at the top of the circle, (0, 100), in
        // its rect.
        Point(new Vector2(960, 600));                           // the dot goes up to the circle's top: a slash from above
        Assert.Equal(new Vector2(0, 100), MeleeAimUI.instance.aimDot.rectTransform.anchoredPosition);
        var cam = Camera.main.transform;
        var centre = cam.position + cam.forward * melee.forwardOffset + Vector3.up * melee.verticalOffset;
        // The hand sits at the circle's top in the world: the aim centre plus 0.4 along the
        // camera's up.
        Assert.True((hand.lastRenderedRHWP - (centre + cam.up * 0.4f)).magnitude < 0.01f);
        Key("Select").Release();
        Engine.RunFrame();
        Assert.Equal(0f, aimUI.alpha);
        Assert.True(melee.IsSwinging);
        // A dot at the top gives a swing angle of pi / 2.
        Assert.Equal(Mathf.PI / 2, melee.networkSwingAngle.Value, 4);
        var top = hand.lastRenderedRHWP.y;
        var low = top;
        // The lowest point of the right hand over the next 20 frames.
        for (int i = 0; i < 20; i++) { Engine.RunFrame(); low = Mathf.Min(low, hand.lastRenderedRHWP.y); }
        Assert.True(top - low > 0.3f, $"{top} {low}");          // down along the aimed line
        Assert.False(melee.IsSwinging);
        Key("ADS").Press();
        Engine.RunFrames(10);
        Key("ADS").Release();
        Assert.True(melee.IsStabbing);
        // The hand is pushed more than 0.5 along the camera's forward, past the aim centre.
        Assert.True(Vector3.Dot(hand.lastRenderedRHWP - centre, cam.forward) > 0.5f);   // pushed forward
        Engine.RunFrames(10);
        Assert.False(melee.IsStabbing);
        Key("Select").Press();
        Engine.RunFrames(2);
        Key("Select").Release();
        Engine.RunFrame();
        inv.NetworkObject.GiveOwnership(null);                  // no owner here now: the swing shown as an observer shows it
        Engine.RunFrames(5);
        var head = inv.GetComponent<PControllerManager>().headTransform;
        Assert.NotSame(CameraMgr.instance.lastActivePoint.transform, head);
        // The observer's hand pose is still placed near the swinging player's head, not at the
        // camera.
        Assert.True((hand.lastRenderedRHWP - head.position).magnitude < 1f);   // in front of the swinging player's head
    }

    [Fact]
    public void J53_TheSprayerClosesTheHullHoleAndItsWaterEdge()
    {
        var inv = BodyWith("SprayerBox");
        AltClick("SubTeleporter");                              // above the sunk sub, the hull hole below on the left
        var water = Find<SubBehaviour>().waterGrid;
        var hole = Holes().Single(h => h.nearestHoleable.Value.renderedSubTile.localPos.Value == new Vector3Int(0, 3, 4));   // J37's
        // The flow from segment 3 to the sea. No edge counts as 0, so the value is defined once
        // the hole is shut.
        int Flow() => water.holeEdges[3].TryGetValue(WaterGrid.SEGMENT_EXTERIOR, out var e) ? e.maxFlow : 0;
        int flow = Flow();
        // Turns the body 90 degrees left and 65 degrees down, toward the hole.
        Look(-900, -650);
        Key("ADS").Press();
        Point(OnScreen(hole.transform.position));
        Key("Select").Press();
        Engine.RunFrames(60);
        var torch = inv.GetComponentInChildren<BlowTorchBehavior>();
        Assert.True(torch.isHeld && torch.isFiring);
        Assert.NotEmpty(inv.GetComponent<PController_Sprayers>().bubbles);     // the foam flying
        Assert.InRange(hole.repairProgress.Value, 0.1f, 0.5f);
        // The materials are taken now, because the bubbles that own them are gone by the check
        // below.
        var mats = new[] { inv.GetComponent<PController_Sprayers>().bubbles[0], torch.bubbles[0] }
            .SelectMany(b => new[] { b.Item3, b.Item2.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial }).ToArray();
        Engine.RunFrames(280);
        // Unity's == is true for a destroyed object, which Assert.Null would not see.
        Assert.True(hole == null);
        Assert.All(mats, m => Assert.True(m == null));      // each bubble's own materials went with it
        // its way in for the sea is shut (the spray may close a hole the landing made on its way too)
        Assert.True(Flow() <= flow - HoleBehavior.FLOW_RATE, $"{flow} {Flow()}");
    }

    [Fact]
    public void J54_TheTankGunSpinsTheTargetBlastsAHoleFlashesAndSmokes()
    {
        BodyWith("TankGunBox");
        AltClick("RangeTeleporter");                            // behind the sunk sub, the target against its stern
        var target = Named("ShootingTarget");
        var rest = target.rotation;
        int holes = Holes().Length;
        Key("ADS").Press();
        // Aimed 0.2 left of the target's centre, so the hit is off centre and spins the target.
        Point(OnScreen(target.TransformPoint(new Vector3(-0.2f, 0, 0))));
        Tap("Select", 2);
        var boom = Find<BulletExplosionBehavior>();
        // The blast sits at the aimed point, 0.05 along the target's z.
        Assert.True((boom.transform.position - target.TransformPoint(new Vector3(-0.2f, 0, 0.05f))).magnitude < 0.05f);
        Assert.NotEmpty(Object.FindObjectsByType<GunFlashBehavior>(FindObjectsSortMode.None));
        // A shot leaves exactly 40 smoke particles.
        Assert.Equal(40, Object.FindObjectsByType<SmokeParticle>(FindObjectsSortMode.None).Length);
        Assert.True(Quaternion.Angle(rest, target.rotation) > 5);
        Assert.Equal(holes + 1, Holes().Length);
        var hole = Holes().Last();
        // A hole at tile z = 0 lies in the stern wall.
        Assert.Equal(0, hole.nearestHoleable.Value.renderedSubTile.localPos.Value.z);   // in the stern wall
        // After 200 frames the blast, flash and smoke have all removed themselves.
        Engine.RunFrames(200);
        Assert.Empty(Object.FindObjectsByType<BulletExplosionBehavior>(FindObjectsSortMode.None));
        Assert.Empty(Object.FindObjectsByType<GunFlashBehavior>(FindObjectsSortMode.None));
        Assert.Empty(Object.FindObjectsByType<SmokeParticle>(FindObjectsSortMode.None));
    }
}
