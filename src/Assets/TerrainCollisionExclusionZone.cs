using UnityEngine;

/// <summary>
/// This component causes the player controller to move through the terrain layer.
/// </summary>
public class TerrainCollisionExclusionZone : MonoBehaviour
{
	void OnEnable()
	{
		// This only logs. The component still enables on layer 7, which the message calls the
		// terrain layer.
		if (gameObject.layer == 7)
		{
			Debug.LogError("TerrainCollisionExclusionZone on gameObject.name=" + name + " should not be in the terrain layer.");
		}
	}
}
