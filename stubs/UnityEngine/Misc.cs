// Stand-in for the Unity engine: inspector attributes, the Android Java bridge (a device API: plain
// answers), the MotionBlur image effect and the namespaces the scripts import but use nothing of.
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    // No Java runtime here: calls returning an object give a new AndroidJavaObject, strings come back
    // empty and other values as their defaults; a call returning nothing is written to the log.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => Answer<T>();
        public void Call(string methodName, params object[] args) => Debug.Log("Android: " + methodName + "(" + string.Join(", ", args) + ")");
        public T GetStatic<T>(string fieldName) => Answer<T>();
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>();
        public void Dispose() { }

        static T Answer<T>() =>
            typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object")
            : typeof(T) == typeof(string) ? (T)(object)"" : default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    // An image effect: nothing is rendered.
    public class MotionBlur : UnityEngine.MonoBehaviour { }
}

namespace UnityEngine.UI { internal static class NamespaceMarker { } }
namespace UnityEngine.Events { internal static class NamespaceMarker { } }
namespace UnityEngine.Analytics { internal static class NamespaceMarker { } }
namespace UnityEngine.SocialPlatforms.GameCenter { internal static class NamespaceMarker { } }
