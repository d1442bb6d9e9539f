/*
 * A static pool of smoke puffs. Create reuses the most recently returned puff or instantiates the
 * prefab through instance, which OnEnable sets, so a manager must be enabled before the first
 * Create.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmokeParticleManager : MonoBehaviour
{
	public static SmokeParticleManager instance;
	public GameObject smokePrefab;
	public static List<SmokeParticle> pool = new();

	public static SmokeParticle Create(Vector3 at, Vector3 normal)
	{
		SmokeParticle smokeParticle;
		if (pool.Count > 0)
        {
			// Taking from the end avoids shifting the list.
			smokeParticle = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
			smokeParticle.gameObject.SetActive(true);
        } else
        {
            smokeParticle = Instantiate(instance.smokePrefab).GetComponent<SmokeParticle>();
        }
		// Puffs are parented under the manager whether new or reused.
		smokeParticle.transform.parent = instance.transform;
		smokeParticle.transform.position = at;
		smokeParticle.normal = normal;
        return smokeParticle;
    }

	private void OnEnable()
	{
		instance = this;
	}
}
