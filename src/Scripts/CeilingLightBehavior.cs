/*
 * Sways a hanging ceiling light in response to its sub's rigidbody motion and switches the tile's
 * lights by channel. FixedUpdate writes the rigidbody position into a 21-slot ring buffer. Update
 * estimates velocity and acceleration from samples 10 fixed steps apart and turns them into a 2D
 * tilt drive. It then integrates momentum with a restoring pull, dead-zone braking and an angle
 * limit, and writes the x and z local angles. The first Update fills the buffer with the current
 * position, applies startDisabled and sizes the box lights.
 */
using System.Collections.Generic;
using UnityEngine;

public class CeilingLightBehavior : MonoBehaviour
{
	private RenderedSubTile rst;
	private int posI;
	/// <summary>
	/// 21 slots so that the sample 20 steps back always exists.
	/// </summary>
	private Vector3[] recentPos = new Vector3[21];
	/// <summary>
	/// Angle in degrees under which outward momentum is braked when there is no drive.
	/// </summary>
	public float dampening = 0.1f;
	public float maxAngle = 60;
	public float accel = 1000;

	private Vector2 momentum;

	/// <summary>
	/// Starting at true means nothing is toggled until the channel first reads as off.
	/// </summary>
	private bool prevIsOn = true;
	private bool initialized = false;

	private List<Light> lights = new List<Light>();
	private List<BoxLight> boxlights = new List<BoxLight>();

	void OnEnable()
	{
		rst = GetComponentInParent<RenderedSubTile>();
		rst.GetComponentsInChildren<Light>(lights);
		rst.GetComponentsInChildren<BoxLight>(boxlights);
	}

	void FixedUpdate()
    {
		Rigidbody rb = rst?.Sub?.physics?.rb;
		if(rb == null)
        {
			return;
        }
		// Advances before writing, so posI always indexes the newest sample.
		posI = (posI + 1) % recentPos.Length;
		recentPos[posI] = rb.transform.position;
	}

	void Update()
	{
		Rigidbody rb = rst?.Sub?.physics?.rb;
		if (rb == null)
		{
			return;
		}
		SubTileLightData data = rst.Get<SubTileLightData>();
		// -1 marks "no light data"; such a light counts as always on below.
		int channel = data?.channel ?? -1;
		if (!initialized)
        {
			initialized = true;
			// Only the controller adds to the synced set, so the channel is disabled once rather
			// than by every peer.
			if(rst.Sub?.IsController == true && channel >= 0 && data != null && data.startDisabled)
            {
				rst.Sub.disabledLightChannels.Add(channel);
            }
			Vector3 cur = rb.transform.position;
			// Filling every slot with the current position avoids a jolt from stale zero samples.
			for(int i = 0; i < recentPos.Length; i++)
            {
				recentPos[i] = cur;
            }
			foreach(BoxLight boxl in boxlights)
            {
				boxl.transform.localScale = data.boxLightVolume;
            }
		}
		bool isOn = channel < 0 || !rst.Sub.disabledLightChannels.Contains(channel);
		if(isOn != prevIsOn)
        {
			prevIsOn = isOn;
			foreach(Light light in lights)
            {
				light.enabled = isOn;
            }
			foreach(BoxLight boxl in boxlights)
            {
				boxl.enabled = isOn;
			}
		}

		// simulated spring-damper with initialized damping

		int total = recentPos.Length;
		// With 21 slots and posI = 5, index0 = 6 (20 steps back) and index1 = 16 (10 steps back).
		int index0 = (posI + total - 20) % total;
		int index1 = (posI + total - 10) % total;
		int current = posI;

		Vector3 vel = (recentPos[index1] - recentPos[index0]) / (Time.fixedDeltaTime * 10f);
		Vector3 acce = ((recentPos[current] - recentPos[index1]) / (Time.fixedDeltaTime * 10f) - vel) / (Time.fixedDeltaTime * 10f); // acceleration
		Vector2 iacce = new Vector2(Vector3.Dot(acce, rb.transform.forward), -Vector3.Dot(acce, rb.transform.right)); // 2d inverted acceleration in "simulated space"
		// Maps euler angles from 0..360 to -180..180; for example, 350 becomes -10.
		Vector2 current2d = new Vector2(transform.localEulerAngles.x - (transform.localEulerAngles.x > 180f ? 360 : 0), transform.localEulerAngles.z - (transform.localEulerAngles.z > 180f ? 360 : 0));


		// Restoring pull proportional to the tilt, toward zero.
		momentum -= current2d * Time.deltaTime * 3f;
		momentum += iacce * Time.deltaTime * accel;
		// With near-zero drive, inside the dead zone and still moving outward, momentum is cut by
		// up to 40 per second. The Min keeps this from pushing it past zero.
		if (Mathf.Abs(iacce.x) < 0.1f && Mathf.Abs(current2d.x) < dampening && Mathf.Sign(current2d.x) == Mathf.Sign(momentum.x))
		{
			momentum -= new Vector2(1, 0) * Mathf.Sign(momentum.x) * Mathf.Min(Mathf.Abs(momentum.x), Time.deltaTime * 40f);
		}
		if (Mathf.Abs(iacce.y) < 0.1f && Mathf.Abs(current2d.y) < dampening && Mathf.Sign(current2d.y) == Mathf.Sign(momentum.y))
		{
			momentum -= new Vector2(0, 1) * Mathf.Sign(momentum.y) * Mathf.Min(Mathf.Abs(momentum.y), Time.deltaTime * 40f);
		}

		// Beyond maxAngle, outward momentum is zeroed, while momentum heading back toward the
		// centre is kept.
		if (current2d.x > maxAngle || current2d.x < -maxAngle)
		{
			if(Mathf.Sign(momentum.x) == Mathf.Sign(current2d.x))
            {
				momentum.x = 0;
            }
		}
		if (current2d.y > maxAngle || current2d.y < -maxAngle)
		{
			if (Mathf.Sign(momentum.y) == Mathf.Sign(current2d.y))
			{
				momentum.y = 0;
			}
		}

		// Y stays at 0, and tilt advances by momentum times the frame time.
		transform.localEulerAngles = new Vector3(current2d.x + momentum.x * Time.deltaTime, 0, current2d.y + momentum.y * Time.deltaTime);
	}
}
