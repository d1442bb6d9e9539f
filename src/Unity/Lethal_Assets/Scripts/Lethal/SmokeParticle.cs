/*
 * A pooled smoke puff. On enable it picks a random drift direction and size. On its first Update
 * it jumps half of that reflected direction, then drifts, rises and faces away from the camera. It
 * shrinks over its last second and at 2.5 s deactivates and returns itself to
 * SmokeParticleManager.pool.
 */
using UnityEngine;

public class SmokeParticle : MonoBehaviour
{
	Transform lookAt;
	float startTime;
	Vector3 dir;
	bool jumped;
	/// <summary>
	/// Set by SmokeParticleManager.Create after activation and used to reflect the drift off the
	/// surface.
	/// </summary>
	public Vector3 normal;
	float sizeModifier;

	private void OnEnable()
	{
		lookAt = Camera.main.transform;
		startTime = Time.time;
		// Squaring the random length biases drift toward small values while keeping it under 1.
		dir = Random.onUnitSphere * Mathf.Pow(Random.Range(0f, 1f), 2);
		jumped = false;
		sizeModifier = Random.Range(.2f, .4f);
	}

    // Update is called once per frame
    void Update()
    {
		// Only a component pointing into the surface is mirrored: with normal up, (0,-0.5,0)
		// becomes (0,0.5,0), while outward directions are unchanged.
		var reflectedDir = dir - 2 * Mathf.Clamp(Vector3.Dot(dir, normal), -1, 0) * normal;
		if (!jumped)
		{
			jumped = true;
			transform.position += reflectedDir * .5f;
		}
		
		// The puff looks along the camera-to-puff direction, facing away from the camera.
		transform.LookAt(transform.position + (transform.position - lookAt.position));
		var disappearDuration = 2.5f;
		float time = Time.time - startTime;
		transform.position += Time.deltaTime * reflectedDir * (1 - time / disappearDuration) * .5f;
		transform.position += Vector3.up * Time.deltaTime * (.3f + sizeModifier);
		// t stays 0 until 1.5 s, then ramps linearly to 1 at 2.5 s.
		float t = Mathf.Clamp01(time - disappearDuration + 1);
		transform.localScale = Vector3.one * (1 - t) * (.1f + sizeModifier);
		// Clamp01 makes t exactly 1 at the end, so the comparison is reliable.
		if (t == 1)
		{
			gameObject.SetActive(false);
			SmokeParticleManager.pool.Add(this);
        }
    }
}
