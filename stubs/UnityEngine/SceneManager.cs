// Stand-in for the Unity engine: scene loading. Scenes are built by the builders registered with
// EngineHost.RegisterScene; a load takes effect at the next frame.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            EngineHost.pendingLoads.Add((sceneName, mode, op));
            return op;
        }

        // Destroys the objects built in that scene at once, as the synchronous UnloadScene does.
        public static bool UnloadScene(string sceneName) => EngineHost.UnloadScene(sceneName);
    }
}
