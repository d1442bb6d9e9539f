using UnityEngine;

[ExecuteAlways]
public class SubTileDefinitionLoader : MonoBehaviour {

    public void OnEnable() {
        Load();
    }

    public static void Load() {
        SubTileDefinition.idToDefinition.Clear();
        foreach (var resSocket in Resources.LoadAll<SubTileDefinition>("SubTileDefinitions")) {
            if (resSocket != null) SubTileDefinition.idToDefinition[resSocket.id] = resSocket;
        }
        Debug.Log($"Loaded {SubTileDefinition.idToDefinition.Count} subtile definitions.");
    }
}
