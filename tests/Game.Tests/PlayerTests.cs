/*
 * Drives the host's printed body with simulated input and checks what each player component does
 * with it. Each test starts its own hosted run through GameRun.Host and moves time on only through
 * Engine.RunFrames, so every frame count is a span of game time. Body waits out the whole first
 * print before returning PControllerManager.me. Input goes in through the project-wide actions. An
 * action is either pressed and left held, so it carries into later steps of the same test, or fed
 * a two-axis value by Hold. Near turns positions and angles into checks with a tolerance.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;
using static GameRun;

// J7-J16: the player's body, printed for the host and driven by its input.
public class PlayerTests
{
    /// <summary>
    /// Looks the action up by name in InputSystem.actions, the project-wide action asset, on every
    /// call.
    /// </summary>
    static InputAction Action(string name) => InputSystem.actions.FindAction(name);

    // Hosts and waits out the print (1 s before it starts, 10 s of printing): the host's body, at the print spot.
    static PControllerManager Body()
    {
        GameRun.Host();
        // J7 reaches the same 680 frames as 70 + 230 + 380 and checks the hand-over there.
        Engine.RunFrames(680);
        return PControllerManager.me;
    }

    /// <summary>
    /// Passes when actual lies in the closed range expected ± within. For example, Near(4, x) with
    /// the default 0.15 accepts x from 3.85 to 4.15.
    /// </summary>
    static void Near(float expected, float actual, float within = 0.15f) => Assert.InRange(actual, expected - within, expected + within);

    [Fact]
    public void J7_TheSpawnerPrintsTheHostsBodyThenGivesItToTheHost()
    {
        GameRun.Host();
        // After 70 frames the print has begun, since it starts after 1 s. The body already exists,
        // but me stays unset and the host does not own it until the print ends.
        Engine.RunFrames(70);
        var body = Assert.Single(PControllerManager.ALL_PLAYER_BODIES);
        Assert.True(PlayerSpawner.instance.printRunning.Value);
        Assert.True(PControllerManager.me == null);
        Assert.False(body.IsOwner);
        Engine.RunFrames(230);
        // Mid-print, keeps the first flying particle's own material and its glow child's shared
        // material, so that their destruction can be checked once the print is over.
        var (_, blob, mat, _) = Find<PlayerSpawnerArmAnimation>().emitter.particles[0];     // the carbon flying
        var glow = blob.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial;
        Engine.RunFrames(380);
        // Unity's overloaded == is true for destroyed objects even though the C# references are
        // still held here. Assert.Null would see live references and fail.
        Assert.True(mat == null && glow == null);           // a blob's own materials went with it
        Assert.Same(body, PControllerManager.me);
        Assert.True(body.IsOwner);
        Assert.False(PlayerSpawner.instance.printRunning.Value);
        // The body must end within 0.1 m of the print spot, tighter than Near's default.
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
        // Sprint stays pressed from here to the end of the test. The earlier walk had no x part,
        // so the body starts near x = 0, and reading 80 frames as 4/3 s gives 3 m/s × 4/3 s = 4 m.
        Near(4, p.position.x);
        Hold("Move", 0, 1, 75);                             // up to the ladder on the loft's face
        // Forward input brings the body against the ladder, and the grounded physics reports
        // onLadder.
        Assert.True(grounded.onLadder);
        // The 450 becomes 45 degrees through the 0.1 sensitivity shown in J10, and the pitch stays
        // applied for the climb that follows.
        Hold("Look", 0, 450, 1);                            // look 45 degrees up and climb onto the loft
        Hold("Move", 0, 1, 120);
        // The loft's top is 3 m above the deck.
        Near(Scenes.Deck + 3, p.position.y);
        Hold("Move", 1, 0, 30);                             // off the loft's side: down to the deck
        // No input for 150 frames lets the fall finish, so grounded can be set again.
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
        // The wait lets the water physics become the active controller, and the animator's
        // Swimming flag follows it.
        Engine.RunFrames(60);
        Assert.True(body.waterPhysics.inWater);
        Assert.Same(body.waterPhysics, body.activePhysicsController);
        Assert.True(body.animator.GetBool("Swimming"));
        var at = body.transform.position;
        // Rise is set once and never reset, so the downward value stays in force through the Move
        // hold that follows.
        Action("Rise").SetValue(new Vector2(0, -1));         // swim ahead and down
        Hold("Move", 0, 1, 120);
        // Both z and y must change by more than 0.3 m, so forward and downward input must act
        // together.
        Assert.True(body.transform.position.z > at.z + 0.3f);
        Assert.True(body.transform.position.y < at.y - 0.3f);
    }

    [Fact]
    public void J10_LookTurnsBodyAndHeadByTheMouseSensitivity()
    {
        var body = Body();
        // With sensitivity 0.1, 300 and 200 give 30 degrees of yaw on the body and 20 degrees of
        // pitch on the head.
        Hold("Look", 300, 200, 1);                          // sensitivity 0.1: 30 degrees right, 20 up
        Engine.RunFrame();
        Near(30, body.transform.eulerAngles.y, 0.01f);
        // Upward pitch is negative in Unity's Euler angles, so 20 degrees up reads as 360 − 20 =
        // 340 on the head. The tilt sync's own head transform holds 350, half that pitch.
        Near(340, body.headTransform.localEulerAngles.x, 0.01f);
        Near(350, body.GetComponent<PController_PlayerHeadTiltSync>().headTransform.localEulerAngles.x, 0.01f);
    }

    [Fact]
    public void J11_HoldingAltFreesTheCursorAndTheHandReachesWhereItPoints()
    {
        var body = Body();
        // Element 2 of the right arm chain is the transform checked as the hand here and in J12
        // and J15.
        var hand = body.handSync.rightArmTransforms[2];
        var rest = hand.position;
        Action("AltCursor").Press();
        Mouse.current.MoveTo(new Vector2(960, 540));         // the middle of the screen: straight ahead, as far as it reaches
        Engine.RunFrames(10);
        // Holding AltCursor confines the cursor rather than locking it, so the mouse moves a
        // pointer instead of the view.
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        // The offset is given in world axes, which assumes the body still faces +z as it did after
        // the print.
        Near(0, (hand.position - (body.headTransform.position + new Vector3(0, -0.2f, 0.65f))).magnitude, 0.01f);
        Mouse.current.MoveTo(new Vector2(1400, 800));        // up and to the right
        Engine.RunFrames(10);
        // An x above 0.25 and a y no more than 0.1 m below the head show the hand followed the
        // pointer to the right and up.
        Assert.True(hand.position.x > 0.25f && hand.position.y > body.headTransform.position.y - 0.1f);
        Action("AltCursor").Release();
        Engine.RunFrames(10);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // On release the cursor locks again and the hand returns to within 1 cm of its rest
        // position.
        Near(0, (hand.position - rest).magnitude, 0.01f);
    }

    [Fact]
    public void J12_PingPointsTheHandAtTheSpotLookedAt()
    {
        var body = Body();
        Hold("Look", 0, -450, 1);                           // 45 degrees down at the deck
        Action("Ping").Press();
        Engine.RunFrames(10);
        var eye = body.headTransform.position;
        // At 45 degrees down, the sightline meets the deck as far ahead as the eye is above it,
        // and the hand is expected 0.25 m over that point. With the eye 1.6 m above the deck, the
        // spot is 1.6 m ahead at deck + 0.25.
        var spot = new Vector3(eye.x, Scenes.Deck + 0.25f, eye.z + eye.y - Scenes.Deck);
        Near(0, (body.handSync.rightArmTransforms[2].position - spot).magnitude, 0.01f);
        // The synced rhIsMoved flag must be set as well as the hand's position.
        Assert.True(body.handSync.rhIsMoved.Value);
    }

    [Fact]
    public void J13_HoverShowsThePromptAndSelectInteractsWithModifiers()
    {
        var body = Body();
        var me = PController_Interactor.me;
        var prompt = Find<InteractionDisplay>().textInteract;
        Assert.Equal("Teleporter", me.hoveredNetInteractable.name);   // the teleporter is ahead at eye height
        Assert.Equal("LMB: Teleport\n", prompt.text);
        // SelectCtl and SelectShift are pressed and left held, so the modifier builds from Ctl to
        // ShiftCtl rather than one replacing the other.
        Action("SelectCtl").Press();
        Engine.RunFrame();
        Assert.Equal(PController_Interactor.Mod.Ctl, me.Modifier);
        Action("SelectShift").Press();
        Engine.RunFrame();
        Assert.Equal(PController_Interactor.Mod.ShiftCtl, me.Modifier);
        Action("Select").Press();
        Engine.RunFrame();
        // Compared exactly rather than with Near, one frame after Select.
        Assert.Equal(new Vector3(4, Scenes.Deck + 3, 4.5f), body.transform.position);
        Engine.RunFrames(10);
        // Ten frames after the move, the prompt has cleared.
        Assert.Equal("", prompt.text);
    }

    [Fact]
    public void J14_TheTeleporterMovesTheBodyAndItStaysThere()
    {
        var body = Body();
        Action("Select").Press();
        // The body must still be at the destination 60 frames later, with the physics proxy and
        // the position sync agreeing with it to 1 mm.
        Engine.RunFrames(60);
        var dest = Find<DebugTPTarget>().transform.position;
        Near(0, (body.transform.position - dest).magnitude, 0.1f);   // resting on the loft
        Near(0, (body.physicsProxy.transform.position - body.transform.position).magnitude, 0.001f);
        Near(0, (body.posSync.proxy.Value.WorldPos - body.transform.position).magnitude, 0.001f);
    }

    [Fact]
    public void J15_SyncProxiesFollowBodyHeadHandsAndLookAndTheOwnHeadIsHidden()
    {
        var body = Body();
        // Moving and turning first means the proxies are checked after a change rather than at
        // their starting values.
        Hold("Move", 0, 1, 30);
        Hold("Look", 200, -100, 1);
        Engine.RunFrame();
        Near(0, (body.posSync.proxy.Value.WorldPos - body.transform.position).magnitude, 0.001f);
        var tilt = body.GetComponent<PController_PlayerHeadTiltSync>();
        Near(0, Quaternion.Angle(tilt.headProxy.Value.transform.rotation, tilt.headTransform.rotation), 0.1f);
        Near(0, Quaternion.Angle(tilt.bodyProxy.Value.transform.rotation, tilt.bodyTransform.rotation), 0.1f);
        Near(0, (body.handSync.rhProxy.Value.WorldPos - body.handSync.rightArmTransforms[2].position).magnitude, 0.001f);
        var eye = body.headCameraPoint.transform;
        // The synced look point sits 3 m along the camera point's forward axis.
        Near(0, (body.GetComponent<PController_LookDirectionSync>().LookPosWorld - (eye.position + eye.forward * 3)).magnitude, 0.001f);
        // The owner's own head is hidden by a zero scale.
        Assert.Equal(Vector3.zero, tilt.headTransform.localScale);
    }

    [Fact]
    public void J16_HoldingOpenMouthOpensTheMouth()
    {
        var mouth = Body().GetComponent<PController_MouthAnimator>();
        Action("OpenMouth").Press();
        Engine.RunFrames(30);
        // After 30 frames held, the smoothed strength is within 0.02 of full, and the synced mouth
        // proxy is turned about 60 degrees on x.
        Near(1, mouth.smoothedMouthStrength, 0.02f);
        Near(60, mouth.mouthProxy.Value.transform.localEulerAngles.x, 1);
        Action("OpenMouth").Release();
        Engine.RunFrames(30);
        // Exactly 0 after 30 frames released, so the smoothing must come all the way down rather
        // than only approach it.
        Assert.Equal(0, mouth.smoothedMouthStrength);
    }
}
