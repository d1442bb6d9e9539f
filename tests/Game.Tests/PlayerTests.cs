using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

// J7-J16: the player's body, printed for the host and driven by its input.
public class PlayerTests
{
    static InputAction Action(string name) => InputSystem.actions.FindAction(name);

    // Hosts and waits out the print (1 s before it starts, 10 s of printing): the host's body, at the print spot.
    static PControllerManager Body()
    {
        GameRun.Host();
        Engine.RunFrames(680);
        return PControllerManager.me;
    }

    static void Near(float expected, float actual, float within = 0.15f) => Assert.InRange(actual, expected - within, expected + within);

    // Sets a value action for a number of frames, then back to nothing.
    static void Hold(string action, float x, float y, int frames)
    {
        Action(action).SetValue(new Vector2(x, y));
        Engine.RunFrames(frames);
        Action(action).SetValue(Vector2.zero);
    }

    [Fact]
    public void J7_TheSpawnerPrintsTheHostsBodyThenGivesItToTheHost()
    {
        GameRun.Host();
        Engine.RunFrames(70);
        var body = Assert.Single(PControllerManager.ALL_PLAYER_BODIES);
        Assert.True(PlayerSpawner.instance.printRunning.Value);
        Assert.True(PControllerManager.me == null);
        Assert.False(body.IsOwner);
        Engine.RunFrames(610);
        Assert.Same(body, PControllerManager.me);
        Assert.True(body.IsOwner);
        Assert.False(PlayerSpawner.instance.printRunning.Value);
        Near(0, (PlayerSpawner.instance.printSpot.position - body.transform.position).magnitude, 0.1f);
        Assert.Equal(10, body.GetComponent<Health>().hp.Value);
    }

    [Fact]
    public void J8_WalkSprintClimbTheLadderAndFall()
    {
        var body = Body();
        var p = body.transform;
        var grounded = body.GetComponent<PController_GroundedPhysics>();
        Assert.True(grounded.grounded);
        Hold("Move", 0, 1, 60);                             // walking: 1 m/s ahead
        Near(0, p.position.z);
        Action("Sprint").Press();
        Hold("Move", 1, 0, 80);                             // sprinting: 3 m/s to the right
        Near(4, p.position.x);
        Hold("Move", 0, 1, 75);                             // up to the ladder on the loft's face
        Assert.True(grounded.onLadder);
        Hold("Look", 0, 450, 1);                            // look 45 degrees up and climb onto the loft
        Hold("Move", 0, 1, 120);
        Near(Scenes.Deck + 3, p.position.y);
        Hold("Move", 1, 0, 30);                             // off the loft's side: down to the deck
        Engine.RunFrames(150);
        Near(Scenes.Deck, p.position.y);
        Assert.True(grounded.grounded);
    }

    [Fact]
    public void J9_SwimInTheSeaOffTheDeck()
    {
        var body = Body();
        Action("Sprint").Press();
        Hold("Move", 1, 0, 150);                            // off the deck's side into the sea
        Action("Sprint").Release();
        Engine.RunFrames(60);
        Assert.True(body.waterPhysics.inWater);
        Assert.Same(body.waterPhysics, body.activePhysicsController);
        Assert.True(body.animator.GetBool("Swimming"));
        var at = body.transform.position;
        Action("Rise").SetValue(new Vector2(0, -1));         // swim ahead and down
        Hold("Move", 0, 1, 120);
        Assert.True(body.transform.position.z > at.z + 0.3f);
        Assert.True(body.transform.position.y < at.y - 0.3f);
    }

    [Fact]
    public void J10_LookTurnsBodyAndHeadByTheMouseSensitivity()
    {
        var body = Body();
        Hold("Look", 300, 200, 1);                          // sensitivity 0.1: 30 degrees right, 20 up
        Engine.RunFrame();
        Near(30, body.transform.eulerAngles.y, 0.01f);
        Near(340, body.headTransform.localEulerAngles.x, 0.01f);
        Near(350, body.GetComponent<PController_PlayerHeadTiltSync>().headTransform.localEulerAngles.x, 0.01f);
    }
}
