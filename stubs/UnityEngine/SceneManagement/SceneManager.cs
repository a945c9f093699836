// Stand-in for Unity's SceneManager and Scene: scenes are built in code by builders the host registers per build
// index (Engine.RegisterScene); LoadScene takes effect at the end of the current frame.
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int m_Handle;
        private readonly int m_BuildIndex;
        private readonly string m_Name;

        internal Scene(int handle, int buildIndex, string name)
        {
            m_Handle = handle;
            m_BuildIndex = buildIndex;
            m_Name = name;
        }

        public int buildIndex { get { return m_BuildIndex; } }
        public string name { get { return m_Name; } }
        internal int handle { get { return m_Handle; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static void LoadScene(int sceneBuildIndex) { Runtime.RequestSceneLoad(sceneBuildIndex); }

        public static Scene GetActiveScene() { return Runtime.ActiveScene.ToScene(); }

        internal static void RaiseActiveSceneChanged(Scene previous, Scene next)
        {
            UnityAction<Scene, Scene> handler = activeSceneChanged;
            if (handler == null) return;
            try { handler(previous, next); }
            catch (System.Exception e) { Debug.LogExceptionInternal(e); }
        }

        internal static void ClearEvents() { activeSceneChanged = null; }
    }
}
