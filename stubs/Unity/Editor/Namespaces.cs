// Stand-in for namespaces the game's files import (Unity.VisualScripting, UnityEngine.Serialization, UnityEngine.Assertions): holders with what is called.
namespace Unity.VisualScripting
{
    using UnityEngine;

    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this Object holder) where T : Component => (holder as GameObject ?? ((Component)holder).gameObject).AddComponent<T>();
    }
}

namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : System.Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}
