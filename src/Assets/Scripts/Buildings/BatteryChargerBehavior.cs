/*
 * Each frame on the controlling instance, raises the durability of every non-full item in the
 * sibling container and marks that slot dirty so it syncs.
 */
using FishNet.Object;
using UnityEngine;

public class BatteryChargerBehavior : NetworkBehaviour
{
    ContainerSpawner cont;
    public float chargeSpeed = 0.1f;
    private void OnEnable()
    {
        cont = GetComponent<ContainerSpawner>();
    }

    private void Update()
    {
        if (!IsController) return;
        if (cont.container == null)
            return;
        for (int i = 0; i < cont.Count; i++)
        {
            if(cont[i] != null && cont[i].durability < 1) {
                // At chargeSpeed 0.1, an empty item fills in ten seconds.
                cont[i].durability = Mathf.Clamp01(cont[i].durability + Time.deltaTime * chargeSpeed);
                ContainerManager.SERVER_MarkDirty(cont.containerId.Value, i);
            }
        }
    }
}
