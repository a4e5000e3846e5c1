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
            Converters = { new StringEnumConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        });

        private static readonly Queue<Component> ToWire = new Queue<Component>();

        public static JObject Inspector
        {
            get
            {
                if (_inspector == null)
                    _inspector = JObject.Parse(File.ReadAllText(Path.Combine(Resources.Root, "Inspector.json")));
                return _inspector;
            }
        }

        /// <summary>Builds the scene of that name: Engine.SceneBuilder.</summary>
        public static void Build(string scene)
        {
            switch (scene)
            {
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
                        Root("Stage", typeof(Stages.SceneLoader), typeof(Stages.GameManager), typeof(Stages.StageManager));
                    else if (car != null)
                        Car(car);
                    else
                        throw new ArgumentException("no scene named " + scene);
                    break;
            }
            while (ToWire.Count > 0)
                Wire(ToWire.Dequeue());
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
            if (IsGameType(type))
                ToWire.Enqueue(component);
            return component;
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
            // A panel's widgets hang under its InterfaceObject, so that one comes first.
            return fields.OrderBy(f => f.Name == "InterfaceObject" ? 0 : 1);
        }

        /// <summary>Fills the null references of a component as its scene would.</summary>
        private static void Wire(Component owner)
        {
            WireFields(owner, owner, owner.gameObject);
        }

        private static void WireFields(object holder, Component owner, GameObject parent)
        {
            foreach (var field in SerializedFields(holder.GetType()))
            {
                var type = field.FieldType;
                var value = field.GetValue(holder);
                var key = field.DeclaringType.Name + "." + field.Name;
                if (type.IsArray && Referable(type.GetElementType()))
                {
                    if (value != null && ((Array)value).Length > 0)
                        continue;
                    var array = Array.CreateInstance(type.GetElementType(), Count(key));
                    for (var i = 0; i < array.Length; i++)
                        array.SetValue(Make(type.GetElementType(), field.Name + i, owner, parent), i);
                    field.SetValue(holder, array);
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && Referable(type.GetGenericArguments()[0]))
                {
                    var list = (IList)(value ?? Activator.CreateInstance(type));
                    if (list.Count == 0)
                        for (var i = 0; i < Count(key); i++)
                            list.Add(Make(type.GetGenericArguments()[0], field.Name + i, owner, parent));
                    field.SetValue(holder, list);
                }
                else if (Referable(type) && (value == null || value is Object o && !o))
                {
                    field.SetValue(holder, Make(type, field.Name, owner, parent, holder, field));
                }
                if (field.Name == "InterfaceObject" && field.GetValue(holder) is GameObject panel)
                    parent = panel;
            }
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
            return IsGameType(type) && type.IsClass && !type.IsAbstract && type.IsSerializable
                   && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;
        }

        private static object Make(Type type, string name, Component owner, GameObject parent, object holder = null, FieldInfo field = null)
        {
            if (type == typeof(GameObject))
            {
                var go = Child(parent, name);
                // A panel starts hidden: its Show(true) activates it.
                if (name == "InterfaceObject" && owner is UserInterfaceHelper)
                    go.SetActive(false);
                return go;
            }
            if (type == typeof(Transform))
                return Child(parent, name).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (IsGameType(type) && !Repeated(holder, field))
                {
                    var shared = Engine.AllGameObjects.SelectMany(g => g.GetComponents(type)).ToList();
                    if (shared.Count == 1)
                        return shared[0];
                }
                return Add(Child(parent, name), type);
            }
            // A serializable class: its references hang under the same parent.
            var instance = Activator.CreateInstance(type);
            var key = type.Name;
            if (Inspector[key] is JObject values)
                Populate(instance, values);
            WireFields(instance, owner, parent);
            return instance;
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
