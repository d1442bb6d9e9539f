/*
 * Empty marker component; the ladder detector only checks colliders for it.
 */
using UnityEngine;

public class Prototype_Ladder : MonoBehaviour
{
}
