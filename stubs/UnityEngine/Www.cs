// Stand-in for the Unity engine: WWW and WWWForm. Requests are real HTTP (GET, or POST of the
// form's fields as application/x-www-form-urlencoded) run on a background task; "file://" URLs
// read the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum ThreadPriority { Normal = 2, High = 4 }

    public sealed partial class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public byte[] data
        {
            get
            {
                var body = string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)));
                return Encoding.UTF8.GetBytes(body);
            }
        }
    }

    public sealed partial class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool doneValue;
        byte[] data = new byte[0];
        string errorValue;
        Texture2D textureValue;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data ?? new byte[0], form?.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                ReadFile(url);
                return;
            }
            // The frames are simulated, so a request is answered within the frame that sends it:
            // game time does not run on while the network answers.
            Task.Run(() => Send(url, postData, headers)).Wait(TimeSpan.FromSeconds(30));
        }

        public bool isDone => doneValue;
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        public string error => doneValue ? errorValue : null;
        public byte[] bytes => doneValue ? data : new byte[0];

        public string text
        {
            get
            {
                if (!doneValue) return "";
                using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        public Texture2D texture
        {
            get
            {
                if (!doneValue) return null;
                if (textureValue == null)
                {
                    textureValue = new Texture2D(2, 2);
                    if (!textureValue.LoadImage(data)) textureValue = new Texture2D(8, 8);
                }
                return textureValue;
            }
        }

        public void Dispose() { cancel.Cancel(); }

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
            doneValue = true;
        }

        async Task Send(string requestUrl, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, requestUrl);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content != null)
                            {
                                request.Content.Headers.Remove("Content-Type");
                                request.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                            }
                        }
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using (var response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false))
                {
                    data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) errorValue = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                errorValue = (e.InnerException ?? e).Message;
                if (string.IsNullOrEmpty(errorValue)) errorValue = e.GetType().Name;
            }
            finally
            {
                doneValue = true;
            }
        }
    }
}
