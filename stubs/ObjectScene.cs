// Stand-in for the Unity engine API (not the engine): the one scene (Scene, SceneManager) that holds every GameObject except prefab assets.

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public string name => m_Handle != 0 ? SceneManager.ActiveSceneName : null;
        public bool IsValid() => m_Handle != 0;

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        /// <summary>Stand-in's own: the name the active scene reports.</summary>
        public static string ActiveSceneName = "SampleScene";
        public static Scene GetActiveScene() => new Scene(1);
    }
}
