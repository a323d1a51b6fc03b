// Stand-in for the Unity engine: the base of every engine object (names, null semantics of destroyed
// objects, Instantiate, Destroy, DontDestroyOnLoad, FindObjectOfType).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = ++lastId;
        string objName = "";
        internal bool destroyed;

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        // A destroyed object compares equal to null and converts to false, as in Unity.
        static bool Dead(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && Dead(this);
        public override int GetHashCode() => id;

        public static Object Instantiate(Object original) => Clone(original, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, (position, rotation));

        // A GameObject (or a component's GameObject) is cloned with its children and components; the
        // components' serialized fields are copied, references into the copied hierarchy pointing to
        // the copies. The clone then runs its lifecycle. Other objects (assets) are copied shallowly.
        static Object Clone(Object original, (Vector3 pos, Quaternion rot)? pose)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.id = ++lastId;
                copy.name = original.name + "(Clone)";
                copy.AfterClone();
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CloneTree(src, null, map, pairs);
            root.name = src.name + "(Clone)";
            root.transform.localPosition = pose?.pos ?? src.transform.position;
            root.transform.localRotation = pose?.rot ?? src.transform.rotation;
            foreach (var (from, to) in pairs) Serialization.Copy(from, to, map);
            EngineHost.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, parent) { activeFlag = src.activeSelf, layer = src.layer, tag = src.tag };
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[src] = go; map[st] = t;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy = c.GetType().Assembly == typeof(Object).Assembly ? (Component)c.MemberwiseClone() : (Component)Activator.CreateInstance(c.GetType(), true);
                copy.ResetState(go);
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in st.children) CloneTree(child.gameObject, t, map, pairs);
            return go;
        }

        // Fixes up the copy of an engine asset or component made by MemberwiseClone.
        internal virtual void AfterClone() { }
        internal void NewIdentity() { id = ++lastId; destroyed = false; }

        public static void Destroy(Object obj)
        {
            if (!Dead(obj) && !EngineHost.pendingDestroy.Contains(obj)) EngineHost.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unlike Unity, which warns and does nothing when the target is not a root object,
            // this stub keeps a child's whole hierarchy across loads by moving its root to the
            // kept scene.
            if (go is not null) go.transform.root.gameObject.sceneName = EngineHost.DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Found(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Found(typeof(T)).Cast<T>().ToArray();

        // Components (or GameObjects) of active objects in the loaded scenes, not assets.
        static IEnumerable<Object> Found(Type type)
        {
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (!go.activeInHierarchy || !go.InWorld) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }
    }
}
