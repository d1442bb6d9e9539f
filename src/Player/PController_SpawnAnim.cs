/*
 * Runs only on the controlling side while no owner is set, and takes over physics, look and
 * movement input. Each Perform pins the physics proxy to this transform.
 */
using UnityEngine;

public class PController_SpawnAnim : PController
{
    public override bool ShouldRun() => IsController && Owner == null;
    public override bool ShouldControlPhysics() => ShouldRun();
    public override bool ShouldLookInputBeActive() => ShouldRun();
    public override bool ShouldMovementInputBeActive() => ShouldRun();

    public override void Perform()
    {
        mgr.physicsProxy.enabled = false;
        mgr.physicsProxy.transform.position = transform.position;
        mgr.physicsProxy.enabled = true;
    }
}
