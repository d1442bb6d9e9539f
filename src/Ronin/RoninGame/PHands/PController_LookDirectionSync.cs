/*
 * Keeps a networked proxy object at a point 3 units ahead of the head, so any instance can read
 * where this player looks through LookPosWorld. The server spawns the proxy owned by this object's
 * owner, passes ownership along when it changes, and despawns it on destroy.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PController_LookDirectionSync : PController
{
    public CameraPoint headCameraPoint;

    public readonly SyncVar<NetworkObject> lookProxy = new();
    /// <summary>
    /// Falls back to this object's own position while no proxy is set.
    /// </summary>
    public Vector3 LookPosWorld => mgr.SubWorldPos(lookProxy.Value?.transform.position ?? transform.position);

    public override void ServerInit()
    {
        lookProxy.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
        Spawn(lookProxy.Value.gameObject, Owner);
    }

    public override void ServerDestroy()
    {
        Despawn(lookProxy.Value);
        lookProxy.Value = null;
    }

    public override void OnOwnershipServer(FishNet.Connection.NetworkConnection prevOwner)
    {
        lookProxy.Value?.GiveOwnership(Owner);
    }

    public override void LatePerform()
    {
        Vector3 worldPos;

        // When the camera is not at the head or the cursor is locked, the head's forward direction
        // is used; otherwise the aim is a ray through the pointer, shifted to start at the head.
        if (!headCameraPoint.IsCameraHere || Cursor.lockState == CursorLockMode.Locked)
        {
            // use the camera's look direction
            worldPos = mgr.SubLocal(headCameraPoint.transform.position + headCameraPoint.transform.forward * 3);
        }
        else
        {
            // use the pointer's pos
            var ray = Camera.main.ScreenPointToRay(MouseFix.pos);
            ray.origin = headCameraPoint.transform.position;
            worldPos = mgr.SubLocal(ray.origin + ray.direction * 3);
        }

        lookProxy.Value.transform.position = worldPos;
    }
}
