// Stand-in for the Unity engine: Component and Behaviour (the parts every script shares).
using System;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [ThreadStatic] internal static GameObject constructingFor;

        [NonSerialized] internal GameObject gameObjectValue;
        [NonSerialized] internal bool awakened;     // first activation done (Awake for scripts)
        [NonSerialized] internal bool deferred;     // created while a scene is being built

        public Component() { gameObjectValue = constructingFor; }

        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue?.transform;

        public override string name
        {
            get { return gameObjectValue is object ? gameObjectValue.name : base.name; }
            set { if (gameObjectValue is object) gameObjectValue.name = value; else base.name = value; }
        }

        public T GetComponent<T>() { return gameObjectValue is object ? gameObjectValue.GetComponent<T>() : default; }
        public T[] GetComponents<T>() { return gameObjectValue.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObjectValue.GetComponentsInChildren<T>(false); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObjectValue.SendMessage(methodName, value, options); }

        public Renderer renderer => GetComponent<Renderer>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();

        // Hooks for the stand-in's own components (e.g. AudioSource.playOnAwake).
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
    }

    public partial class Behaviour : Component
    {
        internal bool enabledValue = true;
        [NonSerialized] internal bool enableCalled;   // OnEnable sent without a matching OnDisable

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Engine.EnabledChanged(this);
            }
        }
    }
}
