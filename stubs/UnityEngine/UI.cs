// Stand-in for the Unity engine's UI and scene management (not the engine): a Text prints its line as it
// is set, which stands for the screen.
using System;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        private string value;

        public string text
        {
            get { return value; }
            set
            {
                this.value = value;
                Console.WriteLine(name + ": " + value);
            }
        }
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class InputField : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Engine.RequestScene(sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.RequestScene(sceneName); }

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Engine.activeScene };
        }
    }
}

namespace UnityEngine.Profiling
{
}
