/*
 * Rebuilds the id registry from the SubTileDefinition assets in Resources on enable, edit mode
 * included; a repeated id keeps the last asset loaded.
 */
using UnityEngine;

[ExecuteAlways]
public class SubTileDefinitionLoader : MonoBehaviour {

    public void OnEnable() {
        Load();
    }

    public static void Load() {
        SubTileDefinition.idToDefinition.Clear();
        foreach (var def in Resources.LoadAll<SubTileDefinition>("SubTileDefinitions")) {
            if (def != null) SubTileDefinition.idToDefinition[def.id] = def;
        }
        Debug.Log($"Loaded {SubTileDefinition.idToDefinition.Count} subtile definitions.");
    }
}
