// Stand-in for the Unity engine: input (keys, axes, buttons, touches, accelerometer, mouse) and the
// on-screen keyboard. The start program feeds it through the Set* methods, which are not Unity API.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }

        public Touch(int fingerId, Vector2 position, TouchPhase phase, Vector2 deltaPosition = default, int tapCount = 1) : this()
        {
            this.fingerId = fingerId;
            this.position = position;
            rawPosition = position;
            this.phase = phase;
            this.deltaPosition = deltaPosition;
            this.tapCount = tapCount;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108,
        M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }

    public static partial class Input
    {
        // Frame in which a pressed key/button is "down", and the frame in which it is "up".
        static readonly Dictionary<KeyCode, int> keyDownFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> keyUpFrame = new Dictionary<KeyCode, int>();
        static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        static readonly Dictionary<string, int> buttonDownFrame = new Dictionary<string, int>();
        static readonly Dictionary<string, int> buttonUpFrame = new Dictionary<string, int>();
        static readonly HashSet<string> heldButtons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] currentTouches = new Touch[0];

        public static Vector3 acceleration { get; private set; } = new Vector3(0f, 0f, -1f);
        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static string inputString => "";
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;

        public static int touchCount => currentTouches.Length;
        public static Touch[] touches => (Touch[])currentTouches.Clone();
        public static Touch GetTouch(int index) { return currentTouches[index]; }

        static int Frame => Time.frameCount;

        public static bool GetKey(KeyCode key) { return heldKeys.Contains(key) || GetKeyDown(key); }
        public static bool GetKeyDown(KeyCode key) { return keyDownFrame.TryGetValue(key, out int f) && f == Frame; }
        public static bool GetKeyUp(KeyCode key) { return keyUpFrame.TryGetValue(key, out int f) && f == Frame; }
        public static bool GetKey(string name) { return Enum.TryParse(name, true, out KeyCode k) && GetKey(k); }
        public static bool GetKeyDown(string name) { return Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k); }
        public static bool GetKeyUp(string name) { return Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k); }

        public static bool anyKey => heldKeys.Count > 0 || heldButtons.Count > 0 || anyKeyDown;
        public static bool anyKeyDown
        {
            get
            {
                foreach (var f in keyDownFrame.Values) if (f == Frame) return true;
                foreach (var f in buttonDownFrame.Values) if (f == Frame) return true;
                return false;
            }
        }

        public static bool GetButton(string name) { return heldButtons.Contains(name) || GetButtonDown(name); }
        public static bool GetButtonDown(string name) { return buttonDownFrame.TryGetValue(name, out int f) && f == Frame; }
        public static bool GetButtonUp(string name) { return buttonUpFrame.TryGetValue(name, out int f) && f == Frame; }

        public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
        public static float GetAxisRaw(string name) { float v = GetAxis(name); return v > 0f ? 1f : v < 0f ? -1f : 0f; }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static void ResetInputAxes() { axes.Clear(); }

        // ---- stand-in setters ----

        // The key is down (and held) in the next frame only, and up in the frame after.
        public static void SetKeyDown(KeyCode key)
        {
            keyDownFrame[key] = Frame + 1;
            if (!heldKeys.Contains(key)) keyUpFrame[key] = Frame + 2;
        }

        // Holds or releases a key: held from the next frame; a release is "up" in the next frame.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && heldKeys.Add(key)) { keyDownFrame[key] = Frame + 1; keyUpFrame.Remove(key); }
            else if (!held && heldKeys.Remove(key)) keyUpFrame[key] = Frame + 1;
        }

        public static void SetButtonDown(string name)
        {
            buttonDownFrame[name] = Frame + 1;
            if (!heldButtons.Contains(name)) buttonUpFrame[name] = Frame + 2;
        }

        public static void SetButton(string name, bool held)
        {
            if (held && heldButtons.Add(name)) { buttonDownFrame[name] = Frame + 1; buttonUpFrame.Remove(name); }
            else if (!held && heldButtons.Remove(name)) buttonUpFrame[name] = Frame + 1;
        }

        public static void SetAxis(string name, float value) { axes[name] = value; }

        // Touches stay as set until set again (pass none to lift all fingers).
        public static void SetTouches(params Touch[] touches) { currentTouches = touches ?? new Touch[0]; }

        public static void SetAcceleration(Vector3 value) { acceleration = value; }
        public static void SetMousePosition(Vector3 value) { mousePosition = value; }
        public static void SetMouseButtonDown(int button) { SetKeyDown(KeyCode.Mouse0 + button); }
        public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }

        internal static void Reset()
        {
            keyDownFrame.Clear();
            keyUpFrame.Clear();
            heldKeys.Clear();
            buttonDownFrame.Clear();
            buttonUpFrame.Clear();
            heldButtons.Clear();
            axes.Clear();
            currentTouches = new Touch[0];
            acceleration = new Vector3(0f, 0f, -1f);
            mousePosition = Vector3.zero;
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7
    }

    public partial class TouchScreenKeyboard
    {
        // The most recently opened keyboard (stand-in: the start program types into it).
        public static TouchScreenKeyboard Last { get; private set; }

        public static bool hideInput { get; set; }
        public static bool isSupported => true;
        public static bool visible => Last != null && Last.active;
        public static Rect area => visible ? new Rect(0f, 0f, Screen.width, Screen.height * 0.4f) : new Rect();

        public string text { get; set; }
        public bool done { get; set; }
        public bool wasCanceled { get; set; }
        public bool active { get; set; }
        public TouchScreenKeyboardType type { get; private set; }
        public bool multiline { get; private set; }
        public bool secure { get; private set; }
        public string textPlaceholder { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            Last = new TouchScreenKeyboard
            {
                text = text ?? "", type = keyboardType, multiline = multiline, secure = secure,
                textPlaceholder = textPlaceholder, active = true
            };
            return Last;
        }

        // Stand-in helpers: finish typing (done) or cancel, as the user would.
        public void Submit(string newText)
        {
            text = newText;
            done = true;
            active = false;
        }

        public void Cancel()
        {
            wasCanceled = true;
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
