/*
 * Each frame, uploads up to 32 registered box lights to global shader properties, along with time,
 * fog settings and an edit-mode full-light flag. Property names are built once after each enable
 * and cached in propNames, so the per-frame loop does no string formatting. Slots past the
 * registered count get black and zero vectors, so the shaders see them as empty.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteAlways]
public class BoxLightReciever : MonoBehaviour
{
	public bool editMode_FullLight;
	
	public Color fogColor;
	public float fogRange;

	public List<(string, string, string, string, string, string)> propNames = new();

	void OnEnable()
	{
		propNames.Clear();
	}

	IComparer<BoxLight> comparer;

	void LateUpdate()
	{
		if (comparer == null)
			comparer = new LightSortHelper(this.transform);

		var lights = BoxLight.allLights;

		// Sorting by distance matters only when there are more lights than slots. It reorders the
		// shared BoxLight.allLights list in place, so the first 32 are then the nearest.
		if (lights.Count > 32)
		{
			lights.Sort(comparer);
		}

		if (propNames.Count == 0)
		{
			for (int i = 0; i < 32; i++)
			{
				// Create new names for each light
				propNames.Add((
					$"_BoxLightExteriorBias{i}",
					$"_BoxLightColor{i}",
					$"_BoxLightPos{i}",
					$"_BoxLightFwd{i}",
					$"_BoxLightRight{i}",
					$"_BoxLightDirLenInvs{i}"
				));
			}
		}

		for (int i = 0; i < 32; i++)
		{
			var light = i < lights.Count ? lights[i] : null;

			Shader.SetGlobalFloat(propNames[i].Item1, (light is null || light.exteriorLight) ? 0 : 1);
			Shader.SetGlobalVector(propNames[i].Item2, light == null ? Color.black : light.color);
			// The position is lowered by half the world Y scale. For example, a light at y=5 with
			// scale y=2 sends y=4.
			Shader.SetGlobalVector(propNames[i].Item3, light == null ? Vector3.zero : (light.transform.position - Vector3.up * light.transform.lossyScale.y * 0.5f));
			Shader.SetGlobalVector(propNames[i].Item4, light == null ? Vector3.zero : light.transform.forward);
			Shader.SetGlobalVector(propNames[i].Item5, light == null ? Vector3.zero : light.transform.right);
			// Sends the reciprocal of each world scale axis. For example, scale (2,4,1) sends
			// (0.5,0.25,1).
			Shader.SetGlobalVector(propNames[i].Item6, light == null ? Vector3.zero : new Vector3(1 / light.transform.lossyScale.x, 1 / light.transform.lossyScale.y, 1 / light.transform.lossyScale.z));
		}

		Shader.SetGlobalFloat("_TimeTime", Time.time);

		Shader.SetGlobalColor("_FogColor", fogColor);
		Shader.SetGlobalFloat("_FogRange", fogRange);

		// Full light applies only in the editor outside play mode.
		Shader.SetGlobalFloat("_SceneUnlit", editMode_FullLight && !Application.isPlaying ? 1 : 0);
	}
	

	/// <summary>
	/// Orders lights by ascending squared distance to the receiver. Squared distance skips the
	/// square root and gives the same order.
	/// </summary>
	class LightSortHelper : IComparer<BoxLight>
	{
		Transform t;
		public LightSortHelper(Transform t)
		{
			this.t = t;
		}
		public int Compare(BoxLight x, BoxLight y)
		{
			var dSqrX = (x.transform.position - t.position).sqrMagnitude;
			var dSqrY = (y.transform.position - t.position).sqrMagnitude;

			return dSqrX.CompareTo(dSqrY);
		}
	}
}
