// Stand-in for the Unity engine: the serializer's rules. Which fields Unity serializes, the blank
// values a new component's unset serialized fields get (as a scene would give them), the copy made by
// Instantiate, and blank assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        const int MaxComponentDepth = 6, MaxNesting = 7;
        static int componentDepth;
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        // Public or [SerializeField] instance fields of serializable types, not [NonSerialized] or
        // readonly, declared outside the engine stand-in.
        internal static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t is not null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType, true))
                        list.Add(f);
            return fields[type] = list.ToArray();
        }

        static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            Type element = ElementType(t);
            if (element is not null) return allowCollection && IsSerializable(element, false);
            return IsPlain(t);
        }

        // A [Serializable] class or struct of the game or a plug-in.
        static bool IsPlain(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
            && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");

        static Type ElementType(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        // Gives a new component's unset serialized fields blank values.
        internal static void Fill(Component c)
        {
            componentDepth++;
            try { FillObject(c, c.transform, 0); }
            finally { componentDepth--; }
        }

        static void FillObject(object target, Transform owner, int nesting)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (f.GetValue(target) is not null) continue;
                object blank = Blank(f.FieldType, f.Name, owner, nesting);
                if (blank is not null) f.SetValue(target, blank);
            }
        }

        // GameObject: a child object; a concrete component type: a child object carrying it; an asset
        // type: a blank asset; an array or List: empty; a string: ""; a [Serializable] class: a new one.
        static object Blank(Type t, string name, Transform owner, int nesting)
        {
            if (t == typeof(string)) return "";
            if (t == typeof(GameObject)) return new GameObject(name, owner);
            if (t == typeof(Transform)) return new GameObject(name, owner).transform;
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (!Addable(t) || componentDepth >= MaxComponentDepth) return null;
                Component c = new GameObject(name, owner).AddComponent(t);
                if (c is Animation a) a.AddClip(a.clip = new AnimationClip { name = name }, name);  // a scene's animation has its clip
                return c;
            }
            if (typeof(Object).IsAssignableFrom(t)) return BlankAsset(t, name);
            Type element = ElementType(t);
            if (element is not null) return t.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(t);
            if (IsPlain(t) && !t.IsValueType && nesting < MaxNesting)
            {
                object o = New(t);
                if (o is not null) FillObject(o, owner, nesting + 1);
                return o;
            }
            return null;
        }

        static bool Addable(Type t) => !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return null; }
        }

        // A blank asset of the type asked (a GameObject or component type gives a prefab-like asset).
        internal static Object BlankAsset(Type t, string name)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                EngineHost.buildingAsset++;
                try
                {
                    var go = new GameObject(name);
                    if (t == typeof(GameObject)) return go;
                    if (t == typeof(Transform)) return go.transform;
                    return Addable(t) ? go.AddComponent(t) : null;
                }
                finally { EngineHost.buildingAsset--; }
            }
            if (t.IsAbstract || t == typeof(Object)) return null;
            var asset = (Object)Activator.CreateInstance(t, true);
            asset.name = name;
            return asset;
        }

        // Instantiate's copy of a component: serialized fields, references into the cloned hierarchy
        // pointing to the clones, containers and [Serializable] classes copied.
        internal static void Copy(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
            CopyFields(from, to, map, 0);
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int nesting)
        {
            foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, nesting));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int nesting)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var clone) ? clone : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map, nesting), i);
                    return array;
                case IList list when ElementType(v.GetType()) is not null:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map, nesting));
                    return copy;
            }
            Type t = v.GetType();
            if (!IsPlain(t) || t.IsValueType || nesting >= MaxNesting) return v;
            object plain = New(t);
            if (plain is null) return v;
            CopyFields(v, plain, map, nesting + 1);
            return plain;
        }
    }
}
