// Stand-in for the Unity engine: scenes by name, built by the builders that the host registered. Not Unity's code.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The loaded scene's objects go at the end of the frame, and the named scene is built.
        public static void LoadScene(string sceneName) => Host.sceneToLoad = sceneName;
    }
}
