using System;
using System.Collections;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Base;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start program: plays the engine's part. It loads the first scene, runs frames and
    /// takes typed commands on standard input, one a line (see README).
    /// </summary>
    public static class Program
    {
        public const float Step = 1f / 30f;

        public static int Main(string[] args)
        {
            var folder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".parking");
            Start(folder);
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    Console.WriteLine(Run(line.Trim()));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            if (!Engine.QuitRequested)
                Console.WriteLine(Run("quit"));
            return 0;
        }

        /// <summary>Starts the game: the profile folder, then the first scene.</summary>
        public static void Start(string folder)
        {
            GameVariables.ProfileFolder = Path.Combine(Path.GetFullPath(folder), "profile") + "/";
            // The device's accounts: the profile belongs to one of them.
            Plugins.Google.Android.GoogleAndroid.Emails = Scenes.Inspector["Device"]["Emails"].ToObject<string[]>();
            Engine.SceneBuilder = Scenes.Build;
            Application.LoadLevel(Scenes.First);
        }

        /// <summary>Runs one typed command and returns what it did.</summary>
        public static string Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "frames":
                    var frames = words.Length > 1 ? int.Parse(words[1]) : 1;
                    Frames(frames);
                    return "advanced " + frames + " frames, time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture);
                case "seconds":
                    var seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
                    Frames(Mathf.CeilToInt(seconds / Step));
                    return "advanced " + words[1] + " s, time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture);
                case "send":
                    Send(Find(words[1]), words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null);
                    Frames(1);
                    return "sent " + words[2] + " to " + words[1];
                case "click":
                    Find(words[1]).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                    Frames(1);
                    return "clicked " + words[1];
                case "back":
                    Input.SetKeyDown(KeyCode.Escape);
                    Frames(1);
                    return "pressed back";
                case "print":
                    return Screen(words.Length > 1 ? Find(words[1]) : null);
                case "move":
                    var target = Find(words[1]);
                    var n = words.Skip(2).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                    target.transform.position = new Vector3(n[0], n[1], n[2]);
                    if (n.Length > 3)
                        target.transform.eulerAngles = new Vector3(0, n[3], 0);
                    Frames(1);
                    return "moved " + words[1] + " to " + target.transform.position;
                case "quit":
                    Engine.Quit();
                    Engine.QuitRequested = true;
                    return "quit";
                default:
                    return "unknown command " + words[0];
            }
        }

        public static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
                Engine.Frame(Step);
        }

        /// <summary>An object by its path from a root, inactive ones included.</summary>
        public static GameObject Find(string path)
        {
            var names = path.Split('/');
            var found = Engine.RootGameObjects.FirstOrDefault(g => g.name == names[0]);
            foreach (var name in names.Skip(1))
            {
                if (found == null)
                    break;
                var child = found.transform.FindChild(name);
                found = child != null ? child.gameObject : null;
            }
            if (found == null)
                throw new ArgumentException("no object " + path);
            return found;
        }

        /// <summary>
        /// What a button's UIButtonMessage does: calls the handler of that name on the object's
        /// components, with the argument converted to what it takes (an object's path, a number,
        /// an enum member or a text).
        /// </summary>
        public static void Send(GameObject target, string handler, string argument)
        {
            var sent = false;
            foreach (var component in target.GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == handler && m.GetParameters().Length <= 1);
                if (method == null)
                    continue;
                var parameters = method.GetParameters();
                var args = parameters.Length == 0 ? new object[0] : new[] { Convert(argument, parameters[0].ParameterType) };
                if (method.Invoke(component, args) is IEnumerator routine)
                    component.StartCoroutine(routine);
                sent = true;
            }
            if (!sent)
                throw new ArgumentException("no handler " + handler + " on " + target.name);
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(GameObject))
                return text == null ? null : Find(text);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(string))
                return text;
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>What the screen shows: the active labels' texts and sprites' names.</summary>
        public static string Screen(GameObject under)
        {
            var text = new StringBuilder("scene " + Application.loadedLevelName);
            var menu = UnityEngine.Object.FindObjectOfType<Management.AppMenu>();
            if (menu != null)
                text.Append(", screen " + menu.ActiveScene);
            var panels = UnityEngine.Object.FindObjectsOfType<UserInterface.UserInterfaceHelper>().Where(p => p.IsVisible).Select(p => p.name);
            text.Append("\npanels: " + string.Join(", ", panels));
            var roots = under != null ? new[] { under } : Engine.RootGameObjects.ToArray();
            foreach (var root in roots)
            {
                foreach (var label in root.GetComponentsInChildren<UILabel>())
                    if (!string.IsNullOrEmpty(label.text))
                        text.Append("\n" + PathOf(label.transform) + ": " + label.text);
                foreach (var sprite in root.GetComponentsInChildren<UISprite>())
                    if (!string.IsNullOrEmpty(sprite.spriteName))
                        text.Append("\n" + PathOf(sprite.transform) + " [" + sprite.spriteName + "]");
            }
            return text.ToString();
        }

        private static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }
    }
}
