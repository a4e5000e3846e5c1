// Stand-in for the Unity engine: input (keys, axes, buttons, touches, accelerometer) and the
// on-screen keyboard. The start program feeds it through the Set* methods, which are not Unity API.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public partial struct Touch
    {
        public int fingerId { get; }
        public Vector2 position { get; }
        public Vector2 deltaPosition { get; }
        public int tapCount { get; }
        public TouchPhase phase { get; }
    }

    public enum KeyCode
    {
        Escape = 27,
        Q = 113
    }

    public static partial class Input
    {
        // Frame in which a pressed key/button is "down".
        static readonly Dictionary<KeyCode, int> keyDownFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, int> buttonDownFrame = new Dictionary<string, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] currentTouches = new Touch[0];

        public static Vector3 acceleration { get; private set; } = new Vector3(0f, 0f, -1f);

        public static int touchCount => currentTouches.Length;
        public static Touch[] touches => (Touch[])currentTouches.Clone();
        public static Touch GetTouch(int index) { return currentTouches[index]; }

        static int Frame => Time.frameCount;

        public static bool GetKeyDown(KeyCode key) { return keyDownFrame.TryGetValue(key, out int f) && f == Frame; }

        public static bool GetButtonDown(string name) { return buttonDownFrame.TryGetValue(name, out int f) && f == Frame; }

        public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }

        // ---- stand-in setters ----

        // The key is down in the next frame only.
        public static void SetKeyDown(KeyCode key)
        {
            keyDownFrame[key] = Frame + 1;
        }

        public static void SetAxis(string name, float value) { axes[name] = value; }

        internal static void Reset()
        {
            keyDownFrame.Clear();
            buttonDownFrame.Clear();
            axes.Clear();
            currentTouches = new Touch[0];
            acceleration = new Vector3(0f, 0f, -1f);
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0
    }

    public partial class TouchScreenKeyboard
    {
        // The most recently opened keyboard (stand-in: the start program types into it).
        public static TouchScreenKeyboard Last { get; private set; }

        public static bool hideInput { get; set; }

        public string text { get; set; }
        public bool done { get; set; }
        public bool wasCanceled { get; }
        public bool active { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            Last = new TouchScreenKeyboard
            {
                text = text ?? "", active = true
            };
            return Last;
        }

        // Stand-in helper: finish typing (done), as the user would.
        public void Submit(string newText)
        {
            text = newText;
            done = true;
            active = false;
        }

        internal static void Reset()
        {
            Last = null;
            hideInput = false;
        }
    }
}
