// Stand-in for the Unity engine: GameObject, the holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool asset;        // a root built by a prefab builder: no lifecycle until cloned
        internal string sceneName;  // the scene a root object was built in

        public Transform transform { get; }
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag that is not defined in the
        /// project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }

        internal GameObject(string name, Transform parent)
        {
            this.name = name;
            asset = EngineHost.buildingAsset > 0;
            sceneName = EngineHost.CurrentScene;
            transform = new Transform();
            transform.ResetState(this);
            components.Add(transform);
            EngineHost.objects.Add(this);
            if (parent is not null) transform.SetParent(parent, false);
        }

        public GameObject gameObject => this;
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => activeFlag && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal GameObject Root => transform.root.gameObject;
        internal bool InWorld => !destroyed && !Root.asset;
        internal bool Live => activeInHierarchy && InWorld;   // receives lifecycle calls
        internal string Scene => Root.sceneName;

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = Live;
            activeFlag = value;
            EngineHost.LiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.ResetState(this);
            components.Add(c);
            // Placeholders are made first, then the lifecycle runs, as after a scene's deserialization.
            int children = transform.childCount;
            EngineHost.holdLifecycle++;
            try { Serialization.Fill(c); }
            finally { EngineHost.holdLifecycle--; }
            if (Live)
            {
                EngineHost.Enable(c);
                foreach (Transform child in transform.children.Skip(children).ToArray()) EngineHost.Activate(child.gameObject);
            }
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(this, includeInactive, result);
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components) if (c is T t && !c.destroyed) result.Add(t);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is T found) return found;
            return default;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        // Calls the method on every script of this object (not when it is inactive), as in Unity.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                {
                    MethodInfo m = Magic.Find(mb.GetType(), methodName, value is null ? 0 : 1) ?? Magic.Find(mb.GetType(), methodName, value is null ? 1 : 0);
                    if (m is null || mb.destroyed) continue;
                    received = true;
                    Magic.Invoke(mb, m, value);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        // An object name, or a path "a/b" from a root object; active objects only.
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (!go.InWorld || !go.activeInHierarchy) continue;
                if (parts.Length == 1 ? go.name == name : go.transform.parent is null && go.name == parts[0])
                {
                    Transform t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t is not null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub (or the first matching object), unlike
        /// Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag) => EngineHost.objects.FirstOrDefault(go => go.tag == tag && go.InWorld && go.activeInHierarchy);
    }
}
