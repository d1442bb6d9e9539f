/*
 * Turns off every renderer on this object and its active children each time it is enabled, hiding
 * it while its other components keep running.
 */
using UnityEngine;

public class HideOnStart : MonoBehaviour
{
    private void OnEnable()
    {
        foreach (Renderer rend in this.GetComponentsInChildren<Renderer>())
        {
            rend.enabled = false;
        }
    }
}
