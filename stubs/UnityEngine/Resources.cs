// Stand-in for the Unity engine: Resources and TextAsset. Assets are files under Resources.Root
// (text and images).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        byte[] data = new byte[0];

        public TextAsset() { }
        internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

        public string text
        {
            get
            {
                using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }
    }

    public static partial class Resources
    {
        static readonly string[] textExtensions = { ".xml", ".txt", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly string[] audioExtensions = { ".wav", ".ogg", ".mp3" };

        // Folder that holds the assets: <app folder>/Resources.
        public static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var type = systemTypeInstance ?? typeof(Object);

            bool anyType = type == typeof(Object);
            if (anyType || type == typeof(TextAsset))
            {
                var file = FindFile(path, textExtensions);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
            }
            if (anyType || type == typeof(Texture2D) || type == typeof(Texture))
            {
                var file = FindFile(path, imageExtensions);
                if (file != null)
                {
                    var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(path) };
                    // Only the PNG's size is read and the pixels stay zero; a JPEG fails LoadImage
                    // here and stays 2 by 2, while Unity decodes both formats.
                    tex.LoadImage(File.ReadAllBytes(file));
                    return tex;
                }
            }
            if (anyType || type == typeof(AudioClip))
            {
                var file = FindFile(path, audioExtensions);
                // The audio file is never read, so the clip holds only a name, unlike Unity, which
                // loads the sound data.
                if (file != null) return new AudioClip { name = Path.GetFileNameWithoutExtension(path) };
            }
            return null;
        }

        static string FindFile(string path, string[] extensions)
        {
            string basePath = Path.IsPathRooted(path) ? path : Path.Combine(Root, path);
            foreach (var ext in extensions)
                if (File.Exists(basePath + ext)) return basePath + ext;
            if (!File.Exists(basePath)) return null;
            string e = Path.GetExtension(basePath).ToLowerInvariant();
            bool known = Array.IndexOf(imageExtensions, e) >= 0 || Array.IndexOf(audioExtensions, e) >= 0;
            if (extensions == textExtensions ? !known : Array.IndexOf(extensions, e) >= 0) return basePath;
            return null;
        }

        /// <summary>
        /// Frees nothing and returns an operation that is already done, while Unity unloads unused
        /// assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }
}
