/*
 * Gives each player two network-spawned proxy objects, one for the head and one for the body,
 * which the player's owner is allowed to move. On the controlling side, each LatePerform tilts the
 * head from the camera pitch and copies the body and head poses into the proxies. Every other side
 * reads the body yaw and the head rotation back from those proxies. Both sides then cache the head
 * position and forward direction, which the two getters at the end return.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Scened;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Transporting;
using FishNet.Utility;
using FishNet.Utility.Extension;
using FishNet.Utility.Performance;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PController_PlayerHeadTiltSync : PController
{
    /// <summary>
    /// The proxy references are SyncVars so that every client can find the same spawned objects.
    /// </summary>
    public readonly SyncVar<NetworkObject> headProxy = new();
    public readonly SyncVar<NetworkObject> bodyProxy = new();

    public Transform bodyTransform;
    public Transform headTransform;
    public Transform cameraHeadTransform;
    public Animator animator;

    Vector3 lastHeadPosWorld;
    Vector3 lastHeadForwardWorld;
    /// <summary>
    /// Each proxy is spawned with the player's Owner, so the owning client can write to its
    /// transform.
    /// </summary>
    public override void ServerInit()
    {
        headProxy.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
        Spawn(headProxy.Value.gameObject, Owner);

        bodyProxy.Value = Instantiate(Stuff.NetworkTransformProxyPrefab).GetComponent<NetworkObject>();
        Spawn(bodyProxy.Value.gameObject, Owner);
    }

    public override void ServerDestroy()
    {
        Despawn(headProxy.Value);
        headProxy.Value = null;

        Despawn(bodyProxy.Value);
        bodyProxy.Value = null;
    }

    public override bool ShouldRun() => true;

    /// <summary>
    /// Moves the proxies to the new owner; the null checks cover a call made before ServerInit has
    /// created them.
    /// </summary>
    public override void OnOwnershipServer(NetworkConnection prevOwner)
    {
        headProxy.Value?.GiveOwnership(Owner);
        bodyProxy.Value?.GiveOwnership(Owner);
    }

    public override void LatePerform()
    {
        if (!IsController)
        {
            // Unity's bool conversion is false for null or destroyed objects, so remote heads stay
            // unchanged until both proxies have arrived.
            if (headProxy.Value && bodyProxy.Value)
            {
                // Only the yaw comes from the proxy; the body keeps its own pitch and roll.
                bodyTransform.eulerAngles = bodyTransform.eulerAngles.WithY(bodyProxy.Value.transform.rotation.eulerAngles.y);
                headTransform.rotation = headProxy.Value.transform.rotation;
            }
        }
        else
        {
            var cameraHeadEuler = cameraHeadTransform.eulerAngles;

            // eulerAngles reports 0 to 360, so this maps it to a signed range: 350 becomes -10,
            // while 30 stays 30.
            float pitch = cameraHeadEuler.x - (cameraHeadEuler.x > 180 ? 360 : 0);
            // The head gets half the camera pitch (-10 becomes -5), and its yaw cancels the
            // animator's local yaw.
            headTransform.localEulerAngles = new Vector3(
                pitch * 0.5f,
                -animator.transform.localEulerAngles.y,
                0
            );

            if (bodyProxy.Value)
            {
                bodyProxy.Value.transform.position = bodyTransform.position;
                bodyProxy.Value.transform.rotation = bodyTransform.rotation;
            }

            if (headProxy.Value)
            {
                headProxy.Value.transform.position = headTransform.position;
                headProxy.Value.transform.rotation = headTransform.rotation;
            }
        }

        // These are cached after both branches, so the getters return this frame's head pose on
        // every side.
        lastHeadPosWorld = headTransform.position;
        lastHeadForwardWorld = headTransform.forward;
    }

    public Vector3 HeadPosWorld => lastHeadPosWorld;
    public Vector3 LookDirectionWorld => lastHeadForwardWorld;
}
