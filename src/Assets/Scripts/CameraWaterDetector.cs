/*
 * Turns a water overlay on when the camera is not in air and sets the overlay material's alpha
 * from the blur flag. The work runs only when either input changes.
 */
using UnityEngine;

public class CameraWaterDetector : MonoBehaviour
{
	public GameObject waterFilter;

	public bool lastAir;
	public bool lastBlurry;
	Material waterMat;

	private void OnEnable()
	{
		lastAir = waterFilter.activeSelf;
		waterMat = waterFilter.GetComponent<MeshRenderer>().sharedMaterial;
	}

	public void Check(bool blurryUnderWater)
	{
		var air = SubBehaviour.AnyAirAt(transform.position);
		if (air != lastAir || blurryUnderWater != lastBlurry)
		{
			lastAir = air;
			lastBlurry = blurryUnderWater;
			waterFilter.SetActive(!air);
			waterMat.color = waterMat.color.WithA(blurryUnderWater ? 0.1f : 0.02f);
		}
	}
}
