// Stand-in for Unity: SceneManager. Scenes are not written: loading one unloads every object not
// marked DontDestroyOnLoad and makes its name the active scene (at the end of the frame when
// called from the game's own frame, at once otherwise).
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (World.InFrame) World.PendingScene = sceneName;
            else World.LoadScene(sceneName);
        }

        public static Scene GetActiveScene() => new Scene { name = World.ActiveScene };
    }
}
