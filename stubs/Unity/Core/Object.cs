// Stand-in for UnityEngine.Object: names, Unity's null rule, Instantiate, Destroy, DontDestroyOnLoad and the Find* queries.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        internal static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);
        public override int GetHashCode() => id;

        static bool IsDead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (IsDead(a) || IsDead(b)) return IsDead(a) && IsDead(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsDead(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, position, rotation, false);

        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj, 0f);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // For a child object this stub sets the flag on its root, whereas Unity applies
            // DontDestroyOnLoad only to root objects and warns about any other.
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        internal static IEnumerable<T> FindAll<T>(bool includeInactive) where T : class
        {
            foreach (var go in Engine.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) yield return t;
            }
            foreach (var so in ScriptableObject.all)
                if (so is T t && !so.destroyed) yield return t;
        }
        /// <summary>
        /// Both overloads ignore sortMode, so InstanceID gives objects in the order they are
        /// gathered, unlike Unity, which then sorts them by instance ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindAll<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => FindAll<T>(inactive == FindObjectsInactive.Include).ToArray();
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> all = new List<ScriptableObject>();
    }
}
