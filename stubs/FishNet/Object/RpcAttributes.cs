// Stand-in for FishNet's RPC attributes; the bodies run where they are called (the host is server and client).
using System;
using FishNet.Connection;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;

        // stand-in only: the connection the code generation step passes for a null trailing NetworkConnection
        public static NetworkConnection Caller => InstanceFinder.ClientManager != null ? InstanceFinder.ClientManager.Connection : Managing.Client.ClientManager.Empty;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ObserversRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }
}
