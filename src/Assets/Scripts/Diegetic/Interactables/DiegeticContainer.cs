/*
 * Collects the active Diegetic_InteractableSlot components on this object and its children into
 * slots each time it is enabled.
 */
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;

public class DiegeticContainer : NetworkBehaviour
{
    [HideInInspector] public List<Diegetic_InteractableSlot> slots;

    private void OnEnable()
    {
        GetComponentsInChildren(slots);
    }
}
