/*
 * Network-spawned bullet impact effect. On enable it plays a random clip and randomizes the spark
 * rotations; on its first Update it emits 30 smoke particles. Its visuals shrink to zero within
 * 0.1 s, and the server despawns it after 2 s. On the controlling instance, ControllerStart runs a
 * one-time overlap test that may create and spawn a hole and link it with every nearby Holeable.
 * The static collider buffer and holeable set are shared by all instances and reset on each query.
 */
using FishNet.Object;
using FishNet.Serializing.Helping;
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class BulletExplosionBehavior : FishNet.Object.NetworkBehaviour
{
	public List<Transform> sparks;
	public List<AudioClip> clips;
	/// <summary>
	/// Fixed capacity of 100; any overlaps beyond that are not returned.
	/// </summary>
	private static Collider[] hitColliders = new Collider[100];
	private static HashSet<Holeable> holeables = new HashSet<Holeable>();

	private float timeCreated;

	public GameObject visuals;

	private bool smoked;

	private bool controllerStarted;

	void OnEnable()
	{
		// Added unconditionally on each enable.
		gameObject.AddComponent<AudioEffectsManager>();
		AudioSource source = GetComponent<AudioSource>();
		source.clip = clips[UnityEngine.Random.Range(0, clips.Count)];
		source.Play();
		timeCreated = Time.time;
		foreach (Transform spark in sparks)
		{
			spark.localRotation = UnityEngine.Random.rotationUniform;
		}
	}

	void Update()
	{
		// ControllerStart guards itself, so calling it every frame only does work once.
		ControllerStart();

		if (!smoked)
		{
			smoked = true;
			for (int i = 0; i < 30; ++i)
			{
				SmokeParticleManager.Create(transform.position, transform.up);
			}
		}

		// For example, 0.05 s after creation t = 0.5 and the visuals are at half scale.
		float t = Mathf.Clamp01((Time.time - timeCreated) / 0.1f);
		visuals.transform.localScale = Vector3.one * (1 - t);

		if (IsServerStarted && Time.time - timeCreated > 2)
		{
			Despawn(gameObject);
			Destroy(gameObject);
		}
	}

	private void ControllerStart()
	{
		if (controllerStarted)
		{
			return;
		}
		// Returning without setting the flag lets a later frame run the test once this instance
		// becomes controller.
		if (!IsController)
		{
			return;
		}
		controllerStarted = true;
		float radius = 0.3375f;
		// Mask -1 covers all layers, and trigger colliders count as hits.
		int hits = Physics.OverlapSphereNonAlloc(transform.position, radius, hitColliders, -1, QueryTriggerInteraction.Collide);
		holeables.Clear();
		SubBehaviour sub = null;
		bool tooCloseToHole = false;
		Holeable minObj = null;
		float minDist = 0;
		// Assumed extent of the new hole, used in the spacing test against existing holes.
		Vector3 minSize = new Vector3(0.75f, 0.35f, 0.75f);
		for (int i = 0; i < hits; i++)
		{
			Collider collider = hitColliders[i];
			// Holeables already at MAX_HOLES are left out entirely.
			if (collider.TryGetComponent<Holeable>(out var holeable) && holeable.holes.Count < Holeable.MAX_HOLES)
			{
				holeables.Add(holeable);
				// The sub comes from the last matching holeable in hit order.
				sub = holeable.GetComponentInParent<SubBehaviour>();
				float dist = (collider.ClosestPoint(transform.position) - transform.position).magnitude;
				// The first match seeds the minimum; later ones replace it only when strictly
				// closer.
				if (minObj == null || dist < minDist)
				{
					minDist = dist;
					minObj = holeable;
				}
			}
			if (collider.TryGetComponent<HoleBehavior>(out var hole))
			{
				Vector3 delta = hole.transform.position - transform.position;
				// Too close when every axis offset is under 0.15 times (existing size + minSize).
				// For example, an existing hole of size x = 1 gives an x threshold of (1 + 0.75) *
				// 0.15 = 0.2625.
				if(Mathf.Abs(delta.x) < (hole.size.Value.x + minSize.x) * 0.15f
					&& Mathf.Abs(delta.y) < (hole.size.Value.y + minSize.y) * 0.15f
					&& Mathf.Abs(delta.z) < (hole.size.Value.z + minSize.z) * 0.15f)
				{
					tooCloseToHole = true;
					break;
				}
			}
		}
		// Any too-close hole, or no usable holeable or sub, means no hole is made.
		if (holeables.Count == 0 || sub == null || tooCloseToHole || minObj == null)
		{
			return;
		}

		GameObject hgo = GameObject.Instantiate(Stuff.HolePrefab);
		HoleBehavior holeBehav = hgo.GetComponent<HoleBehavior>();
		// Position, sub and nearest holeable are set before Spawn; InitHoleServer runs after it.
		holeBehav.InitHoleServerPreSpawn(transform.position, sub, minObj);
		Spawn(hgo);
		holeBehav.InitHoleServer();
		// Every holeable in range, not only the nearest, gets the hole, and the link is recorded
		// on both sides.
		foreach (Holeable holeable in holeables)
		{
			holeable.AddHole(holeBehav);
			holeBehav.serverHoleables.Add(holeable);
		}
	}
}
