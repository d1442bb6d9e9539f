/*
 * Marks a candidate camera pose and registers it with CameraMgr while isActive is set and, when
 * onlyIfOwner is set, the local client owns it. Registration changes only on transitions tracked
 * by prevShouldBeActivated.
 */
using FishNet.Object;
using UnityEngine;

public class CameraPoint : MonoBehaviour
{
	public bool isActive;
	public int priority = 1;
	public float fovMult = 1;
	public bool allowsActions;
	public bool onlyIfOwner;
	public bool hideHotbar;

	static int instanceCount;
	public int tieBreaker;
	public bool prevShouldBeActivated;

	public float shakeTime;
	public float shakeIntensity;

	public bool blurryUnderWater;

	void OnDisable()
	{
		CameraMgr.RemoveActive(this);
		prevShouldBeActivated = false;
	}

	void OnEnable()
	{
		tieBreaker = instanceCount++;
		prevShouldBeActivated = false;
	}

	public bool IsCameraHere
	{
		get
		{
			return CameraMgr.IsLastActive(this);
		}
	}

	void Update()
	{
		var now = isActive;
		if (onlyIfOwner)
		{
			// With no NetworkObject parent the result is null, not false, so the point stays
			// eligible.
			if (GetComponentInParent<NetworkObject>()?.IsOwner == false)
				now = false;
		}
		if (now != prevShouldBeActivated)
		{
			if (now)
				CameraMgr.AddActive(this);
			if (!now)
				CameraMgr.RemoveActive(this);
			prevShouldBeActivated = now;
		}

		// Shake time management
		shakeTime = Mathf.Max(0, shakeTime - Time.deltaTime);
	}
}
