// Stand-in for the Unity engine: rendering as plain data (Camera with a simple projection,
// Renderer, Mesh, Material, Shader, GUIText, Gizmos). Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    public partial class Camera : Behaviour
    {
        /// <summary>
        /// fieldOfView, nearClipPlane, orthographic and orthographicSize have no setters here, so
        /// the projection always uses these defaults and is never orthographic, while Unity lets
        /// all four be set.
        /// </summary>
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; }
        public float orthographicSize { get; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get { var r = rect; return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight); }
        }

        public float aspect
        {
            get { return pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f; }
        }

        public void Render() { }
        /// <summary>
        /// Reports success but writes nothing into the cubemap, unlike Unity, which renders the
        /// scene into its faces.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap, int faceMask) { return true; }

        Vector3 Position => transform is object ? transform.position : Vector3.zero;
        Quaternion Rotation => transform is object ? transform.rotation : Quaternion.identity;

        float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(Rotation) * (position - Position);
            float h = HalfHeightAt(local.z);
            if (Mathf.Abs(h) < 1e-9f) h = 1e-9f;
            return new Vector3((local.x / (h * aspect) + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeightAt(position.z);
            var local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, position.z);
            return Position + Rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3(r.width != 0f ? (p.x - r.x) / r.width : 0f, r.height != 0f ? (p.y - r.y) / r.height : 0f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var dir = orthographic ? Rotation * Vector3.forward : ViewportToWorldPoint(new Vector3(position.x, position.y, 1f)) - Position;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }

    public partial class Renderer : Component
    {
        Material[] materialList = new Material[0];
        [NonSerialized] bool instanced;

        Material[] Shared
        {
            get
            {
                if (materialList.Length == 0) materialList = new[] { new Material(Shader.Find("Diffuse")) };
                return materialList;
            }
        }

        public Material[] sharedMaterials
        {
            set { materialList = (Material[])(value ?? new Material[0]).Clone(); }
        }

        // Like Unity, the first access makes this renderer's own copies of its materials.
        public Material material
        {
            get { Instance(); return Shared[0]; }
            set { Shared[0] = value; instanced = true; }
        }

        public Material[] materials
        {
            set { sharedMaterials = value; instanced = true; }
        }

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            var list = Shared;
            for (int i = 0; i < list.Length; i++)
                if (list[i] != null) list[i] = new Material(list[i]) { name = list[i].name + " (Instance)" };
        }

        // World bounds: a unit box through the transform (meshes hold no vertices here).
        public Bounds bounds
        {
            get { return Bounds.FromLocalBox(transform, Vector3.zero, Vector3.one); }
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class MeshFilter : Component
    {
        public Mesh mesh
        {
            // The assigned mesh is dropped and there is no getter, unlike Unity, where the filter
            // keeps the mesh and returns it.
            set { }
        }
    }

    public sealed partial class Mesh : Object { }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any name gives a shader, made and cached on first request, while Unity's Shader.Find
            // returns null for a name it does not know.
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "Material";
            properties["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { set { SetTexture("_MainTex", value); } }

        T Get<T>(string name, T fallback) { return properties.TryGetValue(name, out var v) && v is T t ? t : fallback; }

        public void SetColor(string propertyName, Color color) { properties[propertyName] = color; }
        public Color GetColor(string propertyName) { return Get(propertyName, new Color(0f, 0f, 0f, 0f)); }
        public void SetTexture(string propertyName, Texture texture) { properties[propertyName] = texture; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var p in mat.properties) properties[p.Key] = p.Value;
            foreach (var k in mat.keywords) keywords.Add(k);
        }

        internal override Object CloneAsset() { return new Material(this); }
    }

    public partial class GUIElement : Behaviour { }

    public partial class GUIText : GUIElement
    {
        public string text { get; set; } = "";
    }

    public static partial class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static partial class StaticBatchingUtility
    {
        /// <summary>
        /// Does nothing, while Unity combines the objects' meshes for static batching.
        /// </summary>
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
