/*
 * On enable, clears the static definition registry and refills it from every ItemDefinition under
 * the ItemDefinitions resources folder, keyed by id.
 */
using UnityEngine;
using static ItemDefinition;

public class ItemDefinitionLoader : MonoBehaviour
{
    private void OnEnable()
    {
        definitions.Clear();
        var allDefinitions = Resources.LoadAll<ItemDefinition>("ItemDefinitions");
        foreach(var def in allDefinitions)
        {
            if (def != null)
            {
                // When two definitions share an id, the one loaded later overwrites the earlier
                // one.
                definitions[def.id] = def;
            }
        }
        Debug.Log($"Loaded {definitions.Count} item definitions.");
    }
}
