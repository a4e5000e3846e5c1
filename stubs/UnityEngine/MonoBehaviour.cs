// Stand-in for the Unity engine: MonoBehaviour, coroutines, yield instructions, Invoke, and the
// reflection that calls the scripts' message methods (Awake, Update, OnClick, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int waitFrame;
        internal int waitFixedStep;
        internal float waitUntil;
        internal bool done;
    }

    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null, false); }
        public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine(methodName, value, true); }

        Coroutine StartCoroutine(string methodName, object value, bool hasArg)
        {
            var m = Messages.Find(GetType(), methodName, value, hasArg);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = Messages.Call(this, m, value, hasArg, false) as IEnumerator;
            return routine == null ? null : StartCoroutine(routine, methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed) return null;
            if (gameObjectValue is object && !gameObjectValue.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, methodName = methodName };
            c.stack.Push(routine);
            Engine.coroutines.Add(c);
            Engine.Step(c);
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in Engine.coroutines.ToArray())
                if (c.owner == (object)this && c.methodName == methodName) Engine.Finish(c);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Engine.coroutines.ToArray())
                if (c.owner == (object)this) Engine.Finish(c);
        }

        // ---- Invoke (by name, in game time) ----

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.InvokeEntry { owner = this, methodName = methodName, due = Time.time + time });
        }
    }

    // Finds and calls the scripts' message methods (any access level, declared anywhere between
    // the script's class and MonoBehaviour), with a cache per type and name.
    internal static partial class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Methods(Type type, string name)
        {
            var key = (type, name);
            if (cache.TryGetValue(key, out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
            return cache[key] = list.ToArray();
        }

        internal static MethodInfo Find(Type type, string name, object arg, bool hasArg)
        {
            var methods = Methods(type, name);
            if (hasArg)
            {
                foreach (var m in methods)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null
                                                       : ps[0].ParameterType.IsInstanceOfType(arg)))
                        return m;
                }
            }
            foreach (var m in methods)
                if (m.GetParameters().Length == 0) return m;
            return null;
        }

        static readonly Dictionary<(Type, string), MethodInfo> zeroCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find0(Type type, string name)
        {
            var key = (type, name);
            if (!zeroCache.TryGetValue(key, out var m)) zeroCache[key] = m = Find(type, name, null, false);
            return m;
        }

        // Calls m on target; exceptions are logged as Unity does. An IEnumerator result is started
        // as a coroutine when asked.
        internal static object Call(MonoBehaviour target, MethodInfo m, object arg, bool hasArg, bool startCoroutine)
        {
            object result;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                var inner = e.InnerException ?? e;
                Debug.LogException(inner, target);
                return null;
            }
            if (startCoroutine && result is IEnumerator routine && !target.destroyed && target.gameObject.activeInHierarchy)
                target.StartCoroutine(routine);
            return result;
        }

        internal static bool Send(MonoBehaviour target, string name, object arg, bool hasArg)
        {
            var m = Find(target.GetType(), name, arg, hasArg);
            if (m == null) return false;
            Call(target, m, arg, hasArg, true);
            return true;
        }

        // A lifecycle message with no argument (Awake, Start, Update, ...).
        internal static void Lifecycle(MonoBehaviour target, string name)
        {
            var m = Find0(target.GetType(), name);
            if (m != null) Call(target, m, null, false, true);
        }
    }
}
