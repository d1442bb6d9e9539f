// Stand-in for Unity's Instantiate: copies a hierarchy and the fields Unity serializes, remapping references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // A field whose type implements this keeps the clone's own instance, given the original's values.
    public interface ICopiedOnInstantiate { void CopyFrom(object original); }

    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Unity's Instantiate never calls ICloneable; here such an object is returned as its
            // own Clone() result, with no hierarchy copy and no Awake.
            if (original is ICloneable cloneable) return (Object)cloneable.Clone();
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType());
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) { CopyFields(c, pair.Value, map); FillDefaults(pair.Value); }
            var rt = root.transform;
            if (parent != null)
            {
                if (pos.HasValue || worldStays)
                {
                    rt.SetParent(parent, false);
                    rt.position = pos ?? srcGo.transform.position;
                    rt.rotation = rot ?? srcGo.transform.rotation;
                }
                else rt.SetParent(parent, false);
            }
            else if (pos.HasValue)
            {
                rt.position = pos.Value;
                rt.rotation = rot.Value;
            }
            if (root.IsLive && root.activeInHierarchy) StandIn.Engine.AwakenHierarchy(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType());
            go.activeFlag = src.activeFlag;
            go.layer = src.layer;
            go.tag = src.tag;
            var t = go.transform;
            t.CopyLocal(src.transform);
            map[src] = go;
            map[src.transform] = t;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType());
                nc.go = go;
                go.components.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledSilently(b.enabled);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentTr = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        // As Unity's serializer leaves them: serialized strings, arrays, lists and [Serializable] classes are never null.
        internal static void FillDefaults(object obj, int depth = 0)
        {
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var t = f.FieldType;
                if (f.IsDefined(typeof(SerializeReference)) || typeof(Object).IsAssignableFrom(t) || t.IsValueType || depth > 7) continue;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(IEnumerable).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (!(v is string) && !(v is IEnumerable) && v.GetType().IsDefined(typeof(SerializableAttribute), false)) FillDefaults(v, depth + 1);
            }
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields like this are copied even when they are private, readonly or
                    // [NonSerialized], which Unity's serializer would skip.
                    if (typeof(ICopiedOnInstantiate).IsAssignableFrom(f.FieldType)) { list.Add(f); continue; }
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference))) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                var v = f.GetValue(src);
                if (typeof(ICopiedOnInstantiate).IsAssignableFrom(f.FieldType))
                {
                    var own = f.GetValue(dst);
                    if (own == null && v != null) { own = Activator.CreateInstance(v.GetType(), true); f.SetValue(dst, own); }
                    if (own != null && v != null) ((ICopiedOnInstantiate)own).CopyFrom(v);
                    continue;
                }
                if (TryCopy(v, f.FieldType, map, depth, out var copy)) f.SetValue(dst, copy);
            }
        }

        static bool TryCopy(object v, Type declared, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = v;
            if (v == null) return true;
            if (v is Object o) { copy = map.TryGetValue(o, out var m) ? m : o; return true; }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is Delegate) return !(v is Delegate);
            if (depth > 10) return false;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), type.GetElementType(), map, depth + 1, out var e)) na.SetValue(e, i);
                copy = na; return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) nl.Add(TryCopy(item, type.GetGenericArguments()[0], map, depth + 1, out var e) ? e : null);
                copy = nl; return true;
            }
            // The struct is copied as a whole, so Object references inside it still point into the
            // original hierarchy and its reference-type members stay shared; Unity copies a
            // serialized struct field by field and remaps those references.
            if (type.IsValueType) { copy = v; return true; }
            if (!type.IsDefined(typeof(SerializableAttribute), false) || typeof(IEnumerable).IsAssignableFrom(type)) return false;
            var nc = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, nc, map, depth + 1);
            // Every reference gets its own copy, so two fields that shared one instance no longer
            // share it in the clone; Unity keeps that sharing for [SerializeReference] fields.
            copy = nc; return true;
        }
    }
}
