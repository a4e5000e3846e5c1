// Stand-in for the Unity engine: UnityEngine.Object (names, destruction, null semantics,
// finding and instantiating objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public partial class Object
    {
        static int nextId;

        [NonSerialized] internal bool destroyed;
        [NonSerialized] int instanceId = ++nextId;
        string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        // Copy used by Instantiate for assets (materials, textures, meshes); deep where needed.
        internal virtual Object CloneAsset() { return (Object)MemberwiseClone(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool an = IsNull(a), bn = IsNull(b);
            if (an && bn) return ReferenceEquals(a, null) || ReferenceEquals(b, null);
            return false;
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        // ---- destruction ----

        public static void Destroy(Object obj) { Engine.DestroyDeferred(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, so an asset is destroyed either way; Unity
        /// refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child GameObject is marked too, unlike Unity, which only keeps root GameObjects
            // (or components on them) across loads and warns for any other.
            if (go != null) go.keepOnLoad = true;
        }

        // ---- finding ----

        public static Object FindObjectOfType(Type type)
        {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        // Like Unity: components on active GameObjects (enabled or not); the array's element type
        // is the requested type, so "as T[]" works on the result.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Engine.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            var result = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
            for (int i = 0; i < found.Count; i++) result[i] = found[i];
            return result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        // ---- instantiation ----

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }

        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = original.CloneAsset();
                copy.destroyed = false;
                copy.instanceId = ++nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject clone = CloneHierarchy(sourceGo, null, map, pairs);
            clone.name = sourceGo.name + "(Clone)";
            clone.transform.localPosition = sourceGo.transform.position;
            clone.transform.localRotation = sourceGo.transform.rotation;
            clone.transform.localScale = sourceGo.transform.localScale;
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;

            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            foreach (var (_, to) in pairs) Engine.ComponentAdded(to);
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name);
            map[src] = go;
            map[src.transform] = go.transform;
            go.activeSelfValue = src.activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            var t = go.transform;
            if (parent is object) { t.parentTransform = parent; parent.children.Add(t); }
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            foreach (var c in src.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                var copy = go.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabledValue = b.enabledValue;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children.ToArray())
                if (!child.gameObject.destroyed) CloneHierarchy(child.gameObject, t, map, pairs);
            return go;
        }

        static readonly Assembly StandInAssembly = typeof(Object).Assembly;

        // Fields declared below the engine's own base classes. Game scripts get their serialized
        // fields copied (public or [SerializeField]), as Unity does; stand-in classes get all of
        // their fields copied. [NonSerialized] fields keep the constructor's values.
        static IEnumerable<FieldInfo> InstanceFields(Type type, Type stopAt)
        {
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) break;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly) continue;
#pragma warning restore SYSLIB0050
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    if (t.Assembly != StandInAssembly && !serialized) continue;
                    yield return f;
                }
            }
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in InstanceFields(from.GetType(), typeof(Component)))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        // Unity Objects are remapped into the clone; arrays, List<T> and the game's [Serializable]
        // classes are copied (as Unity's serialization does, to depth 7); anything else is shared.
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (depth > 7) return value;
            switch (value)
            {
                // A null field stays null in the clone here, whereas Unity's serialization gives a
                // null array, List<T> or [Serializable] class field a new empty instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array a when a.Rank == 1:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
                    return copy;
            }
            var type = value.GetType();
#pragma warning disable SYSLIB0050
            // Such values are shared with the original here, whereas Unity, which doesn't
            // serialize these types (delegates, generic types other than List<T>, classes without
            // [Serializable]), leaves the clone's field at the value its own initializer gave.
            if (!type.IsClass || !type.IsSerializable || type.IsGenericType || typeof(Delegate).IsAssignableFrom(type)) return value;
#pragma warning restore SYSLIB0050
            string assembly = type.Assembly.GetName().Name;
            if (type.Assembly == typeof(object).Assembly || assembly.StartsWith("System") || assembly.StartsWith("Microsoft") || assembly.StartsWith("Newtonsoft")) return value;
            var clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            foreach (var f in AllFields(type))
                f.SetValue(clone, InstanceFields(f.DeclaringType, f.DeclaringType.BaseType).Contains(f) ? CopyValue(f.GetValue(value), map, depth + 1) : f.GetValue(value));
            return clone;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }
}
