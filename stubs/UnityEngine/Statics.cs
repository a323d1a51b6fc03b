// Stand-in for the Unity engine: Time, Input, Screen, Application, Debug, PlayerPrefs and the small
// device and settings APIs, served by EngineHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        static double now, unscaledNow;
        static float delta, unscaledDelta;
        static int frames;
        public static float deltaTime => delta;
        public static float time => (float)now;
        internal static double timeAsDouble => now;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledTime => (float)unscaledNow;
        public static float unscaledDeltaTime => unscaledDelta;
        // The frames' unscaled time, so that it advances with EngineHost.FrameTime.
        public static float realtimeSinceStartup => (float)unscaledNow;
        public static int frameCount => frames;

        internal static void Advance(float dt) { frames++; unscaledDelta = dt; unscaledNow += dt; delta = dt * timeScale; now += delta; }
        internal static void Reset() { now = unscaledNow = 0; delta = unscaledDelta = 0; frames = 0; timeScale = 1f; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Touches and keys are injected by the host (EngineHost.InjectTouch / PressKey) for one frame.
    public static class Input
    {
        public static int touchCount => EngineHost.touches.Count;
        public static Touch GetTouch(int index) => EngineHost.touches[index];
        public static bool GetKeyDown(KeyCode key) => EngineHost.keys.Contains(key);
        /// <summary>
        /// Stored only: touchCount still counts every injected touch when this is false, whereas
        /// Unity then reports a single touch.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 in this stub, whereas Unity reports the size of the actual screen
        /// or window.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        public static string persistentDataPath => Folder("persistent");
        public static string temporaryCachePath => Folder("cache");
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// These three are fixed in this stub: the platform is always Android, the identifier
        /// always this string and the language always English, whatever machine runs it, whereas
        /// Unity reports the running device's own.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string bundleIdentifier => "com.Company.ProductName";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only written to the log here, whereas Unity opens the address with the device's browser
        /// or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        /// <summary>
        /// Only raises EngineHost.QuitRequested here, whereas in a Unity player the application
        /// closes.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;

        static string Folder(string name) => Directory.CreateDirectory(Path.Combine(EngineHost.DataPath, name)).FullName;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    // Kept in a file under Application.persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints { get; set; } = new(); public Dictionary<string, string> strings { get; set; } = new(); }
        static Store store;
        static string file;

        static Store Data
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (store is null || path != file)
                {
                    file = path;
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                }
                return store;
            }
        }
        static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(store));
        internal static void Reset() => store = null;

        public static void SetInt(string key, int value) { Data.strings.Remove(key); Data.ints[key] = value; Save(); }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetString(string key, string value) { Data.ints.Remove(key); Data.strings[key] = value; Save(); }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.strings.ContainsKey(key);
        public static void DeleteKey(string key) { Data.ints.Remove(key); Data.strings.Remove(key); Save(); }
    }

    public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }

    public static class QualitySettings
    {
        public static QualityLevel currentLevel { get; set; } = QualityLevel.Good;
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only the built-in layer names are known here, so a layer defined in a project's settings
        /// gives -1, whereas Unity gives its index.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtIn, layerName);
    }

    // There is no physics world: nothing is hit.
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }

    // A device's crash log: this host has none.
    public sealed class CrashReport
    {
        public readonly DateTime time;
        public readonly string text;
        public static CrashReport[] reports => new CrashReport[0];
        public static void RemoveAll() { }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable }

    // The device's on-screen keyboard: there is no user to type, so it shows the text and stays open.
    public class TouchScreenKeyboard
    {
        public string text { get; set; }
        public bool done => false;
        public bool wasCanceled => false;
        public static bool hideInput { get; set; }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) => new TouchScreenKeyboard { text = text };
    }
}
