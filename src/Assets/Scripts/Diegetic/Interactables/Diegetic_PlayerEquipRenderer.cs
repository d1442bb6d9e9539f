/*
 * Shows the character clothing mesh named by the EquipData of the item in one slot of a
 * ContainerSpawner, hiding every other skinned mesh under the character.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Diegetic_PlayerEquipRenderer : MonoBehaviour
{
    public int index;
    /// <summary>
    /// Starts at -1 so the first Update also runs for an empty slot, whose id is 0, and hides all
    /// meshes.
    /// </summary>
    private int renderedId = -1;
    public ContainerSpawner container;
    public GameObject character;

    List<SkinnedMeshRenderer> charRenderers = new ();

    void Update()
    {
        if (container?.container == null)
            return;
        var curItem = container.container[index];
        
        var curId = curItem?.id ?? 0;
        if (curId == renderedId) return;
        renderedId = curId;

        var targetSmrName = curItem?.def?.Get<EquipData>()?.characterClothingObjectName ?? "";
        character.GetComponentsInChildren(true, charRenderers);
        foreach (var smr in charRenderers)
        {
            smr.gameObject.SetActive(targetSmrName != "" && smr.name == targetSmrName);
        }
    }
}
