// Stand-in for UnityEngine.SceneManagement: scenes are the ones the player registered with the
// stand-in engine; a load happens at the end of the frame, as in Unity.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => !string.IsNullOrEmpty(name);
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestSceneAsync(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.currentScene };
    }
}
