/*
 * Estimates the offset between the server's Time.time and this client's, and converts times
 * between the two clocks. Clients ask every 10 seconds and the server answers only the asking
 * connection. The static helpers read the offset from the most recently enabled instance.
 */
using UnityEngine;
using FishNet;
using FishNet.Object;
using FishNet.Managing;
using FishNet.Object.Synchronizing;
using FishNet.Connection;
using FishNet.Serializing;
using FishNet.Observing;

public class ServerTimeManager : NetworkBehaviour
{
    public float lastRequest = -1000f;
    public static ServerTimeManager instance;

    public float offset = 0;

    void OnEnable()
    {
        instance = this;
    }

    /// <summary>
    /// RequireOwnership is off so any client may ask; FishNet fills conn with the caller's
    /// connection.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void RequestSync(NetworkConnection conn = null)
    {
        SyncTime(conn, Time.time);
    }

    [TargetRpc]
    void SyncTime(NetworkConnection conn, float serverTime)
    {
        // Example: server 100 at local 40 gives offset 60, so ToServerTime(41) returns 101.
        offset = serverTime - Time.time;
        Debug.Log($"ServerTimeManager -> offset={offset}");
    }

    void Update()
    {
        if (IsServerInitialized)
        {
            return;
        }
        if (!IsClientInitialized)
        {
            return;
        }
        // The first request comes about 9 s after the first update: at Time.time 5, lastRequest
        // becomes 4 and the request fires after 14.
        if (lastRequest < 0)
        {
            lastRequest = Time.time - 1;
        }
        if (Time.time - lastRequest > 10f)
        {
            lastRequest = Time.time;
            RequestSync();
        }
    }

    public static float ToServerTime(float localTime)
    {
        return localTime + instance.offset;
    }

    public static float ToLocalTime(float serverTime)
    {
        return serverTime - instance.offset;
    }

    public static float ToLocalTime(SyncVar<float> serverTime)
    {
        return serverTime.Value - instance.offset;
    }
}
