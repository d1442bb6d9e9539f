using FishNet.Object;
using UnityEngine;

public abstract class PController : NetworkBehaviour
{
    [HideInInspector] public PControllerManager mgr;

    public int priority;

    public string Name => GetType().Name;

    // By default a controller runs only for the body's owner; controllers that also run on other peers override this.
    public virtual bool ShouldRun() => IsOwner;
    public virtual bool ShouldMovementInputBeActive() => false;
    public virtual bool ShouldLookInputBeActive() => false;
    public virtual bool ShouldControlPhysics() => false;

    public virtual void EarlyPerform() { }
    public virtual void Perform() { }
    public virtual void LatePerform() { }
    public virtual void FixedPerform() { }

    // Called by PControllerManager on the server: once after the body is up, and when it is disabled.
    public virtual void ServerInit() { }
    public virtual void ServerDestroy() { }
}
