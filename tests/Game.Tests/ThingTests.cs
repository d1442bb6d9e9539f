/*
 * Hosts or boots the game through GameRun and steps frames with Engine. Each thing is worked
 * either by calling its Interact or TakeSeat method as the interactor would, or by feeding input
 * through Key, Hold, Tap and the mouse. The tests then check its networked values, components,
 * camera state and water-grid edges. Most tests rely on fixed frame counts after hosting: 680 for
 * the printed body, 700 for the body hand-over, and 10 for the sub's tiles.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;
using static GameRun;

// J39-J46: things in the sub (door, lights, gunner seat and gun, radar) and on the deck (seat, microwave, tutorial screen), the camera.
public class ThingTests
{
    // Clicks a named thing with the free cursor (Alt held).
    static void AltClick(string name) => AltClick(Find<Transform>(name));
    /// <summary>
    /// Press, move, tap and release are spaced by two-frame waits, so the click has fully taken
    /// effect when this returns; callers assert straight after it.
    /// </summary>
    static void AltClick(Transform t)
    {
        Key("AltCursor").Press();
        Mouse.current.MoveTo(OnScreen(t.position));
        Engine.RunFrames(2);
        Tap("Select");
        Key("AltCursor").Release();
        Engine.RunFrames(2);
    }

    // The host's body, printed, turned left (to -x) and looking 20 degrees down: the deck seat, microwave and screen ahead.
    static PControllerManager BodyTurnedLeft()
    {
        GameRun.Host();
        Engine.RunFrames(680);
        Hold("Look", -900, -200);
        Engine.RunFrames(2);
        return PControllerManager.me;
    }

    static SubBehaviour HostSub(int frames = 5)
    {
        GameRun.Host();
        Engine.RunFrames(frames);
        return Find<SubBehaviour>();
    }

    static int Seg(SubBehaviour sub, int x, int y, int z) => sub.waterGrid.tileToSegmentId[new Vector3Int(x, y, z)];

    [Fact]
    public void J39_TheDoorOpensAndClosesAndLetsWaterThrough()
    {
        var sub = HostSub(700); // the host's body handed over
        var door = Find<DoorInteractable>();
        // These cells lie on either side of the closed door, so the grid puts them in separate
        // segments.
        int main = Seg(sub, 1, 2, 4), front = Seg(sub, 1, 2, 5);
        Assert.NotEqual(main, front);
        Assert.Equal("Open Door", door.ActionDisplayText(PController_Interactor.Mod.None));
        // The closed door's collider is solid; opening turns it into a trigger, and closing makes
        // it solid again.
        Assert.False(door.GetComponent<BoxCollider>().isTrigger);
        door.Interact(PController_Interactor.Mod.None); // as the Interactor does on a click
        Engine.RunFrames(2);
        Assert.True(door.isOpen.Value);
        Assert.False(door.CanInteract()); // mid-animation
        Assert.True(door.GetComponent<BoxCollider>().isTrigger);
        // Two frames after opening, no hole edge links the rooms yet; the join only comes partway
        // through the animation.
        Assert.False(sub.waterGrid.holeEdges.TryGetValue(main, out var e) && e.ContainsKey(front));
        Engine.RunFrames(130); // half the 4 s animation: the rooms are joined, bottom and top cells
        // Edges of equal flow now join the two rooms on both the y 2 and the y 3 levels.
        Assert.Equal(2 * WaterGrid.MAX_PER_CELL, sub.waterGrid.holeEdges[main][front].maxFlow);
        Assert.Equal(2 * WaterGrid.MAX_PER_CELL, sub.waterGrid.holeEdges[Seg(sub, 1, 3, 4)][Seg(sub, 1, 3, 5)].maxFlow);
        Engine.RunFrames(120);
        Assert.Equal("Close Door", door.ActionDisplayText(PController_Interactor.Mod.None));
        // Water placed in the main room alone reaches the front room within 30 frames, through the
        // edge the open door made.
        sub.waterGrid.segments[main].water = 40 * WaterGrid.MAX_PER_CELL / 16;
        Engine.RunFrames(30);
        Assert.True(sub.waterGrid.segments[front].water > 0);
        door.Interact(PController_Interactor.Mod.None);
        Engine.RunFrames(250);
        Assert.False(door.isOpen.Value);
        Assert.False(door.GetComponent<BoxCollider>().isTrigger);
        Assert.False(sub.waterGrid.holeEdges.TryGetValue(main, out e) && e.ContainsKey(front));
        // clicked from both sides: at the helm, facing it, the body opens it; in the front room, turned round, it closes it
        PControllerManager.me.TeleportTo(sub.transform.TransformPoint(new Vector3(1, 2.1f, 4) - sub.centerOfMass.Value));
        Engine.RunFrames(3);
        Tap("Select", 250);
        Assert.True(door.isOpen.Value);
        PControllerManager.me.TeleportTo(sub.transform.TransformPoint(new Vector3(1, 2.1f, 5.1f) - sub.centerOfMass.Value));
        // Turning the view right round makes the body face the door from the front room before it
        // clicks.
        Hold("Look", 1800, 0, 3);
        Tap("Select", 250);
        Assert.False(door.isOpen.Value);
    }

    [Fact]
    public void J40_TheSwitchTurnsTheLightsOffAndOn_LampsSwing()
    {
        var sub = HostSub();
        var sw = Find<LightSwitchBehavior>();
        var lamp = Find<CeilingLightBehavior>();
        var light = lamp.GetComponentInChildren<Light>();
        var box = lamp.GetComponentInChildren<BoxLight>();
        Assert.Equal("Turn Off", sw.ActionDisplayText(PController_Interactor.Mod.None));
        // The BoxLight's scale is the light tile's boxLightVolume, (3, 2, 6), from the sub's
        // layout.
        Assert.Equal(new Vector3(3, 2, 6), box.transform.localScale);
        sw.Interact(PController_Interactor.Mod.None);
        Engine.RunFrames(2);
        // Turning off adds channel 0 to disabledLightChannels, disables both the Light and the
        // BoxLight, and drops the BoxLight from the shared allLights list; turning on undoes all
        // three.
        Assert.Contains(0, sub.disabledLightChannels);
        Assert.False(light.enabled || box.enabled);
        Assert.DoesNotContain(box, BoxLight.allLights);
        Assert.Equal("Turn On", sw.ActionDisplayText(PController_Interactor.Mod.None));
        sw.Interact(PController_Interactor.Mod.None);
        Engine.RunFrames(2);
        Assert.True(light.enabled && box.enabled);
        Assert.Contains(box, BoxLight.allLights);
        // drive ahead: the lamp swings back
        sub.GetComponentInChildren<DriversSeat>().TakeSeat();
        Key("Move").SetValue(new Vector2(0, 1));
        Engine.RunFrames(30);
        Key("Move").SetValue(Vector2.zero);
        float x = lamp.transform.localEulerAngles.x;
        // A tilt one way reads between 1 and 180, while the other way would wrap to just under
        // 360, so this range checks the swing's direction.
        Assert.True(x > 1 && x < 180, "lamp x " + x);
    }

    [Fact]
    public void J41_ClickASeatToSitTabToStandUp()
    {
        var body = BodyTurnedLeft();
        var seat = Find<Seat>("DeckSeat");
        AltClick(seat.transform.Find("SeatInteractor"));
        // Sitting stores the clicker's ClientId; Tab sets it back to -1 and clears the static
        // anyActiveSeats.
        Assert.Equal(body.LocalConnection.ClientId, seat.sitterConnId.Value);
        Assert.True(Seat.anyActiveSeats);
        Engine.RunFrames(120);
        // After 120 frames the body must be within 0.1 of the spot on x and z, its flat head
        // forward within about 18 degrees of the spot's (dot 0.95), and the right hand within 0.3
        // of its spot.
        var d = seat.spot.position - body.transform.position;
        Assert.True(new Vector2(d.x, d.z).magnitude < 0.1f, "off the spot by " + d);
        Assert.True(Vector3.Dot(body.headTransform.forward.WithY(0).normalized, seat.spot.forward) > 0.95f);
        Assert.True((Find<Transform>("RightHand").position - seat.rightHandSpot.position).magnitude < 0.3f);
        Tap("Tab");
        Assert.Equal(-1, seat.sitterConnId.Value);
        Assert.False(Seat.anyActiveSeats);
    }

    [Fact]
    public void J42_TheMicrowavePrintsTheBlueprintsItem()
    {
        BodyTurnedLeft();
        var mw = Find<MicrowaveBehavior>();
        Assert.Equal("Knife", mw.blueprintSlot.GetComponentInChildren<BlueprintBehavior>().itemName.text);
        Assert.Equal("Start Cookin", mw.microwaveButton.message);
        AltClick("StartButton");
        Assert.True(mw.isPrinting.Value);
        // 27.3 s at 60 frames a second is 1638 frames; 85% of that is 1392 frames, by which the
        // blueprint is used up and the knife dropped, but the reset button is still blank.
        Engine.RunFrames((int)(27.3f * 60 * 0.85f));
        Assert.Null(mw.blueprintSlot.container[0]);
        var knife = Object.FindObjectsByType<DroppedItemBehavior>(FindObjectsSortMode.None).Single(d => d.item.Value.id == Scenes.Knife);
        Assert.True((knife.transform.position - mw.printOutputSpot.position).magnitude < 0.5f);
        Assert.Equal("", mw.resetButton.message);
        // The remaining 15% (245 frames) plus 10 more passes the full time, after which the reset
        // button reads Close Door.
        Engine.RunFrames((int)(27.3f * 60 * 0.15f) + 10);
        Assert.Equal("Close Door", mw.resetButton.message);
        AltClick("CloseButton");
        Assert.False(mw.isPrinting.Value);
        Assert.Equal("", mw.microwaveButton.message); // no blueprint left
    }

    // The gunner seat taken as a click on it does (Seat.TakeSeat), after the sub's tiles are in.
    static (GunnerSeat, HardpointGunBehavior) ManTheGun()
    {
        HostSub(10);
        var seat = Find<GunnerSeat>();
        seat.TakeSeat();
        Engine.RunFrames(3);
        return (seat, Find<HardpointGunBehavior>());
    }

    [Fact]
    public void J43_TheGunnerAimsAndFiresTheHardpointGun()
    {
        var (seat, gun) = ManTheGun();
        Assert.True(gun.camControlPoint.IsCameraHere);
        Hold("Look", 300, 200);
        Engine.RunFrames(2);
        // A look input of (300, 200) yaws the gun to 30 degrees; the barrel's local x of 340 is
        // -20 wrapped into 0 to 360.
        Assert.Equal(30f, gun.transform.localEulerAngles.y, 1);
        Assert.Equal(340f, gun.transform.Find("Barrel").localEulerAngles.x, 1); // 20 degrees up
        Tap("Select");
        int Bullets() => Object.FindObjectsByType<BulletBehavior>(FindObjectsSortMode.None).Length;
        Assert.Equal(1, Bullets());
        Assert.Equal(0.95f, seat.ammoContainer[0].durability, 3);
        seat.ammoContainer[0].durability = 0;
        Engine.RunFrames(60);
        // Bullets are recounted after the wait, so only new ones matter; at durability 0 a tap
        // adds none and plays the trigger sound instead.
        int before = Bullets();
        Tap("Select");
        Assert.Equal(before, Bullets()); // none new: it clicks
        Assert.True(seat.triggerAudio.isPlaying);
    }

    [Fact]
    public void J44_TheRadarOrbitsZoomsAndPings()
    {
        var sub = HostSub(10);
        var seat = Find<Seat>("RadarSeat");
        var orbit = Find<Prototype_OrbitCam>();
        var ping = Find<Prototype_RadarCamCubemapExtras>().GetComponent<AudioSource>();
        seat.TakeSeat();
        Engine.RunFrames(3);
        Hold("Look", 200, 100);
        // Look (200, 100) sets the orbit to yaw 50 and pitch -10; one zoom step sets 1.25 at once,
        // while the radar's own zoom only reaches 1.2 to 1.25 after 120 frames.
        Assert.Equal(50f, orbit.yRot, 1);
        Assert.Equal(-10f, orbit.xRot, 1);
        Hold("Zoom", 0, 1);
        Assert.Equal(1.25f, orbit.zoom.Value, 3);
        Engine.RunFrames(120);
        Assert.InRange(orbit.radar.zoom, 1.2f, 1.25f);
        int pings = 0;
        bool was = ping.isPlaying;
        // Pings are counted as rises of isPlaying; 660 frames are 11 s at the 60 frames a second
        // used in J42, enough for two 5 s pings.
        for (int i = 0; i < 660; i++) { Engine.RunFrame(); if (ping.isPlaying && !was) pings++; was = ping.isPlaying; }
        Assert.Equal(2, pings); // every 5 s
    }

    [Fact]
    public void J45_TheTutorialScreensButtonsChangeItsState()
    {
        Boot();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");     // no server started: the screen has no controller here
        Engine.RunFrames(3);
        // Reflection reads the SyncVar's private OnChange delegate; a single handler after three
        // frames shows it was subscribed once, not on every frame.
        var changed = typeof(FishNet.Object.Synchronizing.SyncVar<int>).GetField("OnChange", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.Single(((System.Delegate)changed.GetValue(Find<TutorialScreenBehavior>().state)).GetInvocationList());   // one state handler, not one a frame
        BodyTurnedLeft();
        var screen = Find<TutorialScreenBehavior>();
        Assert.Equal(0, screen.state.Value);
        AltClick("BtnStart");
        Assert.Equal(1, screen.state.Value);
        // After 80 frames the screen stands at the location for state 1 and shows only that
        // state's screen.
        Engine.RunFrames(80);
        Assert.Equal(screen.stateLocations[1].position, screen.transform.position);
        Assert.True(screen.stateScreens[1].activeSelf && !screen.stateScreens[0].activeSelf);
        AltClick("BtnNext");
        Assert.Equal(2, screen.state.Value);
        Engine.RunFrames(80);
        AltClick("BtnAnimal1");
        // BtnAnimal1 moves the state from 2 straight to 4.
        Assert.Equal(4, screen.state.Value);
    }

    [Fact]
    public void J46_TheCameraTakesTheTopPointShakesTintsAndMuffles()
    {
        var (seat, gun) = ManTheGun();
        var mgr = CameraMgr.instance;
        var filter = mgr.GetComponent<CameraWaterDetector>().waterFilter;
        Assert.Same(gun.camControlPoint, mgr.lastActivePoint); // priority 7 over the print spot's 1
        Assert.True(filter.activeSelf); // the gun's view is out in the sea
        Assert.True(gun.GetComponent<AudioLowPassFilter>().enabled);
        Assert.False(Find<DoorInteractable>().GetComponent<AudioLowPassFilter>().enabled); // in the sub's air
        // A shot starts the control point's shake, moving the camera off the point; after 10
        // frames it sits on the point again.
        Tap("Select", 2);
        Assert.True(gun.camControlPoint.shakeTime > 0);
        Assert.NotEqual(gun.camControlPoint.transform.position, mgr.transform.position);
        Engine.RunFrames(10);
        Assert.Equal(gun.camControlPoint.transform.position, mgr.transform.position);
        // Standing up hands the camera back to the PlayerSpawner's CameraPoint and turns off the
        // water filter.
        Tap("Tab");
        Assert.Same(PlayerSpawner.instance.GetComponent<CameraPoint>(), mgr.lastActivePoint);
        Assert.False(filter.activeSelf);
    }
}
