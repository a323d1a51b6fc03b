// Stand-in for the game's servers (not rebuilt): the HTTP side on 127.0.0.1, reached through
// GameServer.LocalUrl. A request's path is "/host[:port]/path?query"; it is routed on the path
// after the host: the review check, the ConInfo server list, the localization version, the table
// archive, asset list and bundles, and the saga server's pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using BraveRix;

namespace StandInServer
{
    class HttpFiles
    {
        readonly GameServer _server;
        readonly HttpListener _listener = new HttpListener();

        public HttpFiles(GameServer server)
        {
            _server = server;
            _listener.Prefixes.Add("http://127.0.0.1:" + server.HttpPort + "/");
        }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public void Stop() { _listener.Close(); }

        void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                return;
            }
            byte[] body = null;
            try
            {
                lock (_server.Gate)
                    body = Answer(context.Request.RawUrl);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer http {0}: {1}", context.Request.RawUrl, e);
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
                context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        byte[] Answer(string rawUrl)
        {
            string[] parts = rawUrl.Split(new[] { '?' }, 2);
            string path = parts[0].TrimStart('/');
            path = path.Contains('/') ? path.Substring(path.IndexOf('/') + 1) : "";
            var query = (parts.Length > 1 ? parts[1] : "").Split('&').Select(q => q.Split(new[] { '=' }, 2))
                .Where(q => q.Length == 2).GroupBy(q => q[0]).ToDictionary(g => g.Key, g => g.First()[1]);
            string file = Path.GetFileName(path);

            if (file == "client_aos.html" || file == "client_ios.html")
            {
                // The build in review is the one after this server's: this build is a released one.
                string[] v = VersionValues.BuildVersion.Split('.');
                v[v.Length - 1] = (int.Parse(v[v.Length - 1]) + 1).ToString();
                return Encoding.UTF8.GetBytes(string.Join(".", v));
            }
            if (file.EndsWith("_ConInfo.txt"))
                return Encoding.Unicode.GetBytes(VersionValues.BuildVersion + ":127.0.0.1:" + _server.VersionPort);
            if (file == "version.html")
                return Encoding.UTF8.GetBytes(LocalizationVersion().ToString());
            if (path.StartsWith("Table/") || (path.StartsWith("Asset/") && path.Count(c => c == '/') == 2))
                return Read(Path.Combine(GameServer.StreamingAssets, file));
            if (path.StartsWith("Asset/"))
                return Read(Path.Combine(GameServer.StreamingAssets, "Bundles", file));
            if (file == "sagaCheck.aspx" || file == "sagaInsert.aspx" || file == "sendLog.aspx")
                return Saga(file, query);
            return null;
        }

        static byte[] Read(string file) { return File.Exists(file) ? File.ReadAllBytes(file) : null; }

        /// <summary>
        /// The localization version of the terms shipped with the game (their VersionInfo term), so
        /// a client with those terms imports none.
        /// </summary>
        static int LocalizationVersion()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.txt");
            string line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith("VersionInfo\t")) : null;
            return line == null ? 0 : int.Parse(line.Split('\t')[1]);
        }

        /// <summary>
        /// The saga server: sagaInsert stores the player's saga data as sent, sendLog keeps the log
        /// under its user_id, sagaCheck answers the stored data. Payloads are TS_APIEncryptor text.
        /// </summary>
        byte[] Saga(string page, Dictionary<string, string> query)
        {
            string pid;
            PlayerState p = query.TryGetValue("pid", out pid) ? _server.Players.Find(Uri.UnescapeDataString(pid)) : null;
            string data;
            query.TryGetValue("data", out data);
            if (page == "sendLog.aspx" && data != null)
            {
                string log = TS_APIEncryptor.Decrypt(data);
                using (JsonDocument doc = JsonDocument.Parse(log))
                    p = _server.Players.Find(doc.RootElement.GetProperty("global_parameters").GetProperty("user_id").GetString());
                if (p != null)
                    p.sagaLogs.Add(log);
            }
            else if (page == "sagaInsert.aspx" && p != null && data != null)
                p.saga = TS_APIEncryptor.Decrypt(data);
            if (p == null)
                return null;
            _server.Players.Save(p);
            string answer = JsonSerializer.Serialize(new Dictionary<string, object> { { "resultCode", 0 }, { "returnData", page == "sagaCheck.aspx" ? p.saga : "" } });
            return Encoding.UTF8.GetBytes(TS_APIEncryptor.Encrypt(answer));
        }
    }
}
