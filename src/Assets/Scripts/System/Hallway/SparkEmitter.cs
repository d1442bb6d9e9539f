/*
 * Emits bursts of prefab particles on demand, fanned out between two indicator transforms. Each
 * particle is animated the same way as in CarbonBlobEmitter: it scales in, drifts with gravity
 * that grows with age, shifts color, and is then destroyed along with its copied materials. Only a
 * call to Emit spawns particles; Update advances the existing ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class SparkEmitter : MonoBehaviour
{
    public GameObject sparkPrefab;
    /// <summary>
    /// The positions of these two transforms set the spread of directions for a burst.
    /// </summary>
    public Transform angleIndicatorA, angleIndicatorB;
    public List<(float, GameObject, Material, Vector3)> particles = new();
    public Color startColor = Color.white;
    public Color endColor   = Color.red;
    public float particleDuration;
    public float particleSpeed;
    public float gravityStrength = 0.9f;
    public Vector3 scale = new Vector3(0.6f, 0.2f, 1.0f);
    private int totalParticleCount;
 
    private void Update()
    {
        for (var i = particles.Count - 1; i >= 0; --i)
        {
            // Lifetime progress from 0 to 1. At 1, the particle and both of its material copies
            // are destroyed and its entry removed; the list is walked backwards so no entry is
            // skipped.
            var t = Mathf.Clamp01((Time.time - particles[i].Item1) / particleDuration);

            var go = particles[i].Item2;
            // Uses the same scale curve as CarbonBlobEmitter: full size by t = 0.1, shrinking from
            // t = 1/3 to zero at t = 1.
            go.transform.localScale = scale * Mathf.Min(1, t * 10, 1.5f - t * 1.5f);
            go.transform.position += particles[i].Item4 * Time.deltaTime * particleSpeed + gravityStrength * Vector3.down * Time.deltaTime * t;
            particles[i].Item3.SetColor("_Color", Color.Lerp(startColor, endColor, t));
            if (t == 1)
            {
                Destroy(go.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial);
                Destroy(particles[i].Item3);
                Destroy(go);
                particles.RemoveAt(i);
            }
        }
    }

    public void Emit(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            GameObject go = Instantiate(sparkPrefab);
            go.transform.position = this.transform.position;
            go.transform.localScale = Vector3.zero;
            var mr1 = go.GetComponent<Renderer>();
            var material = mr1.material = Instantiate(mr1.sharedMaterial);
            material.SetInt("_MeshIx", totalParticleCount);
            var mr2 = go.transform.GetChild(0).GetComponent<Renderer>();
            var material2 = mr2.material = Instantiate(mr2.sharedMaterial);
            material2.SetInt("_MeshIx", totalParticleCount);

            totalParticleCount += 1;
            // Each direction points from the emitter toward a point placed (i+1)/(count+2) of the
            // way from A to B, so neither end is reached. For count 3 the fractions are 0.2, 0.4
            // and 0.6.
            var dir = (Vector3.Lerp(angleIndicatorA.position, angleIndicatorB.position, (i + 1) / ((float)count + 2)) - this.transform.position).normalized;
            particles.Add((Time.time, go, material, dir));
        }
    }
}
