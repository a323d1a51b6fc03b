// Stand-in for the Unity engine: assets (blank textures, sounds and clips; text assets read from
// files), Resources, asset bundles, WWW over System.Net.Http, Caching and JsonUtility.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
    }

    public class AudioClip : Object
    {
        // Settable here (the stand-in has no sound data), for builders.
        public float length { get; set; }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 2000;
    }

    // Reads the resources folder shipped with the program (EngineHost.ResourcesPath): a file with the
    // path and any extension is a text asset, or a blank texture or sound; a registered prefab wins.
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] images = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".exr" };
        static readonly string[] sounds = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };
        internal static void Reset() => cache.Clear();

        public static Object Load(string path)
        {
            GameObject prefab = EngineHost.Prefab(path);
            if (prefab) return prefab;
            if (cache.TryGetValue(path, out var found) && found) return found;
            string dir = Path.Combine(EngineHost.ResourcesPath, Path.GetDirectoryName(path) ?? ""), name = Path.GetFileName(path);
            string file = Directory.Exists(dir) ? Directory.EnumerateFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) : null;
            if (file is null) return null;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset = images.Contains(ext) ? new Texture2D() : sounds.Contains(ext) ? new AudioClip() : new TextAsset(File.ReadAllBytes(file));
            asset.name = name;
            return cache[path] = asset;
        }

        // A missing path gives a blank placeholder of the type asked.
        public static T Load<T>(string path) where T : Object
        {
            if (Load(path) is T found) return found;
            string key = path + "|" + typeof(T).FullName;
            if (!cache.TryGetValue(key, out var blank) || !blank) cache[key] = blank = Serialization.BlankAsset(typeof(T), Path.GetFileName(path));
            return (T)blank;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    // A downloaded bundle holds what is asked of it: a registered prefab of that name, else a blank
    // asset of the type asked (kept, so an untyped load finds it later). Its scenes are the scenes
    // registered with its name (EngineHost.RegisterScene).
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal AssetBundle(string name) { this.name = name; }

        public Object LoadAsset(string name) =>
            assets.TryGetValue(name, out var o) && o ? o : EngineHost.Prefab(name) ?? EngineHost.Prefab(Path.ChangeExtension(name, null));

        public Object LoadAsset(string name, Type type)
        {
            Object o = LoadAsset(name);
            return type.IsInstanceOfType(o) ? o : assets[name] = Serialization.BlankAsset(type, Path.GetFileNameWithoutExtension(name));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest { asset = LoadAsset(name, type), isDone = true };
        public string[] GetAllScenePaths() => EngineHost.BundleScenes(name);

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in assets.Values) if (o) EngineHost.DestroyNow(o);
            assets.Clear();
            destroyed = true;
        }
    }

    public enum ThreadPriority { Low, BelowNormal, Normal, High }

    // Real HTTP (file:// URLs read the file); EngineHost.RewriteUrl is applied to every URL first.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        readonly string url;
        readonly int frame = Time.frameCount;      // as in Unity, a download is not done in the frame it starts
        Task<(byte[] bytes, string error)> fetch;
        AssetBundle bundle;

        public WWW(string url)
        {
            this.url = EngineHost.RewriteUrl?.Invoke(url) ?? url;
            fetch = Task.Run(() => Fetch(this.url));
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            var www = new WWW(url);
            www.fetch = www.fetch.ContinueWith(t => { if (t.Result.error is null) Caching.cached[url + "#" + version] = true; return t.Result; });
            return www;
        }

        static async Task<(byte[], string)> Fetch(string url)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile) return (await File.ReadAllBytesAsync(uri.LocalPath), null);
                using HttpResponseMessage response = await http.GetAsync(uri);
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                return (body, response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}");
            }
            catch (Exception e) { return (new byte[0], e.Message); }
        }

        public bool isDone => fetch.IsCompleted && Time.frameCount > frame;
        public float progress => isDone ? 1f : 0f;
        public override bool keepWaiting => !isDone;
        public string error => fetch.Result.error;
        public byte[] bytes => fetch.Result.bytes;
        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        public Texture2D texture => new Texture2D { name = Path.GetFileName(url) };
        public AssetBundle assetBundle => error is not null ? null : bundle ??= new AssetBundle(Path.GetFileName(new Uri(url).AbsolutePath));
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        public void Dispose() { }
    }

    public static class Caching
    {
        internal static readonly ConcurrentDictionary<string, bool> cached = new ConcurrentDictionary<string, bool>();
        public static bool ready => true;
        public static bool compressionEnabled { get; set; } = true;
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
        // True when that version of the bundle was downloaded.
        public static bool MarkAsUsed(string url, int version) => cached.ContainsKey(url + "#" + version);
        internal static void Reset() => cached.Clear();
    }

    // Public and [SerializeField] fields of serializable types, as Unity's JsonUtility.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object || info.Type.Assembly == typeof(object).Assembly) return;
            info.Properties.Clear();
            foreach (var f in Serialization.Fields(info.Type))
            {
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = f.FieldType == typeof(string) ? o => f.GetValue(o) ?? "" : f.GetValue;  // a null string is written as 
                p.Set = f.SetValue;
                info.Properties.Add(p);
            }
            info.CreateObject ??= () => Activator.CreateInstance(info.Type, true);
        }

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }
}
