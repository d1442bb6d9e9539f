/*
 * Drives both arms of a player so the hands can be pulled to world targets and then fall back to
 * rest, sharing hand positions over the network through two transform proxies. The server creates
 * the proxies, gives their ownership to the player's owner and destroys them. Each LatePerform
 * reads rest positions from the arm transforms. The controlling client steps its proxies toward
 * this frame's targets and tells the server whether each hand is away from rest. Other clients
 * follow the proxy while that flag is set and otherwise ease back to rest. A hand clearly away
 * from rest is posed by a three-joint IK, and the arm renderer's bounds grow to cover both hands.
 */
using System.Collections.Generic;
using FishNet.Managing.Timing;
using UnityEngine;

public class PController_HandSync : PController
{
    public List<Transform> rightArmTransforms;
    public List<Transform> leftArmTransforms;

    public readonly FishNet.Object.Synchronizing.SyncVar<NetTransformProxy> rhProxy = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<NetTransformProxy> lhProxy = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<bool> rhIsMoved = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<bool> lhIsMoved = new();
    /// <summary>
    /// Target for the right hand this frame. MoveRightHandTo sets it and the end of every
    /// LatePerform clears it, so a caller must set it each frame to hold the hand there.
    /// </summary>
    private Vector3? rhDestWP = null;
    private Vector3? lhDestWP = null;
    private Vector3 rhBasePosWP;
    private Vector3 lhBasePosWP;

    public readonly FishNet.Object.Synchronizing.SyncVar<bool> isUpvectorOverridden = new();

    public Renderer armsRenderer;
    public Vector3 lastRenderedRHWP;
    public Vector3 lastRenderedLHWP;

    /// <summary>
    /// Last moved flag sent to the server, so the RPC fires only when the flag changes.
    /// </summary>
    private bool lastRHIsMoved;
    private bool lastLHIsMoved;
    /// <summary>
    /// Where a non-controlling client last drew the hand, used to ease it back to rest after the
    /// controller lets go. It is null once the hand has reached rest.
    /// </summary>
    private Vector3? lastLocalRHDest;
    private Vector3? lastLocalLHDest;

    public Vector3 shoulderRotOffset = Vector3.zero;
    public Vector3 elbowRotOffset = Vector3.zero;
    /// <summary>
    /// Fixed local rotation given to each hand bone after IK.
    /// </summary>
    public Vector3 handRotOffset = new Vector3(45, 0f, -90);

    public override void ServerInit()
    {
        rhProxy.Value = NetTransformProxy.ServerCreate(this);
        lhProxy.Value = NetTransformProxy.ServerCreate(this);
    }

    public override bool ShouldRun()
    {
        return true;
    }

    public override void OnOwnershipServer(FishNet.Connection.NetworkConnection prevOwner)
    {
        // Keeps the proxies owned by whoever owns this player, so that client can write hand
        // positions.
        rhProxy.Value?.GiveOwnership(Owner);
        lhProxy.Value?.GiveOwnership(Owner);
    }

    public override void ServerDestroy()
    {
        if (rhProxy.Value != null)
        {
            rhProxy.Value.ServerDestroy();
            // Cleared so the null check in LatePerform stops using the destroyed proxies.
            rhProxy.Value = null;
        }
        if (lhProxy.Value != null)
        {
            lhProxy.Value.ServerDestroy();
            lhProxy.Value = null;
        }
    }

    [FishNet.Object.ServerRpc]
    private void SetRHandIsMoved(bool isMoved)
    {
        // Runs on the server. The SyncVar then carries the flag to other clients, where
        // LatePerform passes it to ClientSyncFromProxy.
        rhIsMoved.Value = isMoved;
    }

    [FishNet.Object.ServerRpc]
    private void SetLHandIsMoved(bool isMoved)
    {
        lhIsMoved.Value = isMoved;
    }

    public void MoveRightHandTo(Vector3 wp)
    {
        rhDestWP = wp;
    }

    public void MoveLeftHandTo(Vector3 wp)
    {
        lhDestWP = wp;
    }

