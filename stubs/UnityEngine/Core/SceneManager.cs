// Stand-in for UnityEngine.SceneManagement: one scene (the boot scene the host builds) and no scenes to load.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        public int rootCount => m_Handle != 0 ? Roots().Count : 0;

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (m_Handle != 0)
                rootGameObjects.AddRange(Roots());
        }

        // DontDestroyOnLoad objects live in a scene of their own, as in Unity.
        static List<GameObject> Roots() => GameObject.s_All.FindAll(go => !go.m_Destroyed && !go.m_DontDestroyOnLoad && go.transform.parent == null);

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        static readonly Scene s_Boot = new Scene { m_Handle = 1 };

        public static int sceneCount => 1;

        public static Scene GetActiveScene() => s_Boot;

        public static Scene GetSceneAt(int index)
        {
            if (index != 0)
                throw new ArgumentException("Invalid scene index " + index);
            return s_Boot;
        }

        /// <summary>
        /// Every scene name is treated as missing from the build, so this only logs Unity's error.
        /// Unity would load a scene that is in the build settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { NotInBuild(sceneName); }

        // The scene is not in the build: Unity logs an error and returns null.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            NotInBuild(sceneName);
            return null;
        }

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            // Only the same-scene case is reported; no objects move between scenes as they would
            // in Unity.
            if (sourceScene == destinationScene)
                Debug.LogError("MergeScenes: the source and destination scenes are the same.");
        }

        static void NotInBuild(string sceneName)
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        }
    }
}
