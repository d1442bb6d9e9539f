/*
 * Muzzle flash effect: its first Update emits 10 smoke particles along forward, and its visuals
 * shrink to zero in 0.1 s. The server despawns and destroys it after 2 s; OnEnable resets the
 * timer and smoke flag.
 */
using FishNet.Object;
using System;
using UnityEngine;

public class GunFlashBehavior : FishNet.Object.NetworkBehaviour
{
	public GameObject visuals;

	private float timeCreated;

	private bool smoked;

	void OnEnable()
	{
		timeCreated = Time.time;
		smoked = false;
	}

	void Update()
	{
		if (!smoked)
		{
			smoked = true;
			for(int i = 0; i < 10; ++i)
			{
				SmokeParticleManager.Create(transform.position, transform.forward);
			}
		}

		float t = Mathf.Clamp01((Time.time - timeCreated) / 0.1f);
		visuals.transform.localScale = Vector3.one * (1 - t);

		if (IsServerStarted && Time.time - timeCreated > 2)
		{
			Despawn(gameObject);
			Destroy(gameObject);
		}
	}
}
