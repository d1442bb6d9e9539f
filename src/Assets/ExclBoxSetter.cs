/*
 * Pushes up to four box transforms into every shared material of this object's renderers and its
 * children's renderers, each time the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Exclusion boxes: writes the exclusion box centers and axes into the materials of all child renderers on enable.
/// </summary>
public class ExclBoxSetter : MonoBehaviour
{
    /// <summary>
    /// Only the first four entries are read. Box n fills _ZoneNCenter, _ZoneNForward, _ZoneNRight
    /// and _ZoneNUp. Later moves of these transforms are not seen until the next enable.
    /// </summary>
    public List<Transform> exclBoxes;
    List<Renderer> renderers = new();

    void OnEnable()
    {
        // Fills the reused list with the renderers on this object and its children, replacing what
        // it held before.
        GetComponentsInChildren(renderers);
        int mCount = 0;
        foreach (Renderer r in renderers)
        {
            // These are the shared material assets, so the values also reach every other renderer
            // that uses them.
            foreach (var m in r.sharedMaterials)
            {
                // Counts material slots, so a material used by two renderers is counted twice.
                mCount++;
                if (exclBoxes.Count >= 1)
                {
                    m.SetVector("_Zone1Center", exclBoxes[0].position);
                    // Each axis is the unit direction times the matching world scale. A box scaled
                    // (2,1,4) gives a Right of length 2 and a Forward of length 4, while Center is
                    // its world position.
                    m.SetVector("_Zone1Forward", exclBoxes[0].forward * exclBoxes[0].lossyScale.z);
                    m.SetVector("_Zone1Right", exclBoxes[0].right * exclBoxes[0].lossyScale.x);
                    m.SetVector("_Zone1Up", exclBoxes[0].up * exclBoxes[0].lossyScale.y);
                }
                if (exclBoxes.Count >= 2)
                {
                    m.SetVector("_Zone2Center", exclBoxes[1].position);
                    m.SetVector("_Zone2Forward", exclBoxes[1].forward * exclBoxes[1].lossyScale.z);
                    m.SetVector("_Zone2Right", exclBoxes[1].right * exclBoxes[1].lossyScale.x);
                    m.SetVector("_Zone2Up", exclBoxes[1].up * exclBoxes[1].lossyScale.y);
                }
                if (exclBoxes.Count >= 3)
                {
                    m.SetVector("_Zone3Center", exclBoxes[2].position);
                    m.SetVector("_Zone3Forward", exclBoxes[2].forward * exclBoxes[2].lossyScale.z);
                    m.SetVector("_Zone3Right", exclBoxes[2].right * exclBoxes[2].lossyScale.x);
                    m.SetVector("_Zone3Up", exclBoxes[2].up * exclBoxes[2].lossyScale.y);
                }
                if (exclBoxes.Count >= 4)
                {
                    m.SetVector("_Zone4Center", exclBoxes[3].position);
                    m.SetVector("_Zone4Forward", exclBoxes[3].forward * exclBoxes[3].lossyScale.z);
                    m.SetVector("_Zone4Right", exclBoxes[3].right * exclBoxes[3].lossyScale.x);
                    m.SetVector("_Zone4Up", exclBoxes[3].up * exclBoxes[3].lossyScale.y);
                }
            }
        }
        Debug.Log($"ExclBoxSetter - set mCount={mCount} renderers.Count={renderers.Count} exclBoxes.Count={exclBoxes.Count}");
    }
}
