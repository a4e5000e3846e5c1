using System;
using System.Collections;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Base;
using Newtonsoft.Json.Linq;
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
            var folder = args.FirstOrDefault(a => !a.StartsWith("--")) ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".parking");
            foreach (var option in args.Where(a => a.StartsWith("--")))
            {
                // --server: the game server's stand-in with the data's "Server" section; --server=FILE: with that file's.
                if (option == "--server" || option.StartsWith("--server="))
                    Server = StartServer(option == "--server" ? (JObject)Scenes.Inspector["Server"] : JObject.Parse(File.ReadAllText(option.Substring("--server=".Length))));
                // --notification=PAYLOAD: the game is started by tapping a notification with that payload.
                else if (option.StartsWith("--notification="))
                    Notification = option.Substring("--notification=".Length);
                // --editor=SCENE[:StageEditor2]: a level designer's stage scene in place of the game.
                else if (option.StartsWith("--editor="))
                    Editor = option.Substring("--editor=".Length);
                else
                {
                    Console.Error.WriteLine("unknown option " + option + " (known: --server, --server=FILE, --notification=PAYLOAD, --editor=SCENE[:EDITOR])");
                    return 2;
                }
            }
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
            Server?.Stop();
            return 0;
        }

        /// <summary>The game server's stand-in the next Start hands to AppRunner (none: every server job is skipped).</summary>
        public static GameServer.Server Server;

        /// <summary>The payload of the notification the player tapped, handed to the device at the next Start.</summary>
        public static string Notification;

        /// <summary>
        /// The stage scene a level designer opens at the next Start in place of the game ("SimpleParking",
        /// "AmazingMaze:StageEditor2": the stage editor it holds, StageEditor1 unless named).
        /// </summary>
        public static string Editor;

        /// <summary>True in a designer's scene: it is edited, not played (no frames run).</summary>
        public static bool Editing;

        /// <summary>
        /// Starts the game server's stand-in with the game's key and IV and this data: "User", the keys
        /// each user/load answer holds (gifts, news, cars, store, economy, loop, ...); "Config", values
        /// over AppConfig.Settings that the config request answers (no config request without it).
        /// </summary>
        public static GameServer.Server StartServer(JObject data)
        {
            Management.ConfigSettings config = null;
            if (data?["Config"] is JObject values)
            {
                var settings = (JObject)Scenes.Inspector["AppConfig"]["Settings"].DeepClone();
                settings.Merge(values, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                config = Scenes.FromData<Management.ConfigSettings>(settings);
            }
            var runner = Scenes.Inspector["AppRunner"];
            return new GameServer.Server((string)runner["SecretKey"], (string)runner["SecretIv"], data?["User"] as JObject, config);
        }

        /// <summary>Starts the game: the profile folder, then the first scene.</summary>
        public static void Start(string folder)
        {
            GameVariables.ProfileFolder = Path.Combine(Path.GetFullPath(folder), "profile") + "/";
            // The device's accounts: the profile belongs to one of them.
            Plugins.Google.Android.GoogleAndroid.Emails = Scenes.Inspector["Device"]["Emails"].ToObject<string[]>();
            // The game server: the stand-in's address, or none.
            Scenes.Inspector["AppRunner"]["GameServerUrl"] = Server?.Url;
            Scenes.Inspector["AppRunner"]["GameServerConfigUrl"] = Server?.ConfigUrl;
            // A tapped notification's payload, given to the device once.
            Plugins.Google.Android.GoogleAndroid.TappedNotification = Notification;
            Notification = null;
            // The billing store's prices (SKU details) and the currency each AdColony zone reports.
            foreach (var price in ((Newtonsoft.Json.Linq.JObject)Scenes.Inspector["Prices"]).Properties())
                OnePF.OpenIAB.Prices[price.Name] = (string)price.Value;
            foreach (var zone in ((Newtonsoft.Json.Linq.JObject)Scenes.Inspector["AdColonyStore"]).Properties().Where(p => p.Value is Newtonsoft.Json.Linq.JObject))
                Plugins.AdColony.AdColony.ZoneCurrencies[(string)zone.Value["Id"]] = (string)zone.Value["CurrencyName"];
            Engine.SceneBuilder = Scenes.Build;
            Driving.Reset();
            // A designer's stage scene: built with its stage editor, not played.
            var editor = Editor?.Split(':');
            Editing = editor != null;
            Scenes.Editor = Editing ? editor.ElementAtOrDefault(1) ?? "StageEditor1" : null;
            Editor = null;
            Application.LoadLevel(Editing ? editor[0] : Scenes.First);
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
                    var answer = Send(Find(words[1]), words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null);
                    Frames(1);
                    return "sent " + words[2] + " to " + words[1] + (answer != null ? ": " + answer : "");
                case "set":
                    // The inspector's part: a field of the object's components set to a value (converted as send's argument).
                    var holder = Find(words[1]).GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().GetField(words[2]) != null)
                                 ?? throw new ArgumentException("no field " + words[2] + " on " + words[1]);
                    var field = holder.GetType().GetField(words[2]);
                    field.SetValue(holder, Convert(words.Length > 3 ? string.Join(" ", words.Skip(3)) : null, field.FieldType));
                    return "set " + holder.GetType().Name + "." + words[2] + " to " + field.GetValue(holder);
                case "place":
                    // A designer drags a prefab into the scene: a copy of the object, named as it, at that position and heading.
                    var prefab = Find(words[1]);
                    var p = words.Skip(2).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                    var copy = (GameObject)UnityEngine.Object.Instantiate(prefab, new Vector3(p[0], p[1], p[2]), Quaternion.Euler(0, p.Length > 3 ? p[3] : 0, 0));
                    copy.name = prefab.name;
                    return "placed " + copy.name + " at " + copy.transform.position;
                case "click":
                    Find(words[1]).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                    Frames(1);
                    return "clicked " + words[1];
                case "back":
                    Input.SetKeyDown(KeyCode.Escape);
                    Frames(1);
                    return "pressed back";
                case "pause":
                case "resume":
                    // The player leaves the app (another app, the store page) or comes back to it.
                    Engine.SendApplicationPause(words[0] == "pause");
                    Frames(1);
                    return words[0] == "pause" ? "paused" : "resumed";
                case "type":
                    // The on-screen keyboard the game opened: the text typed in, then done.
                    var keyboard = TouchScreenKeyboard.Last;
                    if (keyboard == null || !keyboard.active)
                        return "no keyboard open";
                    keyboard.Submit(line.Length > 5 ? line.Substring(5) : string.Empty);
                    Frames(1);
                    return "typed " + keyboard.text;
                case "print":
                    return Screen(words.Length > 1 ? Find(words[1]) : null);
                case "move":
                    var target = Find(words[1]);
                    var n = words.Skip(2).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                    // Triggers entered and left, an obstacle hit (the object stops before it): Driving.
                    var hit = Driving.Move(target, new Vector3(n[0], n[1], n[2]), n.Length > 3 ? n[3] : (float?)null);
                    // The driver's foot on the accelerator for the frame of the move.
                    Input.SetAxis("Accelerate", 1);
                    Frames(1);
                    Input.SetAxis("Accelerate", 0);
                    return "moved " + words[1] + " to " + target.transform.position + (hit != null ? ", hit " + hit.name : "");
                case "server":
                    return ServerState(words.Length > 1 && words[1] == "stop");
                case "quit":
                    Engine.Quit();
                    Engine.QuitRequested = true;
                    return "quit";
                default:
                    return "unknown command " + words[0];
            }
        }

        /// <summary>What the game server's stand-in holds (users, best times, purchases); stops it first when asked.</summary>
        private static string ServerState(bool stop)
        {
            if (Server == null)
                return "no server";
            if (stop)
                Server.Stop();
            var text = new StringBuilder("server " + Server.Url + (stop ? " stopped" : ""));
            foreach (var user in Server.Users)
                text.Append("\nuser " + user.Id + " '" + user.Name + "'");
            foreach (var score in Server.Scores)
                text.Append("\nscore car " + score.Car + " stage " + score.Stage + " level " + score.Level + ": " + score.Time + " by " + score.Pid);
            foreach (var purchase in Server.Purchases)
                text.Append("\npurchase " + purchase["sku"] + " " + purchase["oid"] + " by " + purchase["pid"]);
            return text.ToString();
        }

        public static void Frames(int count)
        {
            if (Editing)
                return;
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
        /// an enum member or a text). Returns what a handler returned (its status text), if anything.
        /// </summary>
        public static string Send(GameObject target, string handler, string argument)
        {
            var sent = false;
            string answer = null;
            foreach (var component in target.GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == handler && m.GetParameters().Length <= 1);
                if (method == null)
                    continue;
                var parameters = method.GetParameters();
                var args = parameters.Length == 0 ? new object[0] : new[] { Convert(argument, parameters[0].ParameterType) };
                var result = method.Invoke(component, args);
                if (result is IEnumerator routine)
                    component.StartCoroutine(routine);
                else if (result != null)
                    answer = result.ToString();
                sent = true;
            }
            if (!sent)
                throw new ArgumentException("no handler " + handler + " on " + target.name);
            return answer;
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
                    if (!string.IsNullOrEmpty(label.text) && Shown(label.transform))
                        text.Append("\n" + PathOf(label.transform) + ": " + label.text);
                foreach (var sprite in root.GetComponentsInChildren<UISprite>())
                    if (!string.IsNullOrEmpty(sprite.spriteName) && Shown(sprite.transform))
                        text.Append("\n" + PathOf(sprite.transform) + " [" + sprite.spriteName + "]");
            }
            return text.ToString();
        }

        /// <summary>False for a sub-panel's widgets beside a panel that has been shown and is hidden now.</summary>
        private static bool Shown(Transform t)
        {
            var initialized = typeof(UserInterface.UserInterfaceHelper).GetField("IsInitialized", BindingFlags.Instance | BindingFlags.NonPublic);
            var inSubPanel = false;
            for (; t != null; t = t.parent)
            {
                var panels = t.GetComponents<UserInterface.UserInterfaceHelper>();
                if (inSubPanel && panels.Any(p => !p.IsVisible && (bool)initialized.GetValue(p)))
                    return false;
                inSubPanel |= panels.Length > 0;
            }
            return true;
        }

        private static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }
    }
}
