using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;
using static GameRun;

// J17-J18: breathing, the worn tank's air, drowning; death, the death camera, accepting fate and the next body.
public class HealthTests
{
    // The host's body, printed and handed over.
    static PControllerManager Body()
    {
        GameRun.Host();
        Engine.RunFrames(680);
        return PControllerManager.me;
    }

    // Sprints off the deck's side into the sea and swims down until the head is well under the surface.
    static void Dive(PControllerManager body)
    {
        Key("Sprint").Press();
        Hold("Move", 1, 0, 150);
        Key("Sprint").Release();
        Engine.RunFrames(60);
        Hold("Rise", 0, -1, 400);
        Assert.True(body.headTransform.position.y < SubPhysics.WATER_SURFACE_Y - 0.5f);
    }

    [Fact]
    public void J17_TheTankInTheWornSuitGivesAirUnderWaterOnly()
    {
        var body = Body();
        var inv = body.GetComponent<P_PlayerInvController>();
        var health = body.GetComponent<Health>();
        Tap("Hotbar2");
        Tap("ADS");                                             // the suit on
        var suit = inv.equipment[0].container;
        var tank = inv.hotbar[2];
        Assert.Equal(Scenes.OxygenTank, tank.id);
        var move = ContainerManager.instance.TryPerformAction(new ContainerManager.InvAction
        {
            sourceContainerId = inv.hotbar.container.id.Value, sourceIndex = 2, sourceItem = tank,
            destContainerId = suit.id.Value, destIndex = 0, destExpectedItem = null,
        });
        Engine.RunFrame();
        Assert.True(move.GetResult());                          // the tank into the suit's own slot
        Assert.Same(tank, suit[0]);
        Engine.RunFrames(300);
        Assert.Equal(1, tank.durability);                       // air is breathed in air
        int marked = 0;
        suit.MGR_ONLY_items.OnChange += (op, ix, p, n, asServer) => marked++;
        Dive(body);
        var left = tank.durability;
        Engine.RunFrames(600);                                  // 10 s under water: 10 of the tank's 60
        Assert.InRange(left - tank.durability, 0.16f, 0.17f);
        Assert.True(marked > 500);
        Assert.Equal(10, health.hp.Value);
    }

    [Fact]
    public void J17_WithoutATankUnderWaterTheBodyTakesAHitEvery2Seconds()
    {
        var body = Body();
        var health = body.GetComponent<Health>();
        Tap("Hotbar4");
        Tap("ADS");                                             // a tank worn in its own slot gives no air
        Assert.Equal(Scenes.OxygenTank, body.GetComponent<P_PlayerInvController>().equipment[3].id);
        Engine.RunFrames(300);
        Assert.Equal(10, health.hp.Value);
        Dive(body);
        var hp = health.hp.Value;
        Engine.RunFrames(600);
        Assert.Equal(hp - 5, health.hp.Value);
    }

    [Fact]
    public void J18_DeathCameraOrbitsAcceptYourFateAndANewBodyAfterTheCooldown()
    {
        var body = Body();
        var prompt = Find<InteractionDisplay>().textInteract;
        var healthMgr = body.GetComponent<PController_HealthMgr>();
        body.GetComponent<Health>().TakeHit(999999999);         // the debug menu's "Die"
        Engine.RunFrames(2);
        Assert.Equal(0, body.GetComponent<Health>().hp.Value);
        var cam = healthMgr.deathCamera;
        Assert.True(cam.gameObject.activeSelf);
        Assert.Same(cam, CameraMgr.instance.lastActivePoint);
        Assert.True(body.transform.Find("character/eyes_dead").gameObject.activeSelf);
        Hold("Look", 300, 0, 1);                                 // orbit 30 degrees right, 3 m out
        Engine.RunFrame();
        Assert.InRange(cam.transform.eulerAngles.y, 29.9f, 30.1f);
        Assert.InRange((cam.transform.position - body.transform.position).magnitude, 2.99f, 3.01f);
        Assert.Equal(cam.transform.localEulerAngles, healthMgr.deathCamProxy.Value.transform.localEulerAngles);
        Assert.Equal("", prompt.text);
        Engine.RunFrames(180);                                  // after 3 s
        Assert.Equal("LMB: Accept Your Fate\n", prompt.text);
        Tap("Select");
        Assert.True(body == null);
        Assert.Empty(PControllerManager.ALL_PLAYER_BODIES);
        Engine.RunFrames(60);                                   // the spawner waits out 15 s since the last print
        Assert.Empty(PControllerManager.ALL_PLAYER_BODIES);
        Engine.RunFrames(120);
        Assert.True(PlayerSpawner.instance.printRunning.Value);
        Engine.RunFrames(610);
        Assert.Equal(10, PControllerManager.me.GetComponent<Health>().hp.Value);
        Assert.Equal("LMB: Teleport\n", prompt.text);            // the new body's prompt is back
    }
}
