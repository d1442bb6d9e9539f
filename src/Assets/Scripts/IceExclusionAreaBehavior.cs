/*
 * Turns the ice collider off while the local player's physics proxy is inside this trigger, and
 * back on once it has left.
 */
using FishNet.CodeGenerating;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class IceExclusionAreaBehavior : MonoBehaviour
{
    public Collider iceCollider;

    private bool excludeNext;
    private bool lastExclude;

    private void OnTriggerStay(Collider other)
    {
        if (other.TryGetComponent(out CharacterController cc))
        {
            if (PControllerManager.me != null && PControllerManager.me.physicsProxy == cc)
            {
                excludeNext = true;
            }
        }
    }

    private void FixedUpdate()
    {
        if (excludeNext != lastExclude)
        {
            iceCollider.enabled = !excludeNext;
            lastExclude = excludeNext;
        }

        // Cleared every physics step; OnTriggerStay sets it again while the proxy is still inside,
        // so the collider comes back one step after the proxy leaves.
        excludeNext = false;
    }
}
