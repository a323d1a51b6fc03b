// Stand-in for the Unity engine: finds and calls script methods by name (Awake, Update, SendMessage,
// Invoke, coroutines by name), as the engine does by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Magic
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The most-derived declaration with that name and parameter count, on script types only.
        internal static MethodInfo Find(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (cache.TryGetValue(key, out var found)) return found;
            for (Type t = type; t is not null && t.Assembly != typeof(Magic).Assembly && found is null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                    if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) { found = m; break; }
            return cache[key] = found;
        }

        internal static void Call(Component c, string name, params object[] args)
        {
            MethodInfo m = Find(c.GetType(), name, args.Length);
            if (m is not null) Invoke(c, m, args.Length > 0 ? args[0] : null);
        }

        // Calls with the argument when the method takes one; an exception is logged, as Unity does.
        internal static object Invoke(object target, MethodInfo m, object arg)
        {
            try
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) return m.Invoke(target, null);
                if (arg is null && ps[0].ParameterType.IsValueType) arg = Activator.CreateInstance(ps[0].ParameterType);
                return m.Invoke(target, new[] { arg });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }
    }
}
