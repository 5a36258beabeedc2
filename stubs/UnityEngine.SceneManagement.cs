// Stand-in for UnityEngine.SceneManagement: scenes are the ones the player registered with the
// stand-in engine; a load happens at the end of the frame, as in Unity.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestSceneAsync(sceneName);
    }
}
