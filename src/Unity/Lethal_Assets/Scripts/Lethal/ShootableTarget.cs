/*
 * A spinning target. The server subscribes to this object's Shootable hits and spawns a
 * network-transform proxy, which it syncs in proxy. Hits add spin; the controller turns the target
 * and copies the rotation onto the proxy, and other peers copy the rotation back from the proxy.
 */
using FishNet;
using FishNet.Component.Transforming;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class ShootableTarget : NetworkBehaviour
{
	public readonly SyncVar<NetworkTransform> proxy = new SyncVar<NetworkTransform>();
	float spinStrength;

	public override void OnSpawnServer(FishNet.Connection.NetworkConnection connection)
	{
		base.OnSpawnServer(connection);
		// The subscription exists only on the server, which is where Shootable raises onShot.
		GetComponent<Shootable>().onShot += OnShot;
		var proxy = Instantiate(Stuff.NetworkTransformProxyPrefab);
		Spawn(proxy);
		proxy.transform.position = Vector3.zero;
		this.proxy.Value = proxy.GetComponent<NetworkTransform>();
	}

	public void OnShot(Vector3 localPos, Vector3 dir)
	{
		// A hit 0.2 units right of centre gives tilt 0.6; hits at 0.33 or more clamp to 1.
		var tilt = Mathf.Clamp(localPos.x * 3, -1, 1);
		// The sign flips with which face was hit, so front and back hits spin opposite ways.
		var dotDir = Vector3.Dot(dir, transform.forward) < 0 ? 1 : -1;
		// Each hit adds up to 3, and the total stays within ±6.
		spinStrength = Mathf.Clamp(spinStrength + tilt * dotDir * 3, -6, 6);
	}

	private void Update()
	{
		if (proxy.Value == null) return;
		if (IsController)
		{
            // At |spinStrength| of 2 or more the rate caps at 6 × 60 = 360 degrees per second.
            transform.localEulerAngles = transform.localEulerAngles + Vector3.up *
                Mathf.Clamp(spinStrength * 3, -6, 6) * 60 * Time.deltaTime;   // degrees a frame at 60 frames a second
			proxy.Value.transform.localEulerAngles = transform.localEulerAngles;
			// Spin decays toward zero by 1 per second without overshooting: 0.5 with a 0.016 s
			// frame becomes 0.484.
			spinStrength -= Mathf.Sign(spinStrength) * Mathf.Min(Time.deltaTime, Mathf.Abs(spinStrength));
        } else
		{
			transform.localEulerAngles = proxy.Value.transform.localEulerAngles;
        }
    }
}
