// Stand-in for the Unity engine: WWW and WWWForm. Requests are real HTTP (GET, or POST of the
// form's fields as application/x-www-form-urlencoded), answered before the constructor returns;
// "file://" URLs read the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public enum ThreadPriority { Normal = 2, High = 4 }

    public sealed partial class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        internal HttpContent Content => new FormUrlEncodedContent(fields);
    }

    public sealed partial class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        byte[] data = new byte[0];
        string errorValue;
        Texture2D textureValue;

        public WWW(string url)
        {
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                ReadFile(url);
            else
                Send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public WWW(string url, WWWForm form)
        {
            Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = form.Content });
        }

        // The frames are simulated, so a request is answered within the frame that sends it: game
        // time does not run on while the network answers, and every WWW is done once made.
        public bool isDone => true;
        /// <summary>
        /// Stored but never read in this stub; Unity's ThreadPriority also has Low and BelowNormal.
        /// </summary>
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        public string error => errorValue;
        public byte[] bytes => data;

        public string text
        {
            get
            {
                using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        public Texture2D texture
        {
            get
            {
                if (textureValue == null)
                {
                    textureValue = new Texture2D(2, 2);
                    if (!textureValue.LoadImage(data)) textureValue = new Texture2D(8, 8);
                }
                return textureValue;
            }
        }

        /// <summary>
        /// Does nothing here, since the request has already ended; Unity's Dispose aborts a
        /// download still in progress.
        /// </summary>
        public void Dispose() { }

        void ReadFile(string fileUrl)
        {
            string path;
            try { path = new Uri(fileUrl).LocalPath; }
            catch (UriFormatException) { path = fileUrl.Substring("file://".Length); }
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                errorValue = "Couldn't open file " + path + ": " + e.Message;
            }
        }

        void Send(HttpRequestMessage request)
        {
            try
            {
                using (var response = client.Send(request))
                {
                    data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode) errorValue = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                errorValue = (e.InnerException ?? e).Message;
                if (string.IsNullOrEmpty(errorValue)) errorValue = e.GetType().Name;
            }
        }
    }
}
