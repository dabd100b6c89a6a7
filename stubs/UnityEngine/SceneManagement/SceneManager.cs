// Stand-in for the engine (UnityEngine.SceneManagement): scenes load at the end of the frame from the builders
// that the host registered.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly string m_Name;
        readonly int m_BuildIndex;

        internal Scene(string name, int buildIndex) { m_Name = name; m_BuildIndex = buildIndex; }

        public string name { get { return m_Name; } }
        public int buildIndex { get { return m_BuildIndex; } }
        /// <summary>
        /// Any named scene counts as loaded here; Unity reports its real load state.
        /// </summary>
        public bool isLoaded { get { return m_Name != null; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return Engine.activeScene; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestSceneLoad(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(Engine.SceneName(sceneBuildIndex) ?? "#" + sceneBuildIndex); }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null) handler(scene, mode);
        }

        internal static void ResetEvents() { sceneLoaded = null; }
    }
}
