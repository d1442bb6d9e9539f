/*
 * onLadder is latched once per physics step from trigger contact with any Prototype_Ladder; one
 * step without contact clears it.
 */
using UnityEngine;

public class Prototype_LadderDetector : MonoBehaviour
{
    public bool onLadder { get; private set; }
    public bool debugOnLadder;
    private bool nextOnLadder;

    private void OnTriggerStay(Collider other)
    {
        if (!other.TryGetComponent(out Prototype_Ladder ladder))
            return;

        nextOnLadder = true;
    }

    private void FixedUpdate()
    {
        onLadder = nextOnLadder;
        nextOnLadder = false;
        debugOnLadder = onLadder;
    }
}
