// Stand-in for UnityEngine.SceneManagement: a load rebuilds the scene through the builder the host
// registered for its name, at the end of the frame (engine.md rule 16).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = EngineHost.ActiveScene };

        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
    }
}
