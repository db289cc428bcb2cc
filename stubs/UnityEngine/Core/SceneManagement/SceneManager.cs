// Stands in for the Unity engine: UnityEngine.SceneManagement; this host has one scene and no scene files, so loading a scene clears the old one.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return true; } }
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { name = "", buildIndex = 0 };

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load(new Scene { name = sceneBuildIndex.ToString(), buildIndex = sceneBuildIndex }, mode); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(new Scene { name = sceneName, buildIndex = -1 }, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { LoadScene(sceneName); return new AsyncOperation(); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { LoadScene(sceneBuildIndex); return new AsyncOperation(); }

        // Only the active scene is loaded; unloading it clears it.
        public static bool UnloadScene(string sceneName)
        {
            if (sceneName != s_Active.name) return false;
            EngineHost.ClearScene();
            return true;
        }

        static void Load(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                s_Active = scene;
                EngineHost.ClearScene();
                EngineHost.LevelLoaded(scene.buildIndex);
            }
        }
    }
}
