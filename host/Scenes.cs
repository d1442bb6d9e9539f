// The game's scenes and prefabs, built in code as Unity would load them from the scene and prefab files.
// Each area of the game adds its objects in its own file (partial methods below).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static partial class Scenes
{
    public static readonly Vector2 ScreenSize = new Vector2(1920, 1080);

    // Builds the prefabs (assets) and registers the two scenes the code loads.
    public static void Register()
    {
        Engine.Build(() =>
        {
            PlayerPrefabs();
            ItemPrefabs();
            SubPrefabs();
            ThingPrefabs();
            PrinterPrefabs();
            ToolPrefabs();
            MenuPrefabs();
        });
        SceneManager.RegisterBuilder("MainMenu", BuildMainMenu);
        SceneManager.RegisterBuilder("Game", BuildGame);
    }

    static void BuildMainMenu()
    {
        MainMenuScene();
        MainMenuExtras();
    }

    static void BuildGame()
    {
        GameBase();
        PlayerScene();
        ItemScene();
        SubScene();
        ThingScene();
        PrinterScene();
        ToolScene();
        MenuScene();
    }

    static partial void PlayerPrefabs();
    static partial void ItemPrefabs();
    static partial void SubPrefabs();
    static partial void ThingPrefabs();
    static partial void PrinterPrefabs();
    static partial void ToolPrefabs();
    static partial void MenuPrefabs();
    static partial void MainMenuExtras();
    static partial void PlayerScene();
    static partial void ItemScene();
    static partial void SubScene();
    static partial void ThingScene();
    static partial void PrinterScene();
    static partial void ToolScene();
    static partial void MenuScene();

    // A scene object, optionally under a parent (kept at its local origin).
    public static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    // A prefab asset: never awake in place; Instantiate makes live copies. Data files name it by its name.
    public static GameObject Prefab(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        Engine.MakePrefab(go);
        Resources.Register(name, go);
        return go;
    }

    // A screen-space canvas whose rects are in screen pixels (bottom-left origin).
    public static RectTransform ScreenCanvas(string name, int sortingOrder, Transform parent = null)
    {
        var go = Obj(name, parent, typeof(RectTransform), typeof(Canvas));
        go.GetComponent<Canvas>().sortingOrder = sortingOrder;
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = ScreenSize;
        rt.position = ScreenSize / 2;
        return rt;
    }

    // A rect centred on a screen pixel.
    public static RectTransform Rect(string name, Transform parent, Vector2 center, Vector2 size, params Type[] components)
    {
        var go = new GameObject(name, components);
        var rt = go.transform as RectTransform ?? go.AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.sizeDelta = size;
        rt.position = center;
        return rt;
    }

    public static TMP_Text Text(string name, Transform parent, Vector2 center, string text = "")
    {
        var t = Rect(name, parent, center, new Vector2(600, 60), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        t.text = text;
        return t;
    }

    // The main menu's and the connection overlay's button (Clickable), with its layered background and label.
    public static Clickable Button(string name, Transform parent, Vector2 center, string label)
    {
        var size = new Vector2(400, 80);
        var rt = Rect(name, parent, center, size);
        var c = rt.gameObject.AddComponent<Clickable>();
        c.content = Rect("content", rt, center, size).gameObject;
        c.bgShadow = Rect("shadow", c.content.transform, center, size, typeof(Image)).GetComponent<Image>();
        c.bgOuter = Rect("outer", c.content.transform, center, size, typeof(Image)).GetComponent<Image>();
        c.bgMid = Rect("mid", c.content.transform, center, size, typeof(Image)).GetComponent<Image>();
        c.bgInner = Rect("inner", c.content.transform, center, size, typeof(Image)).GetComponent<Image>();
        c.text = Text("label", c.content.transform, center, label);
        c.primaryColorDefault = new Color(0.1f, 0.1f, 0.1f);
        c.primaryColorHovered = new Color(0.2f, 0.2f, 0.2f);
        c.primaryColorClicked = new Color(0.9f, 0.9f, 0.9f);
        c.secondaryColorDefault = c.secondaryColorHovered = c.secondaryColorClicked = Color.white;
        return c;
    }
}
