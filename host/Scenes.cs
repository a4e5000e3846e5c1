using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UserInterface;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The scene table: what each scene the game loads by name holds, made in code (there are no
    /// scene files). A serialized reference that a scene would fill and that is left null gets a
    /// blank child object named after the field; the inspector's values come from
    /// Resources/Inspector.json.
    /// </summary>
    public static class Scenes
    {
        public const string First = "Intro";

        private static JObject _inspector;
        private static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter(), new MaterialConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        });

        /// <summary>A material in the data is named by a text: a blank material (no shader) of that name.</summary>
        private class MaterialConverter : JsonConverter<Material>
        {
            public override Material ReadJson(JsonReader reader, Type objectType, Material existing, bool hasExisting, JsonSerializer serializer)
            {
                return reader.Value == null ? null : new Material((Shader)null) { name = (string)reader.Value };
            }

            public override void WriteJson(JsonWriter writer, Material value, JsonSerializer serializer)
            {
                writer.WriteValue(value?.name);
            }
        }

        private static readonly Queue<Component> ToWire = new Queue<Component>();
        private static readonly List<Action> Links = new List<Action>();
        private static string _scene;
        private static Dictionary<string, Type> _types;

        /// <summary>A component type of the game, NGUI or the engine by its short name.</summary>
        private static Type TypeNamed(string name)
        {
            if (_types == null)
            {
                _types = new Dictionary<string, Type>();
                foreach (var type in typeof(AppRunner).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()))
                    _types.TryAdd(type.Name, type);
            }
            return _types[name];
        }

        private static JToken Section(string section, string key)
        {
            return Inspector[section]?[key];
        }

        public static JObject Inspector
        {
            get
            {
                if (_inspector == null)
                    _inspector = JObject.Parse(File.ReadAllText(Path.Combine(Resources.Root, "Inspector.json")));
                return _inspector;
            }
        }

        /// <summary>The stage editor (StageEditor1, StageEditor2) a designer's stage scene holds; null: the game's scenes.</summary>
        public static string Editor;

        /// <summary>Builds the scene of that name: Engine.SceneBuilder.</summary>
        public static void Build(string scene)
        {
            _scene = scene;
            switch (scene)
            {
                case var _ when Editor != null:
                    // A level designer's stage scene: the stage, and its stage editor on the root "StageEditor".
                    Stage();
                    Root("StageEditor", TypeNamed(Editor));
                    break;
                case First:
                    Root("Intro", typeof(Stages.Intro));
                    break;
                case "NewMenu":
                    Managers();
                    Menu(typeof(AppMenu));
                    break;
                case "NewGameGui":
                    Menu(typeof(AppGameGui));
                    break;
                default:
                    var config = Object.FindObjectOfType<AppConfig>();
                    var stage = config.Stages.FirstOrDefault(s => s.SceneName == scene);
                    var car = config.Cars.FirstOrDefault(c => c.SceneName == scene);
                    if (stage != null)
                        Stage();
                    else if (car != null)
                        Car(car);
                    else
                        throw new ArgumentException("no scene named " + scene);
                    break;
            }
            while (ToWire.Count > 0)
                Wire(ToWire.Dequeue());
            foreach (var link in Links)
                link();
            Links.Clear();
        }

        /// <summary>The managers that live across scenes (KeepSingleInstance keeps the first).</summary>
        private static void Managers()
        {
            Root("Managers", typeof(Base.KeepSingleInstance), typeof(AppConfig), typeof(AppRunner),
                typeof(Profiles.ProfileManager), typeof(AppStore), typeof(AppAdvertisement));
        }

        private static void Menu(Type menuType)
        {
            var uiRoot = Root("UI Root", typeof(UIRoot));
            var menu = (AppBaseMenu)Root(menuType.Name, menuType).GetComponent(menuType);
            menu.GuiRoot = uiRoot;
        }

        private static void Car(ConfigCar car)
        {
            var values = Inspector["Cars"]?[((AppRunner.CarType)car.Type).ToString()] as JObject;
            var go = Root(car.SceneName, typeof(Cars.CarPrefab), typeof(Cars.CarParts));
            if (values == null)
                return;
            foreach (var component in go.GetComponents<Component>())
                if (values[component.GetType().Name] is JObject v)
                    Populate(component, v);
            // The body's collider, and the positioners at its four corners (front left, front right,
            // rear left, rear right), by the car's data sheet.
            var sheet = go.GetComponent<Cars.CarPrefab>().DataSheet;
            var body = go.AddComponent<BoxCollider>();
            body.center = new Vector3(0, sheet.OverallHeight / 2, 0);
            body.size = new Vector3(sheet.OverallWidth, sheet.OverallHeight, sheet.OverallLength);
            Links.Add(() =>
            {
                var corners = go.GetComponent<Cars.CarParts>().CarPositioners;
                for (var i = 0; i < corners.Length; i++)
                    corners[i].localPosition = new Vector3((i % 2 == 0 ? -0.5f : 0.5f) * sheet.OverallWidth, 0, (i < 2 ? 0.5f : -0.5f) * sheet.OverallLength);
            });
        }

        /// <summary>
        /// A stage's scene: the root "Stage" with SceneLoader, StageManager and GameManager; the car
        /// goes under Stage/PlayerCar (CarController, its input, a rigidbody); the stage objects are
        /// children named by their IDs; the prefabs wait in the inactive Stage/(prefabs), named by
        /// their IDs and made as "Prefabs" says: tag, components, collider box, trigger, and the
        /// parking place's zone size (its posts at the zone's corners).
        /// </summary>
        private static void Stage()
        {
            var root = Root("Stage", typeof(Stages.SceneLoader), typeof(Stages.StageManager), typeof(Stages.GameManager));
            while (ToWire.Count > 0)
                Wire(ToWire.Dequeue());
            var manager = root.GetComponent<Stages.StageManager>();
            foreach (var stageObject in manager.StageObjects)
                stageObject.Object.name = stageObject.ID;
            foreach (var prefab in manager.PrefabObjects)
            {
                var go = prefab.Object;
                go.name = prefab.ID;
                go.transform.parent = Holder(root).transform;
                if (!(Inspector["Prefabs"]?[prefab.ID] is JObject spec))
                    continue;
                go.tag = (string)spec["tag"] ?? go.tag;
                foreach (var name in spec["components"] ?? new JArray())
                    Add(go, TypeNamed((string)name));
                if (go.GetComponent<BoxCollider>() is BoxCollider box)
                {
                    if (spec["box"] is JObject values)
                        Populate(box, values);
                    box.isTrigger = (bool?)spec["trigger"] ?? false;
                }
                if (spec["zoneSize"] is JObject zone)
                    Links.Add(() =>
                    {
                        var place = go.GetComponent<Stages.ParkingPlace>();
                        var size = zone.ToObject<Vector3>();
                        place.Zone.transform.localScale = size;
                        place.ZoneDirection.transform.localScale = size;
                        place.PostFL.transform.localPosition = new Vector3(-size.x / 2, 0, size.z / 2);
                        place.PostFR.transform.localPosition = new Vector3(size.x / 2, 0, size.z / 2);
                        place.PostRL.transform.localPosition = new Vector3(-size.x / 2, 0, -size.z / 2);
                        place.PostRR.transform.localPosition = new Vector3(size.x / 2, 0, -size.z / 2);
                    });
            }
        }

        /// <summary>A root object holding these components, their inspector values applied.</summary>
        public static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            foreach (var type in components)
                Add(go, type);
            return go;
        }

        private static Component Add(GameObject go, Type type)
        {
            var component = go.AddComponent(type);
            for (var t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
                if (Inspector[t.Name] is JObject values)
                    Populate(component, values);
            if (Inspector["Scenes"]?[_scene]?[type.Name] is JObject overrides)
                Populate(component, overrides);
            if (IsGameType(type))
                ToWire.Enqueue(component);
            return component;
        }

        /// <summary>An object made from data values, as the inspector's values are applied.</summary>
        public static T FromData<T>(JObject values) where T : new()
        {
            var made = new T();
            Populate(made, values);
            return made;
        }

        private static void Populate(object target, JObject values)
        {
            using (var reader = values.CreateReader())
                Json.Populate(reader, target);
        }

        private static bool IsGameType(Type type)
        {
            return type.Assembly == typeof(AppRunner).Assembly;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                                && !f.IsNotSerialized && !f.IsDefined(typeof(HideInInspector), false)));
            // A panel's widgets hang under its InterfaceObject (or Panel, Parent), so that one comes first.
            return fields.OrderBy(f => IsPanel(f) ? 0 : 1);
        }

        /// <summary>Fills the null references of a component as its scene would.</summary>
        private static void Wire(Component owner)
        {
            WireFields(owner, owner, owner.gameObject);
        }

        private static void WireFields(object holder, Component owner, GameObject parent, string path = null)
        {
            foreach (var field in SerializedFields(holder.GetType()))
            {
                var type = field.FieldType;
                var value = field.GetValue(holder);
                var key = KeyFor(holder.GetType(), field);
                var element = type.IsArray ? type.GetElementType()
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                var concrete = Section("Lists", key)?.Select(t => TypeNamed((string)t)).ToList();
                if (element != null && (Referable(element) || concrete != null))
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    if (value is IList given)
                        foreach (var item in given)
                            list.Add(item);
                    if (list.Count == 0)
                        for (var i = 0; i < (concrete?.Count ?? (int?)Section("Counts", path + "." + field.Name) ?? Count(key)); i++)
                            list.Add(Make(concrete?[i] ?? element, field.Name + i, owner, parent, null, null, key + "[" + i + "]"));
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(element, list.Count);
                        list.CopyTo(array, 0);
                        field.SetValue(holder, array);
                    }
                    else
                        field.SetValue(holder, list);
                }
                else if (Referable(type) && (value == null || value is Object o && !o))
                {
                    // The game's own components (sub-panels) stay beside the panel, not inside it.
                    var under = IsGameType(type) && typeof(Component).IsAssignableFrom(type) ? owner.gameObject : parent;
                    // "Parents": an object the code shows without its panel hangs beside it ("."), beside its owner (".."), or under another of the owner's.
                    if (Section("Parents", key) is JValue beside)
                        under = (string)beside == "." ? owner.gameObject : (string)beside == ".." ? owner.transform.parent.gameObject : owner.transform.FindChild((string)beside).gameObject;
                    // "SameObject": a component on the object of another of the holder's fields, as a button's message is on the button.
                    if (Section("SameObject", key) is JValue same)
                        field.SetValue(holder, Add(((Component)holder.GetType().GetField((string)same).GetValue(holder)).gameObject, type));
                    else
                        field.SetValue(holder, Make(type, field.Name, owner, under, holder, field, key));
                }
                if (IsPanel(field) && field.GetValue(holder) is GameObject panel)
                    parent = panel;
            }
        }

        /// <summary>The data's key of a field: by the holder's type, else by the type declaring it.</summary>
        private static string KeyFor(Type holder, FieldInfo field)
        {
            var key = holder.Name + "." + field.Name;
            var sections = new[] { "Counts", "Lists", "Instances", "Components", "Children", "Links" };
            if (holder == field.DeclaringType || sections.Any(n => Inspector[n] is JObject o && o.Properties().Any(p => p.Name == key || p.Name.StartsWith(key + ".") || p.Name.StartsWith(key + "["))))
                return key;
            return field.DeclaringType.Name + "." + field.Name;
        }

        private static bool IsPanel(FieldInfo field)
        {
            return field.FieldType == typeof(GameObject) && (field.Name == "InterfaceObject" || field.Name == "Panel" || field.Name == "Parent");
        }

        private static int Count(string key)
        {
            return (int?)Inspector["Counts"]?[key] ?? 0;
        }

        /// <summary>References a scene file would fill: objects, components and serializable classes.</summary>
        private static bool Referable(Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Transform))
                return true;
            if (typeof(Component).IsAssignableFrom(type))
                return !type.IsAbstract;
            if (typeof(Object).IsAssignableFrom(type))
                return !type.IsAbstract && (type.GetConstructor(Type.EmptyTypes) != null || type == typeof(Material));
            return IsGameType(type) && type.IsClass && !type.IsAbstract && type.IsSerializable
                   && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;
        }

        private static object Make(Type type, string name, Component owner, GameObject parent, object holder, FieldInfo field, string key)
        {
            object made;
            if (name.Contains("Prefab"))
                parent = Holder(parent);
            if (type == typeof(GameObject))
            {
                var go = Child(parent, name);
                // A panel starts hidden: its Show(true) activates it.
                if (name == "InterfaceObject" && owner is UserInterfaceHelper)
                    go.SetActive(false);
                made = go;
            }
            else if (type == typeof(Transform))
                made = Child(parent, name).transform;
            else if (typeof(Component).IsAssignableFrom(type))
            {
                if (IsGameType(type) && !Repeated(holder, field) && Section("Instances", key) == null)
                {
                    var shared = Engine.AllGameObjects.SelectMany(g => g.GetComponents(type)).ToList();
                    if (shared.Count == 1)
                        return shared[0];
                }
                made = Add(Child(parent, name), type);
            }
            else if (typeof(Object).IsAssignableFrom(type))
                // A material is a blank one (no shader): the code sets its textures and colours.
                return type == typeof(Material) ? new Material((Shader)null) : Activator.CreateInstance(type);
            else
            {
                // A serializable class: its references hang under the same parent.
                made = Activator.CreateInstance(type);
                if (Inspector[type.Name] is JObject values)
                    Populate(made, values);
                // The scene's own values by type, as for its components.
                if (Inspector["Scenes"]?[_scene]?[type.Name] is JObject overrides)
                    Populate(made, overrides);
            }
            Dress(made, key);
            if (!(made is GameObject) && !(made is Component))
            {
                WireFields(made, owner, parent, key);
                // Several fields of one class side by side (Refuel, Repair): each one's Parent object takes its field's name.
                if (holder != null && Repeated(holder, field) && type.GetField("Parent")?.GetValue(made) is GameObject own && own.name == "Parent")
                    own.name = name;
            }
            return made;
        }

        /// <summary>What the data adds to the object made for a field: components, values, children, links.</summary>
        private static void Dress(object made, string key)
        {
            var go = made as GameObject ?? (made as Component)?.gameObject;
            // "Components": type names, or type names with their values.
            if (go != null && Section("Components", key) is JContainer components)
                foreach (var entry in components)
                {
                    var type = TypeNamed(entry is JProperty named ? named.Name : (string)entry);
                    if (go.GetComponent(type) != null)
                        continue;
                    var added = Add(go, type);
                    if (entry is JProperty { Value: JObject given })
                        Populate(added, given);
                }
            if (Section("Instances", key) is JObject values)
                Populate(made, values);
            if (go != null && Section("Children", key) is JArray children)
                foreach (JObject spec in children)
                {
                    var child = Child(go, (string)spec["name"]);
                    foreach (var component in ((JObject)spec["components"]).Properties())
                        Populate(Add(child, TypeNamed(component.Name)), (JObject)component.Value);
                    if (spec["links"] is JObject links)
                        foreach (var link in links.Properties())
                            Link(child, link.Name, (string)link.Value);
                }
            if (go != null && Inspector["Links"] is JObject all)
                foreach (var link in all.Properties().Where(l => l.Name.StartsWith(key + ".")))
                    Link(go, link.Name.Substring(key.Length + 1), (string)link.Value, made as Component);
        }

        /// <summary>Points a GameObject field at the object of the one component of a type, once the scene is built.</summary>
        private static void Link(GameObject go, string typeAndField, string target, Component component = null)
        {
            var parts = typeAndField.Split('.');
            Links.Add(() =>
            {
                var holder = component != null && parts.Length == 1 ? component : go.GetComponent(TypeNamed(parts[0]));
                var field = holder.GetType().GetField(parts[parts.Length - 1]);
                var found = Engine.AllGameObjects.SelectMany(g => g.GetComponents(TypeNamed(target))).First();
                field.SetValue(holder, field.FieldType == typeof(GameObject) ? (object)found.gameObject : found);
            });
        }

        /// <summary>An inactive holder for prefabs: they are not in the scene, their copies are.</summary>
        private static GameObject Holder(GameObject parent)
        {
            var holder = parent.transform.FindChild("(prefabs)");
            if (holder != null)
                return holder.gameObject;
            var go = Child(parent, "(prefabs)");
            go.SetActive(false);
            return go;
        }

        /// <summary>True where the holder has several fields of this type, each its own object.</summary>
        private static bool Repeated(object holder, FieldInfo field)
        {
            return holder == null || SerializedFields(holder.GetType()).Count(f => f.FieldType == field.FieldType) > 1;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }
    }
}
