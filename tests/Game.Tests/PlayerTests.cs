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
        Assert.Equal(PlayerSpawner.instance.printSpot.position, body.transform.position);
        Assert.Equal(10, body.GetComponent<Health>().hp.Value);
    }
}
