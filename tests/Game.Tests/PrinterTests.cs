/*
 * Tests the printer seat, its catalogue console and the printer by driving a hosted run with the
 * mouse and input actions. Most tests first call Body, which hosts and waits out the first body
 * print. They then call Sit, which clicks the seat's console with the freed cursor, and PickItem
 * and GameRun.Click then work the console's UI. Objects are found by name including inactive ones,
 * since the console's content starts hidden. Printer and Content are looked up afresh on each use.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;
using static GameRun;

// J47-J51: the printer seat and console, browsing the catalogue, printing an item and a body, the printer's greeting.
public class PrinterTests
{
    /// <summary>
    /// Returns the first component of type T whose object has this name, inactive objects included.
    /// First throws when nothing matches, which fails the test at that point.
    /// </summary>
    static T Find<T>(string name) where T : Component =>
        Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(c => c.name == name);

    static CompanyPrinterBehavior Printer => Find<CompanyPrinterBehavior>("CompanyPrinter");
    static GameObject Content => PrinterUIRoot.instance.content;

    // The host's printed body clicks the printer seat's console with the free cursor: it sits down and the console opens.
    static void Sit()
    {
        InputSystem.actions.FindAction("AltCursor").Press();
        // The console's world position goes through OnScreen before the mouse moves there, and the
        // freed cursor makes the move point rather than turn the view.
        Mouse.current.MoveTo(OnScreen(Find<Transform>("PrinterConsole").position));
        // Three frames let the hover register before Select is tapped. J47 shows the seat confines
        // the cursor again after AltCursor is released.
        Engine.RunFrames(3);
        Tap("Select");
        InputSystem.actions.FindAction("AltCursor").Release();
        Engine.RunFrames(3);
    }

    static void Body()
    {
        GameRun.Host();
        // Same 680-frame wait as PlayerTests' Body, but it asserts the hand-over instead of
        // returning the body.
        Engine.RunFrames(680);
        Assert.NotNull(PControllerManager.me);
    }

    // Points at the i-th item of the shown category and selects it.
    static void PickItem(int i)
    {
        // Items sit 260 pixels apart along ItemRow, so i = 1 points 260 pixels to the right of the
        // first item.
        Mouse.current.MoveTo(Find<RectTransform>("ItemRow").position + i * 260 * Vector3.right);
        Engine.RunFrames(2);
        Tap("Select", 15);
    }

    static string Text(string name) => Find<TMPro.TMP_Text>(name).text;

    [Fact]
    public void J47_ThePrinterSeatOpensTheConsoleAndTabClosesIt()
    {
        Body();
        Assert.False(Content.activeSelf);
        Sit();
        var seat = Find<SeatPrinterInterface>("PrinterSeat");
        // A value of 0 is the host's own client sitting, and after Tab the seat reads −1 with
        // nobody in it.
        Assert.Equal(0, seat.sitterConnId.Value);
        Assert.True(Content.activeSelf);
        Assert.Same(Find<RenderedSubTile>("PrinterTile"), PrinterUIRoot.activeRST);
        Assert.Same(seat.cameraPoint, CameraMgr.instance.lastActivePoint);
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        var shown = StageCamera.instance.camImg.texture;
        // Width is restored after one frame so the rest of the run sees the usual size. That
        // single frame is what makes the stage rebuild its texture 1600 wide.
        Screen.width = 1600;                                             // the window resized: the stage's old texture goes
        Engine.RunFrame();
        Screen.width = 1920;
        // Unity's == shows the old texture was destroyed.
        Assert.True(shown == null);
        Assert.Equal(1600, StageCamera.instance.camImg.texture.width);
        Tap("Tab");
        Assert.Equal(-1, seat.sitterConnId.Value);
        Assert.False(Content.activeSelf);
    }

    [Fact]
    public void J48_CategoriesShowTheirItemsWithPreviewsNameDescriptionAndCost()
    {
        Body();
        Sit();
        GameRun.Click("Trinkets");
        // Labels are sorted so the check does not depend on the order in which FindObjectsByType
        // returns the buttons.
        var labels = Object.FindObjectsByType<PrintUIItemBtn>(FindObjectsSortMode.None).Select(b => b.label.text).OrderBy(s => s).ToArray();
        Assert.Equal(new[] { "Battery", "Flashlight" }, labels);
        Assert.Equal(2, Find<Transform>("Stage").GetComponentsInChildren<RenderedItem>().Length);
        PickItem(0);
        Assert.Equal("Flashlight", Text("ItemName"));
        Assert.Equal("Worn on the head. Takes a battery.", Text("ItemDescription"));
        Assert.Equal("1", Text("CarbonCost"));
        Assert.Equal("0 metal", Text("MetalCost"));
        Assert.True(Find<TMPro.TMP_Text>("PrintLabel").enabled);
        PickItem(1); // the battery has no print cost: it can't be printed
        Assert.Equal("Battery", Text("ItemName"));
        Assert.False(Find<TMPro.TMP_Text>("PrintLabel").enabled);
        Assert.Equal("missing materials", Text("PrintError"));
        GameRun.Click("Tools");
        // Hovering a Tools item and then switching back checks that the stale hover does not
        // change what PickItem(0) selects in Trinkets.
        Mouse.current.MoveTo(Find<RectTransform>("ItemRow").position);   // a tool hovered just before the switch
        Engine.RunFrames(2);
        GameRun.Click("Trinkets");
        PickItem(0);
        Assert.Equal("Flashlight", Text("ItemName"));
    }

    [Fact]
    public void J49_PrintRunsThePrinterAndTheItemAppearsAtThePrintSpotAndABusyPrinterRefuses()
    {
        Body();
        Sit();
        GameRun.Click("Tools");
        PickItem(1);
        GameRun.Click("Print", 3);
        Assert.True(Printer.printRunning.Value);
        Assert.False(Content.activeSelf); // the seat is left on a started print
        // The dropped item exists as soon as the print starts, with its id already set, and Single
        // fails on more than one.
        var drop = Object.FindObjectsByType<DroppedItemBehavior>(FindObjectsSortMode.None).Single();
        Assert.Equal(Scenes.TankGun, drop.item.Value.id);

        // While it prints, a second Print is refused: nothing more is printed and the console stays open.
        PControllerManager.me.TeleportTo(new Vector3(0, Scenes.Deck, -1));
        // After being moved off the seat, the body sits again to try a second print while the
        // first one runs.
        Engine.RunFrames(3);
        Sit();
        GameRun.Click("Tools");
        PickItem(0);
        GameRun.Click("Print", 3);
        Assert.True(Content.activeSelf);
        // Still one drop, so the refused print made nothing.
        Assert.Single(Object.FindObjectsByType<DroppedItemBehavior>(FindObjectsSortMode.None));
        Tap("Tab");

        // 400 frames outlast the print, after which printObject is cleared and the drop rests
        // exactly on printSpot.
        Engine.RunFrames(400);
        Assert.False(Printer.printRunning.Value);
        Assert.Null(Printer.printObject.Value);
        Assert.Equal(Printer.printSpot.position, drop.transform.position);
        // Interacting with no modifier puts the drop into the first hands slot.
        drop.Interact(PController_Interactor.Mod.None);
        Engine.RunFrames(3);
        Assert.Equal(Scenes.TankGun, P_PlayerInvController.me.hands.container[0].id);
    }

    [Fact]
    public void J50_FromTheTankPrintingABodyGivesItToTheCaller()
    {
        GameRun.Host();
        PlayerSpawner.instance.shouldBeActive.Value = false; // as the level's begin does (CatfishLevelBehaviour): bodiless players wait in the tank
        Engine.RunFrames(3);
        // With no body, the view sits at the tank's camera point and the prompt text is
        // overridden.
        var tank = Find<CameraPoint>("PrinterTank");
        Assert.True(tank.IsCameraHere);
        Assert.Equal("Open Printer Console", InteractionDisplay.overrideActionText);
        Tap("Interact");
        Assert.True(Content.activeSelf);
        // Opened from the tank, the console is in body mode.
        Assert.True(PrintUICatItemSelection.instance.bodyMode);
        GameRun.Click("Bodies");
        PickItem(0);
        GameRun.Click("Print", 3);
        Assert.False(Content.activeSelf);
        Assert.True(Printer.printRunning.Value);
        // While the body prints, the camera watches from PrintView, and the body exists but is not
        // yet the host's.
        Assert.True(Find<CameraPoint>("PrintView").IsCameraHere);
        var body = PControllerManager.ALL_PLAYER_BODIES.Single();
        Assert.False(body.IsOwner);
        // After 420 frames the host owns the body (OwnerId 0) and PrintView is switched off.
        Engine.RunFrames(420);
        Assert.Same(body, PControllerManager.me);
        Assert.Equal(0, body.OwnerId);
        Assert.False(Find<CameraPoint>("PrintView").isActive);
    }

    [Fact]
    public void J51_ThePrinterNoticesNearbyPlayersAndWavesWhenLookedAt()
    {
        Body();
        var wave = Find<Animator>("PrinterModel");
        Assert.True(Printer.playerNearby.Value);
        Assert.False(wave.GetBool("Wave"));
        // Runs at most 1200 frames until the printer looks at player 0, the host. The bound keeps
        // a failure from hanging the test, and the assert after it fails if the look never came.
        for (int i = 0; i < 1200 && Printer.lookAtPlayerId.Value != 0; i++) Engine.RunFrame();
        Assert.Equal(0, Printer.lookAtPlayerId.Value);
        Assert.True(wave.GetBool("_PlayerNearby"));
        Engine.RunFrames(10); // the body looks ahead, at the printer's head
        Assert.True(wave.GetBool("Wave"));
        // The volume is checked to 3 decimal places.
        Assert.Equal(0.5f, Printer.audioSourceBuzzing.volume, 3);          // the buzz faded up to half volume
    }
}
