// Stand-in for the game's server: a plain HTTP server on 127.0.0.1 at a free port. It reads the
// form's "data" field (JSON encrypted with Utils.Encryption and the game's key and IV) and answers
// the actions the game sends: user/load, user/name, score/load, score/save and iap/save; at
// "<Url>config" it answers the config request with the ConfigSettings it was given, as
// Serializer.LoadFromBinary reads them. Users, scores and purchases are kept in memory. What
// user/load hands out beside the account (gifts, news, car offers, store items, economy, core
// loop, ads...) is the data it was given, in the answer's own keys; gifts go to each user once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Management;
using Newtonsoft.Json.Linq;
using Plugins;
using Utils;

namespace GameServer
{
    public sealed class Server
    {
        public class User
        {
            public int Id;
            public string Key;
            public string Name = string.Empty;
            public bool GiftsGiven;
        }

        /// <summary>The best time (hundredths of a second) of a level with a car.</summary>
        public class Score
        {
            public int Car, Stage, Level, Time, Pid;
        }

        public readonly List<User> Users = new List<User>();
        public readonly List<Score> Scores = new List<Score>();
        /// <summary>The iap/save requests, as sent.</summary>
        public readonly List<Dictionary<string, object>> Purchases = new List<Dictionary<string, object>>();

        private readonly string _key, _iv;
        private readonly JObject _load;
        private readonly byte[] _config;
        private readonly object _lock = new object();
        private readonly HttpListener _listener;

        /// <summary>The game's server address: http://127.0.0.1:port/.</summary>
        public string Url { get; }

        /// <summary>The config request's address.</summary>
        public string ConfigUrl => Url + "config";

        /// <param name="key">The game's SecretKey.</param>
        /// <param name="iv">The game's SecretIv.</param>
        /// <param name="load">Keys each user/load answer holds beside the account (gifts once per user).</param>
        /// <param name="config">The config the config request answers (and user/load announces with "cfg"), or null for none.</param>
        public Server(string key, string iv, JObject load, ConfigSettings config)
        {
            _key = key;
            _iv = iv;
            _load = load ?? new JObject();
            if (config != null)
                _config = Encode(config);
            for (var attempt = 0; ; attempt++)
            {
                var url = "http://127.0.0.1:" + FreePort() + "/";
                _listener = new HttpListener();
                _listener.Prefixes.Add(url);
                try
                {
                    _listener.Start();
                    Url = url;
                    break;
                }
                catch (HttpListenerException) when (attempt < 10)
                {
                    // Taken between the pick and the start: pick again.
                    _listener.Close();
                }
            }
            Task.Run(Listen);
        }

        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The settings in the config files' byte encoding, written as the game's Serializer writes them.</summary>
        private static byte[] Encode(ConfigSettings config)
        {
            var file = Path.Combine(Path.GetTempPath(), "gameserver-config-" + Guid.NewGuid().ToString("N"));
            try
            {
                Serializer.Save(config, file, Serializer.EncryptionType.Byte);
                return File.ReadAllBytes(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var status = 200;
            byte[] body;
            try
            {
                var form = ReadForm(context.Request);
                if (context.Request.Url.AbsolutePath == "/config")
                {
                    if (_config == null)
                        throw new FileNotFoundException("no config");
                    body = _config;
                }
                else
                {
                    if (!form.TryGetValue("data", out var data))
                        throw new ArgumentException("no data");
                    var request = Encryption.Decrypt(data, _key, _iv).dictionaryFromJson();
                    lock (_lock)
                        body = Encoding.UTF8.GetBytes(Act(request));
                }
            }
            catch (FileNotFoundException e)
            {
                status = 404;
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            catch (Exception e)
            {
                status = 400;
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The game stopped waiting.
            }
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            var form = new Dictionary<string, string>();
            foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                var name = WebUtility.UrlDecode(at < 0 ? pair : pair.Substring(0, at));
                form[name] = at < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(at + 1));
            }
            return form;
        }

        private string Act(Dictionary<string, object> request)
        {
            switch (request["action"] + "/" + request["method"])
            {
                case "user/load":
                    return Encryption.Encrypt(LoadUser(request).ToString(Newtonsoft.Json.Formatting.None), _key, _iv);
                case "user/name":
                    var named = Find(request);
                    if (named == null)
                        return "0";
                    named.Name = Text(request, "pname");
                    return "1";
                case "score/load":
                    var best = new JArray(Scores.Where(s => s.Car == Number(request, "car") && s.Stage == Number(request, "stage"))
                        .Select(s => new JObject { ["l"] = s.Level, ["t"] = s.Time, ["pid"] = s.Pid }));
                    return Encryption.Encrypt(best.ToString(Newtonsoft.Json.Formatting.None), _key, _iv);
                case "score/save":
                    SaveScore(request);
                    return "1";
                case "iap/save":
                    Purchases.Add(request);
                    return "1";
                default:
                    throw new ArgumentException("unknown action " + request["action"] + "/" + request["method"]);
            }
        }

        /// <summary>The account (a new one, with a new id, for an unknown player) and the data's keys.</summary>
        private JObject LoadUser(Dictionary<string, object> request)
        {
            var user = Find(request) ?? Users.FirstOrDefault(u => Number(request, "pid") == 0 && u.Key == Text(request, "pkey"));
            if (user == null)
            {
                user = new User { Id = Users.Count + 1, Key = Text(request, "pkey") };
                Users.Add(user);
            }
            var answer = new JObject
            {
                ["c1"] = 0,
                ["c2"] = 0,
                ["cheater"] = 0,
                ["stime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            if (_config != null)
                answer["cfg"] = 1;
            answer.Merge(_load.DeepClone());
            answer["pid"] = user.Id;
            answer["pname"] = user.Name;
            if (user.GiftsGiven)
                answer["gifts"] = new JArray();
            user.GiftsGiven = true;
            return answer;
        }

        private User Find(Dictionary<string, object> request)
        {
            return Users.FirstOrDefault(u => u.Id == Number(request, "pid") && u.Key == Text(request, "pkey"));
        }

        private void SaveScore(Dictionary<string, object> request)
        {
            var score = new Score
            {
                Car = Number(request, "car"), Stage = Number(request, "stage"), Level = Number(request, "level"),
                Time = Number(request, "time"), Pid = Number(request, "pid")
            };
            var kept = Scores.FirstOrDefault(s => s.Car == score.Car && s.Stage == score.Stage && s.Level == score.Level);
            if (kept != null && kept.Time <= score.Time)
                return;
            Scores.Remove(kept);
            Scores.Add(score);
        }

        private static int Number(Dictionary<string, object> request, string key)
        {
            return request.TryGetValue(key, out var value) && value != null ? Convert.ToInt32(value) : 0;
        }

        private static string Text(Dictionary<string, object> request, string key)
        {
            return request.TryGetValue(key, out var value) && value != null ? value.ToString() : string.Empty;
        }
    }
}
