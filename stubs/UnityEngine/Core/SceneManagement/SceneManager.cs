// Stands in for the Unity engine: UnityEngine.SceneManagement; this host has one scene and no scene files, so loading a scene
// clears the old one (at the end of the frame, as Unity loads it for the next frame).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        internal int buildIndex { get; set; }
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { name = "", buildIndex = 0 };

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(int sceneBuildIndex) { Load(new Scene { name = sceneBuildIndex.ToString(), buildIndex = sceneBuildIndex }); }

        public static void LoadScene(string sceneName) { Load(new Scene { name = sceneName, buildIndex = -1 }); }

        // Only the active scene is loaded; unloading it clears it.
        public static bool UnloadScene(string sceneName)
        {
            if (sceneName != s_Active.name) return false;
            EngineHost.ClearScene();
            return true;
        }

        static void Load(Scene scene)
        {
            s_Active = scene;
            EngineHost.s_PendingLevel = scene.buildIndex;
        }
    }
}
