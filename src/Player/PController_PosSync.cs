/*
 * Keeps the player attached to whichever SubBehaviour's trigger it is touching by storing its pose
 * in that sub's local space. On the controlling side, OnTriggerStay records the sub id and time.
 * EarlyPerform expires that record, reports changes to the server, and re-places the player from
 * the stored local pose so it moves with the sub. LatePerform then recomputes that local pose
 * after this frame's movement and writes the world pose to a NetTransformProxy. Other sides copy
 * their pose from that proxy.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PController_PosSync : PController
{
    public readonly SyncVar<int> parentSubId = new();

    /// <summary>
    /// The owner reads its own value because the SyncVar only changes after the server call has
    /// made a round trip.
    /// </summary>
    public int ParentSubId
    {
        get => IsOwner ? ownerParentSubId : parentSubId.Value;
    }

    public int ownerParentSubId;
    public int dbg_parentSubId;
    private int lastSubId;
    private float lastSubTime;

    public readonly SyncVar<NetTransformProxy> proxy = new();

    /// <summary>
    /// This is relative to the current sub, or in world space when no sub is found.
    /// </summary>
    [HideInInspector]
    public Vector3 ownerLocalPos;
    [HideInInspector]
    public Vector3 ownerLocalRot;

    public override void OnOwnershipServer(NetworkConnection prevOwner)
    {
        proxy.Value?.GiveOwnership(Owner);
    }

    public override void ServerInit()
    {
        proxy.Value = NetTransformProxy.ServerCreate(this);
    }

    public override void ServerDestroy()
    {
        if (proxy.Value != null)
        {
            proxy.Value.ServerDestroy();
            proxy.Value = null;
        }
    }

    /// <summary>
    /// Runs on the server when the owning client calls it, and updates the synced id for every
    /// other side.
    /// </summary>
    [ServerRpc]
    void SetParentSubId(int parentSubId)
    {
        this.parentSubId.Value = parentSubId;
    }

    public override bool ShouldRun() => true;

    public override void EarlyPerform()
    {
        dbg_parentSubId = parentSubId.Value;
        
        if (!IsController) return;

        // For example, if the sub was last touched at t=5.0, then at t=5.25 the check 5.0 < 5.05
        // holds and the id resets to 0, which detaches the player.
        if (this.lastSubId > 0 && this.lastSubTime < Time.time - 0.2f)
        {
            this.lastSubId = 0;
            this.lastSubTime = 0;
        }

        // When the parent changes, the current world pose is re-expressed in the new frame, so the
        // player does not jump.
        if (lastSubId != ownerParentSubId)
        {
            SetParentSubId(lastSubId);
            ownerParentSubId = lastSubId;

            if (SubBehaviour.idToSub.TryGetValue(ParentSubId, out var sub))
            {
                ownerLocalPos = sub.transform.worldToLocalMatrix.MultiplyPoint(transform.position);
                ownerLocalRot = (Quaternion.Inverse(sub.transform.rotation) * transform.rotation).eulerAngles;
            }
            else
            {
                ownerLocalPos = transform.position;
                ownerLocalRot = transform.eulerAngles;
            }
        }

        // Applying the stored local pose after the sub has moved carries the player along with it.
        if (SubBehaviour.idToSub.TryGetValue(ParentSubId, out var sub2))
        {
            transform.position = sub2.transform.localToWorldMatrix.MultiplyPoint(ownerLocalPos);
            transform.rotation = sub2.transform.rotation * Quaternion.Euler(ownerLocalRot);

            // Update to the correct parent position immediately, so the rigidbody doesn't fall right away
            mgr.physicsProxy.enabled = false;
            mgr.physicsProxy.transform.position = transform.position;
            mgr.physicsProxy.enabled = true;
        }
    }

    public override void LatePerform()
    {
        if (proxy.Value == null) { return; }

        if (IsController)
        {
            // This recomputes the offset after this frame's movement, so the next EarlyPerform
            // reapplies the current offset.
            if (SubBehaviour.idToSub.TryGetValue(ParentSubId, out var sub))
            {
                ownerLocalPos = sub.transform.worldToLocalMatrix.MultiplyPoint(transform.position);
                ownerLocalRot = (Quaternion.Inverse(sub.transform.rotation) * transform.rotation).eulerAngles;
            }
            else
            {
                ownerLocalPos = transform.position;
                ownerLocalRot = transform.eulerAngles;
            }

            // The sub is null here when the lookup failed.
            proxy.Value.Set(sub, transform.position, transform.rotation);
        }

        if (!IsController)
        {
            transform.position = proxy.Value.WorldPos;
            transform.rotation = proxy.Value.WorldRot;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!IsController) { return; }

        // Only colliders whose grandparent carries a SubBehaviour count; all other contacts are
        // ignored.
        if (other.transform.parent == null || other.transform.parent.parent == null || !other.transform.parent.parent.TryGetComponent<SubBehaviour>(out var sub))
        {
            return;
        }

        lastSubId = sub.id.Value;
        lastSubTime = Time.time;
    }

    /// <summary>
    /// Clearing the record makes the next EarlyPerform detach the player and store its pose in
    /// world space.
    /// </summary>
    public void OnTeleport()
    {
        lastSubId = 0;
        lastSubTime = 0;
    }
}
