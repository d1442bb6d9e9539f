/*
 * A scene singleton that holds shared prefabs, a font and named sprites. OnEnable publishes the
 * instance and rebuilds the static name-to-sprite map. The static accessors return null until an
 * instance has been enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class Stuff : MonoBehaviour
{
    public static Stuff instance;
    public TMP_FontAsset litTMProFont;
    public GameObject networkTransformProxyPrefab;
    public GameObject networkTransformProxyPrefabForReal;
    public List<NamedSprite> namedSprites;
    public static Dictionary<string, Sprite> NamedSprites = null;

    [System.Serializable]
    public class NamedSprite
    {
        public string name;
        public Sprite sprite;
    }

    private void OnEnable()
    {
        instance = this;
        // Rebuilt on every enable; with duplicate names, the later entry overwrites the earlier
        // one.
        NamedSprites = new();
        foreach (var ns in namedSprites)
        {
            NamedSprites[ns.name] = ns.sprite;
        }
    }

    public static TMP_FontAsset LitTMProFont => instance?.litTMProFont;
    public static GameObject NetworkTransformProxyPrefab => instance?.networkTransformProxyPrefab;
    public static GameObject NetworkTransformProxyPrefabForReal => instance?.networkTransformProxyPrefabForReal;
    public GameObject holePrefab;
    public static GameObject HolePrefab => instance?.holePrefab;
    public GameObject droppedObjectPrefab;
    public static GameObject DroppedObjectPrefab => instance?.droppedObjectPrefab;
}
