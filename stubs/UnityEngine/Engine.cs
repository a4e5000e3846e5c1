// Stand-in for the Unity engine: the player loop. Engine is the stand-in's own class (not Unity
// API): the start program builds scenes through it and runs frames. It keeps every GameObject,
// sends the lifecycle messages, runs coroutines and Invokes, loads scenes and destroys objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Engine
    {
        // Given a scene name, creates that scene's GameObjects and components.
        public static Action<string> SceneBuilder;
        // Set by Application.Quit and Engine.Quit.
        public static bool QuitRequested;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Component> deferredAwake = new List<Component>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(string name, bool additive, AsyncOperation op)> pendingLoads = new List<(string, bool, AsyncOperation)>();
        static int buildDepth;
        static bool inFrame, quitSent;
        static int fixedStep;

        internal sealed partial class InvokeEntry
        {
            public MonoBehaviour owner;
            public string methodName;
            public float due;
        }

        public static IReadOnlyList<GameObject> AllGameObjects => objects.Where(o => !o.destroyed).ToList();
        public static IReadOnlyList<GameObject> RootGameObjects => objects.Where(o => !o.destroyed && o.transform.parentTransform is null).ToList();

        // ---- scene building ----

        public static void BeginScene() { buildDepth++; }

        public static void EndScene()
        {
            if (buildDepth == 0) return;
            if (--buildDepth > 0) return;
            var list = deferredAwake.ToArray();
            deferredAwake.Clear();
            foreach (var c in list) c.deferred = false;
            foreach (var c in list)
                if (!c.destroyed && c.gameObject.activeInHierarchy) Activate(c);
        }

        // Loads a scene now (Application.LoadLevel does the same).
        public static void LoadScene(string name, bool additive = false)
        {
            if (!additive)
            {
                foreach (var root in RootGameObjects)
                    if (!root.destroyed && !KeptOnLoad(root)) DestroyNow(root);
                Application.loadedLevelName = name;
            }
            BeginScene();
            try { SceneBuilder?.Invoke(name); }
            finally { EndScene(); }
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy) Messages.Send(b, "OnLevelWasLoaded", Application.LevelIndex(name), true);
        }

        // DontDestroyOnLoad objects, and hidden objects that are never saved with a scene (HideAndDontSave).
        static bool KeptOnLoad(GameObject root)
        {
            // A root is kept when any object under it has keepOnLoad set, so flagging a child
            // keeps its whole root; Unity's DontDestroyOnLoad works only on root objects.
            return root.hideFlags == HideFlags.HideAndDontSave || root.SelfAndDescendants(true).Any(g => g.keepOnLoad);
        }

        internal static AsyncOperation QueueLoad(string name, bool additive)
        {
            var op = new AsyncOperation();
            pendingLoads.Add((name, additive, op));
            return op;
        }

        static void RunPendingLoads()
        {
            foreach (var load in pendingLoads.ToArray())
            {
                pendingLoads.Remove(load);
                LoadScene(load.name, load.additive);
                // Queued loads run whole at the start of the next frame, so progress goes from 0
                // straight to 1, where Unity spreads an async load over frames and reports
                // progress in between.
                load.op.progress = 1f;
                load.op.isDone = true;
            }
        }

        // ---- the frame ----

        public static void Frame(float deltaTime = 1f / 60f)
        {
            if (inFrame) throw new InvalidOperationException("Engine.Frame is already running.");
            inFrame = true;
            try
            {
                Time.Advance(deltaTime);
                RunPendingLoads();
                RunStarts();
                RunFixedUpdates();
                RunMessage("Update");
                RunCoroutines(false);
                RunInvokes();
                RunMessage("LateUpdate");
                // Nothing is rendered here, so WaitForEndOfFrame coroutines resume right after
                // LateUpdate, where Unity resumes them after rendering.
                RunCoroutines(true);
                RunDestroys();
            }
            finally { inFrame = false; }
        }

        static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabledValue && b.awakened && b.gameObject.activeInHierarchy; }

        static void RunStarts()
        {
            foreach (var b in behaviours.ToArray())
                if (!b.started && Runs(b)) RunStart(b);
        }

        static void RunStart(MonoBehaviour b)
        {
            b.started = true;
            Messages.Lifecycle(b, "Start");
        }

        static void RunMessage(string message)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!Runs(b)) continue;
                if (!b.started) RunStart(b);
                if (Runs(b)) Messages.Lifecycle(b, message);
            }
        }

        static void RunFixedUpdates()
        {
            int steps = 0;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.timeValue + 1e-6f && steps++ < 10000)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    fixedStep++;
                    RunMessage("FixedUpdate");
                    foreach (var c in coroutines.ToArray())
                        if (!c.done && c.waitFor is WaitForFixedUpdate && fixedStep > c.waitFixedStep) Resume(c);
                }
                finally { Time.inFixedStep = false; }
            }
            // At most 10000 fixed steps run in one frame; past that, fixedTime jumps to the
            // frame's time and the missed steps are dropped, where Unity limits the catch-up by
            // Time.maximumDeltaTime instead.
            if (steps >= 10000) Time.fixedTime = Time.timeValue;
        }

        // ---- coroutines ----

        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.owner.destroyed || c.stack.Count == 0) { Finish(c); return; }
                var e = c.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex)
                {
                    Finish(c);
                    Debug.LogException(ex, c.owner);
                    return;
                }
                if (c.done) return;
                if (!moved) { c.stack.Pop(); continue; }
                object y = e.Current;
                if (y is Coroutine other && other.done) continue;
                if (y is IEnumerator nested && !(y is WWW)) { c.stack.Push(nested); continue; }
                c.waitFor = y;
                c.waitFrame = Time.frameCount;
                c.waitFixedStep = fixedStep;
                c.waitUntil = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                return;
            }
        }

        static void Resume(Coroutine c)
        {
            c.waitFor = null;
            Step(c);
        }

        static bool Ready(Coroutine c)
        {
            if (Time.frameCount <= c.waitFrame) return false;
            switch (c.waitFor)
            {
                case WaitForSeconds _: return Time.time >= c.waitUntil;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                case WaitForEndOfFrame _: return false;
                case WaitForFixedUpdate _: return false;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { Finish(c); continue; }
                if (endOfFrame ? c.waitFor is WaitForEndOfFrame : Ready(c)) Resume(c);
            }
        }

        internal static void Finish(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            c.stack.Clear();
            coroutines.Remove(c);
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.due) continue;
                invokes.Remove(i);
                var m = Messages.Find0(i.owner.GetType(), i.methodName);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.methodName + " couldn't be called.");
                else Messages.Call(i.owner, m, null, false, true);
            }
        }

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            if (buildDepth > 0) { c.deferred = true; deferredAwake.Add(c); return; }
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.destroyed || c.deferred) return;
            if (!c.awakened)
            {
                c.awakened = true;
                c.EngineAwake();
                if (c is MonoBehaviour mb) Messages.Lifecycle(mb, "Awake");
            }
            if (c is Behaviour b && b.enabledValue && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                b.EngineEnable();
                if (b is MonoBehaviour mb) Messages.Lifecycle(mb, "OnEnable");
            }
        }

        static void Deactivate(Component c)
        {
            if (c.deferred) return;
            if (c is Behaviour b && b.enableCalled)
            {
                b.enableCalled = false;
                b.EngineDisable();
                if (b is MonoBehaviour mb) Messages.Lifecycle(mb, "OnDisable");
            }
            if (c is MonoBehaviour m) m.StopAllCoroutines();
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || b.deferred || !b.awakened || b.gameObjectValue is null || !b.gameObject.activeInHierarchy) return;
            if (b.enabledValue) Activate(b);
            else if (b.enableCalled)
            {
                b.enableCalled = false;
                b.EngineDisable();
                if (b is MonoBehaviour mb) Messages.Lifecycle(mb, "OnDisable");
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfValue == value) return;
            bool before = go.activeInHierarchy;
            go.activeSelfValue = value;
            if (go.activeInHierarchy != before) HierarchyActiveChanged(go, !before);
        }

        // Sends OnEnable/OnDisable through go and its children whose own activeSelf is true.
        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (go.destroyed) return;
            foreach (var c in go.components.ToArray())
            {
                if (go.activeInHierarchy != nowActive) return;
                if (nowActive) Activate(c); else Deactivate(c);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfValue) HierarchyActiveChanged(child.gameObject, nowActive);
        }

        // ---- destruction ----

        internal static void DestroyDeferred(Object obj)
        {
            if (!obj) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            MarkDestroyed(obj);
            pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            MarkDestroyed(obj);
            Teardown(obj);
        }

        static void MarkDestroyed(Object obj)
        {
            if (obj is Transform) return;
            obj.destroyed = true;
            if (obj is GameObject go)
                foreach (var g in go.SelfAndDescendants(true))
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
        }

        static void Teardown(Object obj)
        {
            if (obj is GameObject go)
            {
                if (!objects.Contains(go)) return;
                var all = SelfAndDescendantsRaw(go).ToList();
                foreach (var g in all)
                    if (g.activeInHierarchy)
                        foreach (var c in g.components.ToArray()) Deactivate(c);
                foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awakened) Messages.Lifecycle(mb, "OnDestroy");
                foreach (var g in all)
                {
                    foreach (var c in g.components) Forget(c);
                    objects.Remove(g);
                }
                var parent = go.transform.parentTransform;
                if (parent is object) { parent.children.Remove(go.transform); go.transform.parentTransform = null; }
            }
            else if (obj is Component comp)
            {
                var owner = comp.gameObjectValue;
                if (owner is null || !owner.components.Contains(comp)) return;
                if (owner.activeInHierarchy) Deactivate(comp);
                if (comp is MonoBehaviour mb && mb.awakened) Messages.Lifecycle(mb, "OnDestroy");
                Forget(comp);
                owner.components.Remove(comp);
            }
        }

        static IEnumerable<GameObject> SelfAndDescendantsRaw(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToArray())
                foreach (var g in SelfAndDescendantsRaw(child.gameObject)) yield return g;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                foreach (var co in coroutines.ToArray()) if (co.owner == (object)mb) Finish(co);
                invokes.RemoveAll(i => i.owner == (object)mb);
            }
            deferredAwake.Remove(c);
        }

        static void RunDestroys()
        {
            for (int guard = 0; pendingDestroy.Count > 0 && guard < 100; guard++)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) Teardown(o);
            }
        }

        // ---- application events ----

        static void SendToAll(string message, object arg, bool hasArg)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy) Messages.Send(b, message, arg, hasArg);
        }

        public static void Quit()
        {
            QuitRequested = true;
            if (quitSent) return;
            quitSent = true;
            // Only sets QuitRequested and sends OnApplicationQuit, at once and once until Reset;
            // nothing stops, whereas Unity's Application.Quit shuts the player down.
            SendToAll("OnApplicationQuit", null, false);
        }

        public static void SendApplicationPause(bool paused) { SendToAll("OnApplicationPause", paused, true); }

        // ---- reset (tests) ----

        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            deferredAwake.Clear();
            pendingDestroy.Clear();
            pendingLoads.Clear();
            buildDepth = 0;
            fixedStep = 0;
            inFrame = false;
            quitSent = false;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Screen.Reset();
            TouchScreenKeyboard.Reset();
            RenderTexture.active = null;
        }
    }

    public static partial class Time
    {
        internal static float timeValue, deltaTimeValue;
        internal static bool inFixedStep;

        public static float time => inFixedStep ? fixedTime : timeValue;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : deltaTimeValue;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            // Frame length is whatever the caller passes to Frame (1/60 s by default), not
            // measured time as in Unity; timeScale scales it the same way.
            deltaTimeValue = dt * timeScale;
            timeValue += deltaTimeValue;
        }

        internal static void Reset()
        {
            timeValue = deltaTimeValue = 0f;
            inFixedStep = false;
            fixedDeltaTime = 0.02f;
            fixedTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}