    // hand updates wp from proxy (if controller), returns wp and spatial difference
    (Vector3, Vector3) ControllerUpdateProxy(NetTransformProxy proxy, Vector3? destWP, Vector3 baseWP, ref bool lastIsMoved, System.Action<bool> setIsMoved)
    {
        // Moves the proxy toward the target, or toward rest when no target is set, at up to 30
        // units per second, and snaps when more than 6 units off. With a deltaTime of 0.02 and the
        // hand 2 units off, it steps 0.6. At 7 units off, it jumps straight there.
        var oldWP = proxy.WorldPos;

        var deltaWP = (destWP ?? baseWP) - proxy.WorldPos;
        if (deltaWP.magnitude > 6)
            proxy.Set(mgr.sub, oldWP + deltaWP);
        else
            proxy.Set(mgr.sub, oldWP + deltaWP.normalized * Mathf.Min(Time.deltaTime * 30f, deltaWP.magnitude));

        var delta = baseWP - proxy.WorldPos;
        // A hand more than 0.1 units from rest counts as moved.
        var desiredIsMoved = delta.magnitude > 0.1f;
        if (desiredIsMoved != lastIsMoved)
        {
            lastIsMoved = desiredIsMoved;
            setIsMoved(desiredIsMoved);
        }

        return (proxy.LocalOrWorldPos, delta);
    }

    // hand updates wp from proxy (if not controller), returns wp and spatial difference
    (Vector3, Vector3) ClientSyncFromProxy(NetTransformProxy proxy, Vector3 basePosSubLocal, bool isMoved, ref Vector3? lastLocalDest)
    {
        // While the controller reports the hand moved, the proxy position is used and remembered.
        // Otherwise the remembered position eases toward the sub-local rest position under the
        // same 30 units per second and 6-unit snap rule. With nothing remembered, the rest
        // position is used directly.
        Vector3 diffSub = Vector3.zero;
        Vector3 worldPos;
        if (isMoved)
        {
            worldPos = proxy.LocalOrWorldPos;
            lastLocalDest = worldPos;
        }
        else
        {
            if (lastLocalDest.HasValue)
            {
                diffSub = basePosSubLocal - lastLocalDest.Value;
                if (diffSub.magnitude > 6f)
                    lastLocalDest += diffSub;
                else
                    lastLocalDest += diffSub.normalized * Mathf.Min(Time.deltaTime * 30f, diffSub.magnitude);

                worldPos = lastLocalDest.Value;
            }
            else
                worldPos = basePosSubLocal;
        }

        return (worldPos, diffSub);
    }

    /// <summary>
    /// Poses shoulder, elbow and hand (indices 0, 1 and 2) so the hand sits at handLocation.
    /// rotMult is 1 for the right arm and -1 for the left, which mirrors the elbow's bend and
    /// rotation offset.
    /// </summary>
    void IK(Vector3 handLocation, List<Transform> armTransforms, ref Vector3 lastRenderedWP, int rotMult)
    {
        Vector3 shoulderLoc = armTransforms[0].transform.position; // Shoulder position

        // Compute arm direction based on hand target
        Vector3 toTarget = handLocation - shoulderLoc;
        Vector3 armDir = toTarget.normalized;

        Vector3 armNormal = -Vector3.Cross(armDir, Vector3.up) * rotMult;
        // Strips the vertical part and the part along the arm, leaving a horizontal sideways
        // direction for the elbow to bow toward.
        armNormal = (armNormal - (Vector3.up * armNormal.y) - (Vector3.Dot(armNormal, armDir) * armDir)).normalized;

        // Compute elbow location
        float armLength = 1.2f;
        float dist = Mathf.Clamp01(toTarget.magnitude / armLength);

        // The nearer the target, the further the elbow bows out, with a floor of 0.2. For a target
        // 0.6 away, dist is 0.5 and sink is about 0.87, so the elbow sits at 0.3 × (0.5 along the
        // arm + 0.87 sideways) from the shoulder. At 1.2 or farther, dist is 1 and sink is 0.2.
        float elbowSinkMag = Mathf.Max(0.2f, Mathf.Sqrt(1 - (dist * dist)));
        float elbowHeightMag = 0.3f;
        Vector3 elbowLoc = armTransforms[0].position + (((armDir * dist) + (armNormal * elbowSinkMag)) * elbowHeightMag);

        // Rotate shoulder
        armTransforms[0].rotation = Quaternion.LookRotation(armDir, Vector3.up);
        armTransforms[0].localEulerAngles += shoulderRotOffset;

        // Move and rotate elbow
        armTransforms[1].position = elbowLoc;
        armTransforms[1].LookAt(handLocation);
        armTransforms[1].localEulerAngles += elbowRotOffset * rotMult;

        // move hand
        armTransforms[2].position = handLocation;
        // Recorded so LatePerform can fit the renderer bounds around the hand.
        lastRenderedWP = handLocation;
        armTransforms[2].localEulerAngles = handRotOffset;
    }

