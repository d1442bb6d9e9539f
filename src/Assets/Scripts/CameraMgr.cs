/*
 * Each frame, picks which registered CameraPoint drives the camera and copies its pose, field of
 * view and fog range onto this object, adding a random shake while the point's shake timer runs.
 * CameraPoints join and leave through the static AddActive and RemoveActive calls, which do
 * nothing while no manager is enabled. The point chosen in LateUpdate is stored in
 * lastActivePoint, which IsLastActive and ReadInputIfActive use to gate per-point behavior. The
 * chosen point's underwater blur preference is then passed to the water detector.
 */
using FishNet.Object;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

public class CameraMgr : MonoBehaviour
{
	public static CameraMgr instance;
	HashSet<CameraPoint> activePoints = new();
	public List<CameraPoint> debugActivePoints = new();
	public CameraPoint lastActivePoint;

	void OnEnable()
	{
		if (instance != null)
			Debug.LogError("TWO CAMEREA MANAGERS");
		instance = this;
		cam = GetComponentInChildren<Camera>();
		fov = cam.fieldOfView;
		boxLightReciever = GetComponent<BoxLightReciever>();
		cameraWaterDetector = GetComponent<CameraWaterDetector>();

		originalFogRange = boxLightReciever.fogRange;
	}

	void OnDisable()
	{
		activePoints.Clear();
		instance = null;
	}

	public static bool IsLastActive(CameraPoint p) {
		if (!instance)
			return false;
		return p != null && p.isActive && p == instance.lastActivePoint;
	}

	public static void RemoveActive(CameraPoint p)
	{
		if (!instance)
			return;
		instance.activePoints.Remove(p);
	}

	public static void AddActive(CameraPoint p)
	{
		if (!instance)
			return;
		instance.activePoints.Add(p);
	}

	// Helper for script actions
	public static T ReadInputIfActive<T>(InputAction a, CameraPoint p) where T : struct
	{
		// A null point is tied to no camera, so its input is read unconditionally. Otherwise only
		// the point chosen in the latest LateUpdate gets input, and every other point gets
		// default(T).
		if (p == null || p.isActive && instance != null && instance.lastActivePoint == p)
			return a.ReadValue<T>();
		return default;
	}

	BoxLightReciever boxLightReciever;
	CameraWaterDetector cameraWaterDetector;
	Vector2 shakeOffset;
	Vector2 lastShakeOffset;
	float lastShakeTime;

	float originalFogRange;

	// Stuff we manipulate
	Camera cam;
	public float fogRangeMult;

	public Texture simplexNoiseTexture;

	float fov;

	void LateUpdate()
	{
		// Check all points
		debugActivePoints.Clear();
		CameraPoint chosenPoint = null;
		// The highest priority wins. Equal priorities go to the larger tieBreaker, which is the
		// point enabled most recently.
		foreach (var p in activePoints)
		{
			debugActivePoints.Add(p);
			if (chosenPoint == null)
				chosenPoint = p;
			else if (p.priority > chosenPoint.priority || (p.priority == chosenPoint.priority && p.tieBreaker > chosenPoint.tieBreaker))
				chosenPoint = p;
		}

		// Project selected
		if (chosenPoint != null)
		{
			transform.position = chosenPoint.transform.position;
			transform.rotation = chosenPoint.transform.rotation;
			cam.fieldOfView = fov * chosenPoint.fovMult;
			// Fog range scales inversely with the zoom factor. For example, fovMult 0.5 doubles
			// the fog range.
			boxLightReciever.fogRange = fogRangeMult * originalFogRange / chosenPoint.fovMult;

			// Shake
			if (chosenPoint.shakeTime > 0)
			{
				// A new shake target is picked at most every 0.05 s. Up to three rerolls try to
				// keep it within 0.3 of the previous target, so the jitter doesn't leap across the
				// circle.
				if (Time.time - lastShakeTime > 0.05f)
				{
					lastShakeTime = Time.time;
					var v = Random.insideUnitCircle;
					for (int i = 0; i < 3; i++)
					{
						if ((v - shakeOffset).magnitude <= 0.3f)
							break;
						v = Random.insideUnitCircle;
					}
					lastShakeOffset = shakeOffset;
					shakeOffset = v;
				}

				// Blends from the previous target to the new one over 0.2 s. Intensity is full
				// while 0.2 s or more of shake remains and smaller below that (0.1 s left gives
				// half strength), and the final offset is at most 0.1 world units.
				var t = Mathf.Clamp01((Time.time - lastShakeTime) / 0.2f);
				var intensity = Mathf.Clamp01(chosenPoint.shakeTime * 5);
				var interp = Vector3.Lerp(lastShakeOffset, shakeOffset, t) * intensity * 0.1f;

				transform.position += transform.up * interp.y + transform.right * interp.x;
			}
		}

		Shader.SetGlobalTexture("_SimplexNoiseTexture", simplexNoiseTexture);

		// When no point is chosen, the blurry underwater look is used.
		cameraWaterDetector.Check(chosenPoint == null || chosenPoint.blurryUnderWater);

		lastActivePoint = chosenPoint;
	}
}
