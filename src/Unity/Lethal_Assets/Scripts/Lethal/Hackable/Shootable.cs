/*
 * Turns a world-space hit point into this object's local space on the calling client, then asks
 * the server, which needs no ownership, to raise onShot for subscribers.
 */
using FishNet.Object;
using UnityEngine;

public class Shootable : NetworkBehaviour
{
	public delegate void OnShot(Vector3 localPos, Vector3 dir);
	public OnShot onShot;

	[ServerRpc(RequireOwnership = false)]
	void ServerShotAt(Vector3 localPos, Vector3 dir)
    {
		onShot?.Invoke(localPos, dir);
    }

	public void ClientShotAt(Vector3 worldPos, Vector3 dir)
    {
		var localPos = transform.worldToLocalMatrix.MultiplyPoint(worldPos);
		ServerShotAt(localPos, dir);
    }
}
