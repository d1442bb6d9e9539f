/*
 * A marker component that only carries one rotateWithHand flag for other code to read.
 */
using UnityEngine;

public class HandSpot : MonoBehaviour
{
	public bool rotateWithHand;
}
