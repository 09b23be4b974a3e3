// Stand-in for UnityEngine.SceneManagement: the active scene is the one the host names.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.SceneName };
        }
    }
}
