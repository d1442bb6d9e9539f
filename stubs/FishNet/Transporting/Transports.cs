// Stand-in for FishNet's transport layer (Transport, connection states), Multipass and FishySteamworks: they keep the client address.
using FishNet.Connection;
using UnityEngine;

namespace FishNet.Transporting
{
    public enum LocalConnectionState
    {
        Stopped,
        Starting,
        Started,
        Stopping,
    }

    public enum RemoteConnectionState
    {
        Stopped,
        Started,
    }

    /// <summary>
    /// Only the state is carried; FishNet's connection state args also carry the transport index,
    /// and the remote ones a connection id.
    /// </summary>
    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ClientConnectionStateArgs(LocalConnectionState connectionState) { ConnectionState = connectionState; }
    }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public RemoteConnectionStateArgs(RemoteConnectionState connectionState) { ConnectionState = connectionState; }
    }

    public abstract class Transport : MonoBehaviour
    {
        public abstract string GetClientAddress();
        public abstract void SetClientAddress(string address);
    }
}

namespace FishNet.Transporting.Multipass
{
    public class Multipass : Transport
    {
        Transport clientTransport;

        public void SetClientTransport<T>() where T : Transport
        {
            clientTransport = GetComponent<T>();
        }

        public override string GetClientAddress() => clientTransport != null ? clientTransport.GetClientAddress() : "";

        public override void SetClientAddress(string address)
        {
            if (clientTransport != null) clientTransport.SetClientAddress(address);
            else Debug.LogError("Multipass: no client transport is set.");
        }
    }
}

namespace FishySteamworks
{
    public class FishySteamworks : FishNet.Transporting.Transport
    {
        public string clientAddress = "";

        public override string GetClientAddress() => clientAddress;

        public override void SetClientAddress(string address) => clientAddress = address ?? "";
    }
}
