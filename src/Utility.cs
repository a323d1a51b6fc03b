using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Small shared helpers: null-safe callbacks, child lookup by name and the text-to-bytes form of
/// the local saga save.
/// </summary>
public static class Utility
{
    public static void SafeInvoke(Action action)
    {
        if (action != null) action();
    }

    public static void SafeInvoke<T>(Action<T> action, T arg)
    {
        if (action != null) action(arg);
    }

    public static void SafeInvoke<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        if (action != null) action(arg1, arg2);
    }

    public static void SafeInvoke<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
    {
        if (action != null) action(arg1, arg2, arg3);
    }

    /// <summary>
    /// Depth-first search of every descendant for the first one with the name; null if none.
    /// </summary>
    public static Transform FindChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }

            Transform found = FindChild(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// The saga save's byte form of a text. No cipher is applied here: the key is kept for the
    /// callers' form only.
    /// </summary>
    public static byte[] EncryptTextToMemory(string text, byte[] key)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    public static string DecryptTextFromMemory(byte[] data, byte[] key)
    {
        return Encoding.UTF8.GetString(data);
    }
};
