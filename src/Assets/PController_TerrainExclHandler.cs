using Unity.VisualScripting;
using UnityEngine;

/// <summary>
/// Code to perform the exclisuion zone management 
/// </summary>
public class PController_TerrainExclHandler : MonoBehaviour
{
    public int defaultLayer;
    public int exclZoneLayer;

    // this is set by OnTriggerStay(), then read by FixedUpdate() and switched back off
    private bool inExclZone = false;
    private bool lastInExclZone = false;

    void OnTriggerStay(Collider other) 
    {
        if (other.TryGetComponent<TerrainCollisionExclusionZone>(out TerrainCollisionExclusionZone tz))
        {
            // Physics trigger callbacks run after FixedUpdate in a physics step, so this flag is
            // read in the next FixedUpdate.
            inExclZone = true;
        }
    }

    private void FixedUpdate()
    {
        if (inExclZone != lastInExclZone)
        {
            lastInExclZone = inExclZone;
            // The layer is written only when the state changes.
            gameObject.layer = inExclZone? exclZoneLayer: defaultLayer;
        }
        // Cleared every step, so leaving the zone reads as false once no trigger reports in.
        inExclZone = false;
    }
}
