/*
 * Keeps a static registry of enabled box-shaped lights, which BoxLightReciever reads every frame
 * to feed the shaders.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;

[ExecuteAlways]
public class BoxLight : MonoBehaviour
{
	public bool isBoxLight;
	public bool exteriorLight;
	public Color color;

	public static List<BoxLight> allLights = new List<BoxLight>();

	void OnEnable()
	{
		if (isBoxLight == false)
		{
			Debug.LogError("SubLight is on a light that isn't a box! " + gameObject.name);
			return;
		}
		allLights.Add(this);
	}

	/// <summary>
	/// Only box lights were added in OnEnable, so only they need removing.
	/// </summary>
	void OnDisable()
	{
		if (isBoxLight)
		{
			allLights.Remove(this);
		}
	}
}
