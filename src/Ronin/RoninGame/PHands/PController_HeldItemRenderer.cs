/*
 * Shows the item the player has selected or is dragging as a local, non-physical object held at
 * the hand, and aims it. Perform picks the item each tick, empties the hand while seated, and
 * respawns the shown object only when the item id changes. LatePerform then snaps the object to
 * the hand and rotates it. Aim comes from an override forward and up that the owner sets each tick
 * and EarlyPerform clears; server RPCs copy these into sync vars for other clients. With no
 * override, the item points along the shoulder-to-hand line.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PController_HeldItemRenderer : PController
{
    public Transform handTransform;
    public Transform shoulderTransform;

    public GameObject renderedGo;
    [HideInInspector] public GameObject renderedGoParent;
    [HideInInspector] public GameObject renderedGoRotater;

    ItemDefinition renderedDef;
    P_PlayerInvController playerInv;
    PController_Alt altController;

    public Vector3 handHoldRot;
    Vector3 handOffset;

    public float heldItemScale = 0.5f;

    // client controls where hand points, but server syncs
    public Vector3 overrideFwd = Vector3.zero;
    /// <summary>
    /// The owner reads its own per-tick value and everyone else reads the replicated one; a zero
    /// vector means no override on this axis.
    /// </summary>
    public Vector3 OverrideFwd => IsOwner ? overrideFwd : netOverrideFwd.Value;
    public readonly SyncVar<Vector3> netOverrideFwd = new SyncVar<Vector3>();

    public Vector3 overrideUp = Vector3.zero;
    public Vector3 OverrideUp => IsOwner ? overrideUp : netOverrideUp.Value;
    public readonly SyncVar<Vector3> netOverrideUp = new SyncVar<Vector3>();

    /// <summary>
    /// Written only by the controller through SetInSeat; other instances read it to decide whether
    /// to empty the hand.
    /// </summary>
    public readonly SyncVar<bool> inSeat = new();

    /// <summary>
    /// Values last sent to the server, so each RPC goes out only when the value changes rather than
    /// every frame.
    /// </summary>
    Vector3 lastSyncedOverrideFwd;
    Vector3 lastSyncedOverrideUp;
    bool lastInSeat;

    [ServerRpc] void SetInSeat(bool val) => inSeat.Value = val;
    [ServerRpc] void SetOverrideFwdServer(Vector3 fwd) => netOverrideFwd.Value = fwd;
    [ServerRpc] void SetOverrideUpServer(Vector3 up) => netOverrideUp.Value = up;

    public int DEBUG = 0;

    void OnEnable()
    {
        playerInv = GetComponent<P_PlayerInvController>();
        altController = GetComponent<PController_Alt>();

        // The parent carries the hand position and the aim rotation, the rotater carries the
        // per-item HandSpot rotation, and the spawned object sits offset inside the rotater.
        renderedGoParent = new GameObject();
        renderedGoParent.transform.parent = transform;
        renderedGoParent.name = "Hand Parent";

        // The interactor's raycast uses this marker to skip colliders belonging to the held
        // object.
        renderedGoParent.AddComponent<HeldItemMarker>();

        renderedGoRotater = new GameObject();
        renderedGoRotater.transform.parent = renderedGoParent.transform;
        renderedGoRotater.name = "Hand Rotater";
    }

    public override bool ShouldRun() => true;

    public override void EarlyPerform()
    {
        // Overrides last one tick: whatever sets them must do it again after this each tick, or
        // the hand falls back to shoulder-to-hand aim.
        overrideFwd = Vector3.zero;
        overrideUp = Vector3.zero;
    }

    public override void Perform()
    {
        // too early for this
        if (playerInv?.hotbar?.container == null)
            return;

        // Figure out what our held item should be
        var toHold = altController.SelectedOrDraggedItem;

        // The controller reads seat state locally and pushes changes to the server; other
        // instances use the synced value.
        var newInSeat = IsController ? Seat.anyActiveSeats : inSeat.Value;
        if (IsController && newInSeat != lastInSeat)
        {
            lastInSeat = newInSeat;
            SetInSeat(newInSeat);
        }

        if (newInSeat)
        {
            toHold = null;
        }

        // recreate renderedGo if the item changed
        if (toHold?.id != renderedDef?.id)
        {
            // Two nulls compare equal, so an empty hand stays empty without work; switching to
            // nothing destroys the old object and leaves renderedDef null.
            if (renderedGo)
                Destroy(renderedGo);

            renderedDef = toHold?.def;
            if (renderedDef != null)
            {
                renderedGoParent.transform.localScale = Vector3.one;

                renderedGo = renderedDef.SpawnLocalNonPhysical();

                // find hand offset
                var handPoint = renderedGo.transform.Find("HandPoint");
                // A child named HandPoint marks the grip; without one the object's own origin is
                // used.
                if (handPoint != null)
                    handOffset = handPoint.transform.localPosition;
                else
                    handOffset = Vector3.zero;

                var handSpot = renderedGo.GetComponentInChildren<HandSpot>();

                // correct for hand Offset
                renderedGo.transform.parent = renderedGoRotater.transform;
                renderedGo.transform.localScale = handSpot?.transform.localScale ?? Vector3.one;
                // The negated offset puts the grip at the rotater's origin, so rotation pivots
                // around the grip. For a HandPoint at (0, 0.1, 0), the object sits at (0, -0.1, 0)
                // inside the rotater until LatePerform moves the parent onto the hand.
                renderedGo.transform.localPosition = -handOffset;
                renderedGoParent.transform.localPosition = handOffset;
                renderedGo.transform.localRotation = Quaternion.identity;
                renderedGoRotater.transform.localRotation = Quaternion.identity;

                // Only items whose HandSpot asks for it inherit that spot's local rotation; others
                // keep identity.
                if (handSpot != null && handSpot.rotateWithHand)
                    renderedGoRotater.transform.localRotation = handSpot.transform.localRotation;

                renderedGo.name = $"Held object - {renderedGo.name}";
            }
        }

        // Tell renderedGo what Item it represents (for animations/vfx/etc.)
        if (renderedGo && renderedGo.TryGetComponent(out RenderedItem renderedItem))
            renderedItem.item = toHold;
    }

    public override void LatePerform()
    {
        // With nothing held, LatePerform neither positions the hand nor sends override changes to
        // the server.
        if (!renderedGo)
            return;

        // must snap back to local position of hand transform after hotbar switches
        renderedGoParent.transform.position = handTransform.position;

        // Only the owner sends its overrides; the server stores them in the sync vars read by
        // OverrideFwd and OverrideUp.
        if (IsOwner && overrideFwd != lastSyncedOverrideFwd)
        {
            lastSyncedOverrideFwd = overrideFwd;
            SetOverrideFwdServer(overrideFwd);
        }

        if (IsOwner && overrideUp != lastSyncedOverrideUp)
        {
            lastSyncedOverrideUp = overrideUp;
            SetOverrideUpServer(overrideUp);
        }

        // Either axis being set is enough. A missing axis defaults to world forward or up, so
        // setting only a forward uses Vector3.up as the up vector.
        if (OverrideFwd != Vector3.zero || OverrideUp != Vector3.zero)
        {
            var fwd = OverrideFwd != Vector3.zero ? mgr.SubWorldDir(OverrideFwd.normalized) : Vector3.forward;
            var up = OverrideUp != Vector3.zero ? mgr.SubWorldDir(OverrideUp.normalized) : Vector3.up;
            renderedGoParent.transform.rotation = Quaternion.LookRotation(fwd, up);
        }
        else
        {
            // Default aim is the direction from shoulder to hand.
            renderedGoParent.transform.rotation = Quaternion.LookRotation((handTransform.position - shoulderTransform.position).normalized);
        }
    }

    /// <summary>
    /// Empty tag component, found through GetComponentInParent by the interactor.
    /// </summary>
    public class HeldItemMarker : MonoBehaviour { }
}
