/*
 * Moves a bullet each frame along its forward speed plus momentum, raycasting each step (trigger
 * colliders ignored). On a hit it reports the point and SubBehaviour.SubAt's value there, then
 * destroys itself; otherwise it is destroyed after 10 seconds.
 */
using System;
using UnityEngine;

public class BulletBehavior : MonoBehaviour
{
    public Vector3 momentum;
    public float speed;
    public event Action<Vector3, int> onHit;

    const float lifetime = 10;
    float age;

    void Update()
    {
        Move(Time.deltaTime);
    }

    public void Move(float seconds)
    {
        Vector3 step = (transform.forward * speed + momentum) * seconds;
        if (Physics.Raycast(new Ray(transform.position, step), out RaycastHit hit, step.magnitude, ~0, QueryTriggerInteraction.Ignore))
        {
            onHit?.Invoke(hit.point, SubBehaviour.SubAt(hit.point));
            Destroy(gameObject);
            return;
        }

        transform.position += step;
        age += seconds;
        if (age > lifetime)
            Destroy(gameObject);
    }
}
