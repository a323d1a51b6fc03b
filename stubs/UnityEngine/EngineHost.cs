// Stand-in for the Unity engine: EngineHost is not a Unity type but the host's control surface over
// the stand-in (the frame loop, scene and prefab builders, input injection, paths and settings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FrameTime { get; set; } = 1f / 30f;
        // When true, Frame() sleeps so that frames do not outrun the wall clock.
        public static bool RealTime { get; set; }
        // Application.persistentDataPath and temporaryCachePath live under it.
        public static string DataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin");
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Applied by WWW to every URL first.
        public static Func<string, string> RewriteUrl { get; set; }
        // Set by Application.Quit().
        public static bool QuitRequested { get; internal set; }

        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static readonly List<string> loadedScenes = new List<string>();
        internal static string activeScene = "", buildingScene;
        internal static int holdLifecycle, buildingAsset;
        internal static string CurrentScene => buildingScene ?? activeScene;
        static readonly Dictionary<string, (Action build, string bundle)> scenes = new Dictionary<string, (Action, string)>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static List<Touch> touches = new List<Touch>(), nextTouches = new List<Touch>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double nextFrameAt;

        internal class Invocation { public MonoBehaviour owner; public string methodName; public double due; public float rate; }

        // A scene is built by its builder (objects and components, inspector values set) when loaded;
        // Awake/OnEnable run after the builder returns. A bundle's scenes are those registered with its name.
        // A null builder takes the registration back.
        public static void RegisterScene(string name, Action builder, string bundleName = null)
        {
            if (builder is null) scenes.Remove(name); else scenes[name] = (builder, bundleName);
        }

        // Resources.Load(path) returns the prefab built once by the builder: an asset that runs no
        // lifecycle until instantiated.
        public static void RegisterPrefab(string path, Func<GameObject> builder)
        {
            if (builder is null) prefabBuilders.Remove(path); else prefabBuilders[path] = builder;
            prefabs.Remove(path);
        }
        public static void RegisterPrefab(string path, Action<GameObject> builder) =>
            RegisterPrefab(path, () => { var go = new GameObject(Path.GetFileName(path)); builder(go); return go; });

        // Input for the next frame only.
        public static void InjectTouch(Touch touch) => nextTouches.Add(touch);
        public static void PressKey(KeyCode key) => nextKeys.Add(key);

        public static void Pause(bool paused) => SendToAll("OnApplicationPause", paused);

        // Sends OnApplicationQuit, then destroys every object, as the engine does when it shuts down.
        public static void Quit()
        {
            SendToAll("OnApplicationQuit");
            foreach (GameObject go in Roots()) DestroyNow(go);
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) Frame();
            return condition();
        }

        public static void Frame()
        {
            if (RealTime)
            {
                double wait = nextFrameAt - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                nextFrameAt = Math.Max(nextFrameAt, clock.Elapsed.TotalSeconds) + FrameTime;
            }
            Time.Advance(FrameTime);
            (touches, nextTouches) = (nextTouches, touches);
            (keys, nextKeys) = (nextKeys, keys);
            foreach (var (name, mode, op) in pendingLoads.ToArray()) { pendingLoads.RemoveAt(0); LoadNow(name, mode); op.isDone = true; }
            for (bool more = true; more;)
            {
                more = false;
                foreach (Component c in LiveComponents())
                    if (c.awoken && !c.started && c.Enabled) { c.started = true; more = true; Magic.Call(c, "Start"); }
            }
            CallAll("Update");
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.wait is not WaitForEndOfFrame && Ready(co)) Step(co);
            foreach (Invocation inv in invokes.Where(i => i.due <= Time.timeAsDouble).OrderBy(i => i.due).ToArray())
            {
                if (!invokes.Contains(inv)) continue;
                if (inv.rate > 0) inv.due += inv.rate; else invokes.Remove(inv);
                if (!inv.owner.destroyed) Magic.Call(inv.owner, inv.methodName);
            }
            foreach (Component c in LiveComponents()) if (c.Enabled) c.Tick();
            CallAll("LateUpdate");
            foreach (Coroutine co in coroutines.Where(c => !c.done && c.wait is WaitForEndOfFrame).ToArray()) Step(co);
            coroutines.RemoveAll(c => c.done);
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            touches.Clear();
            keys.Clear();
        }

        // Destroys every object and clears the engine's state; registered builders and settings stay.
        public static void Reset()
        {
            // Objects made by OnDestroy handlers (a singleton asked for while it goes) go too.
            for (int pass = 0; pass < 3 && Roots().Any(); pass++)
                foreach (GameObject go in Roots()) DestroyNow(go);
            objects.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear(); pendingLoads.Clear();
            loadedScenes.Clear(); prefabs.Clear(); touches.Clear(); nextTouches.Clear(); keys.Clear(); nextKeys.Clear();
            activeScene = ""; buildingScene = null; holdLifecycle = buildingAsset = 0;
            QuitRequested = false;
            nextFrameAt = 0;
            Time.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Caching.Reset();
        }

        static IEnumerable<GameObject> Roots() => objects.Where(go => go.transform.parent is null && go.InWorld).ToArray();

        static IEnumerable<Component> LiveComponents()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.Live) continue;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && go.Live) yield return c;
            }
        }

        static void CallAll(string method)
        {
            foreach (Component c in LiveComponents())
                if (c is MonoBehaviour && c.started && c.Enabled) Magic.Call(c, method);
        }

        static void SendToAll(string method, params object[] args)
        {
            foreach (Component c in LiveComponents()) if (c is MonoBehaviour) Magic.Call(c, method, args);
        }

        // ---- lifecycle ----

        internal static void Enable(Component c)
        {
            if (holdLifecycle > 0 || c.destroyed || !c.gameObject.Live) return;
            if (!c.awoken) { c.awoken = true; Magic.Call(c, "Awake"); }
            if (c.Enabled && !c.enabledCalled && !c.destroyed && c.gameObject.Live) { c.enabledCalled = true; Magic.Call(c, "OnEnable"); c.OnEngineEnable(); }
        }

        internal static void Disable(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Magic.Call(c, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            if (holdLifecycle > 0 || !go.Live) return;
            foreach (Component c in go.components.ToArray()) Enable(c);
            foreach (Transform child in go.transform.children.ToArray()) if (child.gameObject.activeFlag) Activate(child.gameObject);
        }

        // Deactivating an object disables its components and stops its scripts' coroutines.
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Disable(c);
            StopCoroutines(co => co.owner.gameObject == go);
            foreach (Transform child in go.transform.children.ToArray()) if (child.gameObject.activeFlag) Deactivate(child.gameObject);
        }

        internal static void LiveChanged(GameObject go, bool wasLive)
        {
            if (!wasLive && go.Live) Activate(go);
            else if (wasLive && !go.Live) Deactivate(go);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject root)
            {
                var all = new List<GameObject>();
                void Walk(GameObject g) { all.Add(g); foreach (Transform t in g.transform.children) Walk(t.gameObject); }
                Walk(root);
                foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) Disable(c);
                foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) if (c.awoken) Magic.Call(c, "OnDestroy");
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components) Forget(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                root.transform.parent?.children.Remove(root.transform);
            }
            else if (o is Component c)
            {
                // Unity reports an error when asked to destroy a Transform, but this stub returns
                // without any message.
                if (c is Transform) return;  // a Transform goes with its GameObject only
                Disable(c);
                if (c.awoken) Magic.Call(c, "OnDestroy");
                Forget(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb) { StopCoroutines(co => co.owner == mb); invokes.RemoveAll(i => i.owner == mb); }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine is null) return null;
            if (!owner.gameObject.Live)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.Where(which).ToArray()) { co.done = true; co.stack.Clear(); }
        }

        static bool Ready(Coroutine co) => co.wait switch
        {
            WaitForSeconds _ => Time.timeAsDouble >= co.until && Time.frameCount > co.frame,
            CustomYieldInstruction y => !y.keepWaiting,
            AsyncOperation op => op.isDone,
            Coroutine c => c.done,
            _ => Time.frameCount > co.frame,
        };

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested, at once.
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    // A coroutine waiting on this one resumes at once, as in Unity.
                    co.done = true;
                    foreach (Coroutine waiting in coroutines.Where(c => !c.done && c.wait == co).ToArray()) Step(waiting);
                    break;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; break; }
                if (co.done) break;
                if (!moved) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.frame = Time.frameCount;
                if (y is WaitForSeconds w) co.until = Time.timeAsDouble + w.seconds;
                return;
            }
            co.stack.Clear();
        }

        // ---- scenes and prefabs ----

        // A load takes effect at the next frame; Single destroys every object but DontDestroyOnLoad ones.
        static void LoadNow(string name, LoadSceneMode mode)
        {
            if (!scenes.TryGetValue(name, out var scene))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Roots()) if (go.sceneName != DontDestroyScene) DestroyNow(go);
                loadedScenes.Clear();
                activeScene = name;
            }
            if (activeScene == "") activeScene = name;
            loadedScenes.Add(name);
            string previous = buildingScene;
            buildingScene = name;
            holdLifecycle++;
            try { scene.build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { holdLifecycle--; buildingScene = previous; }
            if (holdLifecycle == 0) foreach (GameObject go in Roots()) if (go.activeFlag) Activate(go);
        }

        internal static bool UnloadScene(string name)
        {
            // Here even the last loaded scene can be unloaded, which leaves activeScene empty;
            // Unity instead refuses to unload the last loaded scene and reports an error.
            if (!loadedScenes.Remove(name)) return false;
            foreach (GameObject go in Roots()) if (go.sceneName == name) DestroyNow(go);
            if (activeScene == name) activeScene = loadedScenes.FirstOrDefault() ?? "";
            return true;
        }

        internal static string[] BundleScenes(string bundleName) =>
            scenes.Where(s => s.Value.bundle is not null && (string.Equals(s.Value.bundle, bundleName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s.Value.bundle, Path.GetFileNameWithoutExtension(bundleName), StringComparison.OrdinalIgnoreCase)))
                .Select(s => "Assets/" + s.Key + ".unity").ToArray();

        internal static GameObject Prefab(string path)
        {
            if (path is null) return null;
            if (prefabs.TryGetValue(path, out var go) && go) return go;
            if (!prefabBuilders.TryGetValue(path, out var build)) return null;
            buildingAsset++;
            try { go = build(); }
            finally { buildingAsset--; }
            if (go is not null) go.Root.asset = true;
            return prefabs[path] = go;
        }
    }
}
