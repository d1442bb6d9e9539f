// The printer area: on the deck, the company printer as a tile (printer, print behaviour, printer seat with its console button,
// the tank with its body print), and the printer console UI (PrinterUIRoot: catalogue, stage printer, StageCamera).
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The item-button prefab that PrinterPrefabs builds and PrinterUI hands to the catalogue as
    /// its itemButtonPrefab. Register passes PrinterPrefabs to Engine.Build before it registers the
    /// Game builder, whose PrinterScene leads to PrinterUI.
    /// </summary>
    static GameObject printItemButtonPrefab;

    /// <summary>
    /// The button is 220 pixels square. `at` is half that side, so the sprite spot, the label and
    /// the cross all share one centre pixel. The cross is 200x200, which leaves 10 pixels of button
    /// on each side.
    /// </summary>
    static partial void PrinterPrefabs()
    {
        var btn = Prefab("PrintItemButton", typeof(RectTransform), typeof(Image), typeof(PrintUIItemBtn)).GetComponent<PrintUIItemBtn>();
        var at = new Vector2(110, 110);
        ((RectTransform)btn.transform).sizeDelta = new Vector2(220, 220);
        btn.bg = btn.GetComponent<Image>();
        // The 1x1 sprite spot has no Image, so it only marks a position.
        btn.spriteSpot = Rect("spriteSpot", btn.transform, at, Vector2.one);
        btn.label = Text("label", btn.transform, at);
        // Only the GameObject of the cross is stored, not its Image.
        btn.disabledX = Rect("disabledX", btn.transform, at, new Vector2(200, 200), typeof(Image)).gameObject;
        printItemButtonPrefab = btn.gameObject;
    }

    static partial void PrinterScene()
    {
        // The printer tile: a RenderedSubTile of no sub (sub ids start at 1), so it stays where it is, on the deck ahead of the print spot.
        var tile = Obj("PrinterTile", null, typeof(NetworkObject), typeof(RenderedSubTile), typeof(ItemPrintBehavior)).transform;
        // The tile comes from Obj with no parent and is never moved, so it stays at the origin.
        // The printer therefore sits at world (0, Deck, 5).
        var printer = At("CompanyPrinter", tile, new Vector3(0, Deck, 5), typeof(CompanyPrinterBehavior)).GetComponent<CompanyPrinterBehavior>();
        // The 180-degree turn makes the printer's local +Z point along world -Z, towards the seat
        // at z -1. So the print spot at local z 1.5 lands at world z 3.5. The detection area at
        // local (0, 1, 3.5) lands at world (0, Deck + 1, 1.5).
        printer.transform.rotation = Quaternion.Euler(0, 180, 0);
        var model = At("PrinterModel", printer.transform, Vector3.zero, typeof(Animator));
        printer.headTransform = At("PrinterHead", model, Vector3.up * 2.5f);
        printer.printSpot = At("PrinterPrintSpot", printer.transform, Vector3.forward * 1.5f);
        printer.detectionArea = At("PrinterDetectionArea", printer.transform, new Vector3(0, 1, 3.5f));
        // A scale of 8 by 4 by 8 around world z 1.5 spans z -2.5 to 5.5 and x -4 to 4. That takes
        // in the seat at z -1.
        printer.detectionArea.localScale = new Vector3(8, 4, 8);
        // Each sound gets its own AudioSource child and a new clip named after it, with its length
        // set directly. The print sound gets 6, and the clips and buzz sources get 1.
        AudioSource Audio(string name, float length)
        {
            var a = Obj(name, printer.transform, typeof(AudioSource)).GetComponent<AudioSource>();
            a.clip = new AudioClip { name = name, length = length };
            return a;
        }
        printer.audioSourcePrint = Audio("PrintSound", 6);
        printer.audioSourceClips = Audio("PrinterClips", 1);
        printer.audioSourceBuzzing = Audio("PrinterBuzz", 1);
        // The two emitters mirror each other at local x -0.5 and 0.5 (see Emitter).
        printer.emitterL = Emitter("EmitterL", printer.transform, -0.5f);
        printer.emitterR = Emitter("EmitterR", printer.transform, 0.5f);
        // The light's mesh and its Light component sit on one object, 1.5 up the model. The
        // renderer gets a fresh Material of its own.
        printer.readyLightRenderer = At("ReadyLight", model, Vector3.up * 1.5f, typeof(MeshRenderer), typeof(Light)).GetComponent<MeshRenderer>();
        printer.readyLightRenderer.sharedMaterial = new Material { name = "ReadyLight" };
        printer.readyLight = printer.readyLightRenderer.GetComponent<Light>();

        // The printer seat at the print spot, facing the printer; its console button floats at arm's length up-left.
        var seat = At("PrinterSeat", tile, new Vector3(0, Deck, -1), typeof(SeatPrinterInterface)).GetComponent<SeatPrinterInterface>();
        seat.cameraPoint = At("PrinterSeatCamera", seat.transform, Vector3.up * 1.6f, typeof(CameraPoint)).GetComponent<CameraPoint>();
        // This is priority 6, against 3 for the print view and 0 for the tank set further down.
        seat.cameraPoint.priority = 6;
        seat.spot = At("Spot", seat.transform, Vector3.zero);
        // The hand spots mirror each other at x ±0.3, one unit up and 0.4 forward of the seat.
        seat.rightHandSpot = At("RightHand", seat.transform, new Vector3(0.3f, 1, 0.4f));
        seat.leftHandSpot = At("LeftHand", seat.transform, new Vector3(-0.3f, 1, 0.4f));
        // The console is placed in world space first.
        var console = Box("PrinterConsole", new Vector3(-0.9f, Deck + 2.1f, 0.8f), new Vector3(0.6f, 0.4f, 0.1f), typeof(SeatInteractor));
        // Because it is a trigger, the box registers overlaps without physically blocking anyone.
        console.isTrigger = true;
        // worldPositionStays is true, so the console keeps its world spot. Relative to the seat at
        // (0, Deck, -1) that is local (-0.9, 2.1, 1.8).
        console.transform.SetParent(seat.transform, true);
        // The first text is shown while the seat is free, the second while someone holds it.
        console.GetComponent<SeatInteractor>().seatDisplayText = "Use Printer";
        console.GetComponent<SeatInteractor>().seatDisplayTextTaken = "Printer in use";

        // The tank, where a player without a body waits: under the PlayerSpawner's view while that prints bodies; once the level
        // begins (CatfishLevelBehaviour) that view drops to priority 0 too and the tank, made later, wins the tie.
        var tank = At("PrinterTank", tile, new Vector3(-3, Deck + 1.5f, 5), typeof(CameraPoint), typeof(SpawnPlayerAction));
        var tankPoint = tank.GetComponent<CameraPoint>();
        tankPoint.isActive = true;
        tankPoint.priority = 0;
        var spawn = tank.GetComponent<SpawnPlayerAction>();
        spawn.printer = printer;
        spawn.playerPrefab = playerPrefab;
        // The print view sits at local (1, 0, -1) from the tank, which is world (-2, Deck + 1.5,
        // 4).
        spawn.printPoint = At("PrintView", tank, new Vector3(1, 0, -1), typeof(CameraPoint)).GetComponent<CameraPoint>();
        // At priority 3 it sits between the tank's 0 and the seat camera's 6.
        spawn.printPoint.priority = 3;

        // The console UI is built in screen space, outside the tile.
        PrinterUI();
    }

    /// <summary>
    /// Each emitter goes 1.5 up and 0.5 forward of its parent, offset sideways by x. It shares the
    /// scene's spark prefab.
    /// </summary>
    static CarbonBlobEmitter Emitter(string name, Transform parent, float x)
    {
        var e = At(name, parent, new Vector3(x, 1.5f, 0.5f), typeof(CarbonBlobEmitter)).GetComponent<CarbonBlobEmitter>();
        e.sparkPrefab = sparkPrefab;
        // The chained assignment sets particleSpeed to 1 first, then particleDuration to that same
        // 1.
        e.particleDuration = e.particleSpeed = 1;
        return e;
    }

    // The console: a screen canvas over the stage camera's picture; categories at the top, items in a row, details and Print at the right.
    static void PrinterUI()
    {
        // The stage camera is put 500 units below the origin, and the stage root is moved onto it.
        // That way every stage model built below sits around that camera and away from the game
        // world.
        var stageCam = Obj("StageCamera", null, typeof(Camera), typeof(StageCamera)).GetComponent<StageCamera>();
        stageCam.transform.position = new Vector3(0, -500, 0);
        var stageRoot = Obj("Stage", null).transform;
        stageRoot.position = stageCam.transform.position;

        // This canvas uses sorting order 8.
        var canvas = ScreenCanvas("PrinterCanvas", 8);
        var root = canvas.gameObject.AddComponent<PrinterUIRoot>();
        // The full-screen content rect, centred at (960, 540), holds the stage view, the catalogue
        // and the stage printer's screen parts. PrinterUIRoot keeps it as root.content.
        var content = Rect("PrinterContent", canvas, ScreenSize / 2, ScreenSize);
        root.content = content.gameObject;
        // The stage view is the first child of content. Later siblings such as the catalogue draw
        // over it.
        stageCam.camImg = Rect("StageView", content, ScreenSize / 2, ScreenSize, typeof(RawImage)).GetComponent<RawImage>();

        var ui = Rect("Catalogue", content, ScreenSize / 2, ScreenSize, typeof(PrintUICatItemSelection)).GetComponent<PrintUICatItemSelection>();
        ui.itemButtonPrefab = printItemButtonPrefab;
        ui.stageRoot = stageRoot;
        ui.colorBG = new Color(0.2f, 0.2f, 0.2f);
        ui.colorBGSelected = new Color(0.9f, 0.7f, 0.2f);
        ui.colorPrintBlocked = Color.gray;
        ui.colorPrintAvailable = Color.green;
        ui.colorPrintHovered = Color.white;
        // The catalogue has three tools, one body and two trinkets.
        ui.itemIdsTools = new List<int> { FoamSprayer, TankGun, Knife };
        ui.itemIdsBodies = new List<int> { DiveSuit };
        ui.itemIdsTrinkets = new List<int> { Flashlight, Battery };
        // Each category is a 300x150 button at y 950, with its sprite spot and label on the same
        // centre. A matching model is placed on the stage. The out parameters split these between
        // ui and stageCam.
        Image Category(string name, float x, out RectTransform spriteSpot, out RectTransform label, out Transform sprite)
        {
            var c = Rect(name, ui.transform, new Vector2(x, 950), new Vector2(300, 150), typeof(Image));
            spriteSpot = Rect(name + "Sprite", c, new Vector2(x, 950), Vector2.one);
            label = Text(name + "Label", c, new Vector2(x, 950), name).rectTransform;
            sprite = Obj(name + "Model", stageRoot, typeof(MeshRenderer)).transform;
            return c.GetComponent<Image>();
        }
        // The categories are centred at x 300, 700 and 1100, 400 apart. With 300-wide buttons that
        // leaves a 100-pixel gap between them.
        ui.toolsBtn = Category("Tools", 300, out ui.toolsSpriteSpot, out stageCam.labelTools, out stageCam.spriteTools);
        ui.bodiesBtn = Category("Bodies", 700, out ui.bodiesSpriteSpot, out stageCam.labelBodies, out stageCam.spriteBodies);
        ui.trinketsBtn = Category("Trinkets", 1100, out ui.trinketsSpriteSpot, out stageCam.labelTrinkets, out stageCam.spriteTrinkets);
        // stageCam is given the same rects the catalogue owns, so both work from one set of screen
        // positions.
        stageCam.catTools = (RectTransform)ui.toolsBtn.transform;
        stageCam.catBodies = (RectTransform)ui.bodiesBtn.transform;
        stageCam.catTrinkets = (RectTransform)ui.trinketsBtn.transform;
        stageCam.spriteLocTools = ui.toolsSpriteSpot;
        stageCam.spriteLocBodies = ui.bodiesSpriteSpot;
        stageCam.spriteLocTrinkets = ui.trinketsSpriteSpot;
        // A 1x1 marker at (300, 600) that gives the item row its start position.
        ui.itemStartSpot = Rect("ItemRow", ui.transform, new Vector2(300, 600), Vector2.one);

        // The details column is centred on x 1500. The costs sit at x 1450 (carbon) and 1650
        // (metal), with the carbon marker at 1350, left of its cost.
        ui.speechText = Text("PrinterSpeech", ui.transform, new Vector2(1500, 800), "What shall I print?");
        ui.itemDetailsName = Text("ItemName", ui.transform, new Vector2(1500, 750));
        ui.itemDetailsDesc = Text("ItemDescription", ui.transform, new Vector2(1500, 690));
        ui.itemDetailsCarbonCost = Text("CarbonCost", ui.transform, new Vector2(1450, 620));
        ui.itemDetailsMetalCost = Text("MetalCost", ui.transform, new Vector2(1650, 620));
        ui.carbonSpriteSpot = Rect("CarbonSpot", ui.transform, new Vector2(1350, 620), Vector2.one);
        // The carbon model lives on the stage, and carbonSpriteSpot is its screen position.
        ui.carbonSprite = Obj("CarbonModel", stageRoot, typeof(MeshRenderer));
        ui.itemDetailsItemSpot = Rect("ItemDetailSpot", ui.transform, new Vector2(1500, 450), Vector2.one);
        // The Print button is 300x100 at (1500, 250). Both of its texts are children centred on
        // it.
        ui.printBg = Rect("Print", ui.transform, new Vector2(1500, 250), new Vector2(300, 100), typeof(Image)).GetComponent<Image>();
        ui.printBtnText = Text("PrintLabel", ui.printBg.transform, new Vector2(1500, 250), "Print");
        ui.printBtnErrorText = Text("PrintError", ui.printBg.transform, new Vector2(1500, 250));

        // The stage printer: the character at the right that follows the mouse and waves when clicked (PrintUI).
        var stagePrinter = Obj("StagePrinter", stageRoot, typeof(Animator)).transform;
        stageCam.printerRoot = stagePrinter;
        stageCam.printerAnimator = stagePrinter.GetComponent<Animator>();
        // The name tag and screen spot share (1500, 600), the centre of the 500x600 PrinterArea.
        // That area spans x 1250 to 1750 and y 300 to 900.
        stageCam.screenLocation = Rect("PrinterScreenSpot", content, new Vector2(1500, 600), Vector2.one);
        stageCam.printerNameTag = Text("PrinterNameTag", content, new Vector2(1500, 600), "Company Printer").rectTransform;
        var print = content.gameObject.AddComponent<PrintUI>();
        // The bones are chained. The spine is 1 up, the chest 0.5 above it and the head 0.5 above
        // that, which puts the head 2 up from the stage printer.
        print.printerSpine = At("Spine", stagePrinter, Vector3.up);
        print.printerChest = At("Chest", print.printerSpine, Vector3.up * 0.5f);
        print.printerHead = At("Head", print.printerChest, Vector3.up * 0.5f);
        // The default look target is at head height (2 up) and 2 units back along local -Z.
        print.defaultLookPos = At("DefaultLook", stagePrinter, new Vector3(0, 2, -2));
        print.printerArea = Rect("PrinterArea", content, new Vector2(1500, 600), new Vector2(500, 600));
        print.speechSpot = Rect("SpeechSpot", content, new Vector2(1500, 850), Vector2.one);
        // The 500x120 bubble centred at y 850 spans y 790 to 910.
        print.speechBubble = Rect("SpeechBubble", content, new Vector2(1500, 850), new Vector2(500, 120), typeof(Image));
    }
}
