// Until the items area lands: the Game scene's Stuff, the ContainerManager that makes the body's containers, and the bare
// hotbar HUD that the body's controllers read (HotbarUI.instance). The items area's ItemScene builds all of these; drop
// this file (and its two calls in PlayerScene.cs) when it does.
using System.Collections.Generic;
using FishNet.Object;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static GameObject interimContainerPrefab, interimSlotPrefab;
    static Stuff gameStuff;

    static void PlayerItemsInterimPrefabs()
    {
        interimContainerPrefab = Prefab("ItemContainer", typeof(NetworkObject), typeof(ItemContainer));
        var slot = Prefab("InvSlot", typeof(RectTransform), typeof(InvSlotUI)).GetComponent<InvSlotUI>();
        var at = new Vector2(32, 32);
        var size = new Vector2(64, 64);
        slot.GetComponent<RectTransform>().sizeDelta = size;
        slot.content = Rect("content", slot.transform, at, size);
        slot.bg = Rect("bg", slot.content, at, size, typeof(Image)).GetComponent<Image>();
        slot.itemSprite = Rect("item", slot.content, at, size, typeof(Image)).GetComponent<Image>();
        slot.restrictionSprite = Rect("restriction", slot.content, at, size, typeof(Image)).GetComponent<Image>();
        slot.handOverlay = Rect("hand", slot.content, at, size, typeof(Image)).GetComponent<Image>();
        slot.durabilityBG = Rect("durabilityBG", slot.content, new Vector2(32, 6), new Vector2(48, 4), typeof(RawImage)).GetComponent<RawImage>();
        slot.durability = Rect("durability", slot.content, new Vector2(32, 6), new Vector2(48, 4), typeof(RawImage)).GetComponent<RawImage>();
        slot.hotkeyTxt = Text("hotkey", slot.content, new Vector2(8, 56));
        slot.countText = Text("count", slot.content, new Vector2(56, 8));
        interimSlotPrefab = slot.gameObject;
    }

    // Stuff lives in the MainMenu scene; the Game scene gets its own for its prefabs (one, whichever area asks first).
    public static Stuff GameStuff()
    {
        if (gameStuff != null) return gameStuff;
        gameStuff = Obj("Stuff", null, typeof(Stuff)).GetComponent<Stuff>();
        gameStuff.litTMProFont = new TMP_FontAsset { name = "LitFont" };
        return gameStuff;
    }

    static void PlayerItemsInterim()
    {
        Obj("ContainerManager", null, typeof(NetworkObject), typeof(ContainerManager)).GetComponent<ContainerManager>().containerPrefab = interimContainerPrefab;
        foreach (var n in new[] { "suit", "head", "light" })
            GameStuff().namedSprites.Add(new Stuff.NamedSprite { name = n, sprite = new Sprite { name = n } });
        var hud = ScreenCanvas("HUDCanvas", 5);
        var hotbar = hud.gameObject.AddComponent<HotbarUI>();
        hotbar.content = Rect("HotbarContent", hud, ScreenSize / 2, ScreenSize);
        hotbar.slotPrefab = interimSlotPrefab;
        hotbar.dropZone = Rect("DropZone", hud, new Vector2(160, 90), new Vector2(200, 120), typeof(Image)).GetComponent<Image>();
        hotbar.dropZoneBorder = Rect("DropZoneBorder", hotbar.dropZone.transform, new Vector2(160, 90), new Vector2(200, 120), typeof(Image)).GetComponent<Image>();
    }
}
