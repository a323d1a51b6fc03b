// Stand-in for the game's servers (not rebuilt): the HTTP files, the version server and the game
// server on 127.0.0.1, run by one loop thread, with the players kept in a data folder. Start and
// Stop run it in-process (tests); Program runs it as a console program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NetworkCommon;

namespace StandInServer
{
    public class GameServer
    {
        public int HttpPort { get; private set; }
        public int VersionPort { get; private set; }
        public int GamePort { get; private set; }
        public string DataFolder { get; private set; }

        internal readonly object Gate = new object();
        internal readonly Random Random = new Random();
        internal Tables Tables;
        internal PlayerStore Players;
        internal GameHost Game;
        HttpFiles _http;
        VersionServer _version;
        Thread _loop;
        volatile bool _running;

        public GameServer(int httpPort = 18080, int versionPort = 15000, int gamePort = 11300, string dataFolder = null)
        {
            HttpPort = httpPort;
            VersionPort = versionPort;
            GamePort = gamePort;
            DataFolder = dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data");
        }

        /// <summary>
        /// The files the servers give out: the table archive, asset list and bundles shipped with the
        /// game (Game.csproj copies them beside the program).
        /// </summary>
        internal static string StreamingAssets { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public void Start()
        {
            var seen = new HashSet<Type>();
            foreach (Type type in typeof(Packable).Assembly.GetTypes().Where(t => typeof(Packable).IsAssignableFrom(t)))
                FillPacketCaches(type, seen);
            Tables = new Tables(Path.Combine(StreamingAssets, Tables.Revision(Encryption.FILE_EXTENTION) + Encryption.FILE_EXTENTION));
            Players = new PlayerStore(this);
            _http = new HttpFiles(this);
            _version = new VersionServer(this);
            Game = new GameHost(this);
            _http.Start();
            _version.Start();
            Game.Start();
            _running = true;
            _loop = new Thread(() =>
            {
                while (_running)
                {
                    lock (Gate)
                    {
                        _version.Frame();
                        Game.Frame();
                    }
                    Thread.Sleep(5);
                }
            }) { IsBackground = true, Name = "GameServer" };
            _loop.Start();
        }

        public void Stop()
        {
            _running = false;
            _loop?.Join();
            _http?.Stop();
            _version?.Stop();
            Game?.Stop();
        }

        /// <summary>
        /// The client's packet caches (PackableCache and PacketConverter's field lists) are static
        /// and unlocked: they are filled here for every record and packet type, so the client and
        /// this server's thread only read them when both run in one process.
        /// </summary>
        static void FillPacketCaches(Type type, HashSet<Type> seen)
        {
            if (type.IsGenericType || type.IsArray)
            {
                foreach (Type inner in type.IsArray ? new[] { type.GetElementType() } : type.GetGenericArguments())
                    FillPacketCaches(inner, seen);
                return;
            }
            if (!type.IsClass || type.Assembly != typeof(Packable).Assembly || typeof(UnityEngine.Object).IsAssignableFrom(type) || !seen.Add(type))
                return;
            PackableFieldInfo layered;
            if (typeof(Packable).IsAssignableFrom(type))
                foreach (ePackableLayer layer in new[] { ePackableLayer.Default, ePackableLayer.Simple, ePackableLayer.Detail })
                    PackableCache.GetPackableReflection(type, layer, out layered);
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            PackableFieldInfoCache.AddFieldReflection(type, fields);
            foreach (FieldInfo field in fields)
                FillPacketCaches(field.FieldType, seen);
        }

        /// <summary>
        /// The URL setting shared by the host, the tests and this server: "scheme://host[:port]/path?query"
        /// (http or https) becomes "http://127.0.0.1:httpPort/host[:port]/path?query"; other URLs
        /// (file://, local paths) are left alone.
        /// </summary>
        public static Func<string, string> LocalUrl(int httpPort)
        {
            return url =>
            {
                if (url == null || !(url.StartsWith("http://") || url.StartsWith("https://")))
                    return url;
                return "http://127.0.0.1:" + httpPort + "/" + url.Substring(url.IndexOf("://") + 3);
            };
        }
    }
}