    public override void LatePerform()
    {
        // Both proxies arrive through SyncVars and must exist before any hand work.
        if (rhProxy.Value == null || lhProxy.Value == null) return; // not initialized yet

        // The last transform of each arm list gives the rest position, which is also converted
        // into proxy space with mgr.SubLocal.
        rhBasePosWP = rightArmTransforms[^1].position;
        var rhBasePosSub = mgr.SubLocal(rhBasePosWP);

        lhBasePosWP = leftArmTransforms[^1].position;
        var lhBasePosSub = mgr.SubLocal(lhBasePosWP);

        Vector3 rhBasePos, rhDiff, lhBasePos, lhDiff;
        if (IsController)
        {
            (rhBasePos, rhDiff) = ControllerUpdateProxy(rhProxy.Value, rhDestWP, rhBasePosWP, ref lastRHIsMoved, SetRHandIsMoved);
            (lhBasePos, lhDiff) = ControllerUpdateProxy(lhProxy.Value, lhDestWP, lhBasePosWP, ref lastLHIsMoved, SetLHandIsMoved);
        }
        else
        {
            (rhBasePos, rhDiff) = ClientSyncFromProxy(rhProxy.Value, rhBasePosSub, rhIsMoved.Value, ref lastLocalRHDest);
            (lhBasePos, lhDiff) = ClientSyncFromProxy(lhProxy.Value, lhBasePosSub, lhIsMoved.Value, ref lastLocalLHDest);
        }
        // The offsets returned above are replaced by hand position minus sub-local rest, so the
        // rest test below uses one measure on every client.
        rhDiff = rhBasePos - rhBasePosSub;
        lhDiff = lhBasePos - lhBasePosSub;

        // Within 0.1 of rest, the hand keeps its rest pose and the remembered easing position is
        // dropped. Otherwise IK pulls it to the proxy's world position.
        if (rhDiff.magnitude < 0.1f)
        {
            lastLocalRHDest = null;
            lastRenderedRHWP = rhBasePosWP;
        }
        else
            IK(rhProxy.Value.WorldPos, rightArmTransforms, ref lastRenderedRHWP, 1);

        if (lhDiff.magnitude < 0.1f)
        {
            lastLocalLHDest = null;
            lastRenderedLHWP = lhBasePosWP;
        }
        else
            IK(lhProxy.Value.WorldPos, leftArmTransforms, ref lastRenderedLHWP, -1);

        // A 3-unit box around the player, grown by a 1-unit box at each rendered hand, keeps
        // outstretched arms inside the renderer's bounds.
        var armsBounds = new Bounds(transform.position, Vector3.one * 3);
        armsBounds.Encapsulate(new Bounds(lastRenderedLHWP, Vector3.one));
        armsBounds.Encapsulate(new Bounds(lastRenderedRHWP, Vector3.one));
        armsRenderer.bounds = armsBounds;

        // Targets last one frame, so callers must set them again every frame.
        lhDestWP = null;
        rhDestWP = null;
    }
}
