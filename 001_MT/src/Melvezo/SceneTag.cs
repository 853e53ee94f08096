using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Melvezo
{
    /// <summary>
    /// adds a tag to a scene.
    /// it's useful if there are several scenes having the same name - in editor mode.
    /// </summary>
    public class SceneTag : MonoBehaviour
    {
        private const string OBJ_NAME = "#SceneTag#";

        /// <summary>
        /// adds a tag.
        /// </summary>
        public static bool Add(string tag)
        {
            var compo = GetSceneTagComponent();
            return compo.tags.Add(tag);
        }

        /// <summary>
        /// removes a tag.
        /// </summary>
        public static bool Remove(string tag)
        {
            var compo = GetSceneTagComponent();
            return compo.tags.Remove(tag);
        }

        /// <summary>
        /// checks whether the scene has the given tag or not.
        /// </summary>
        public static bool Contains(string tag)
        {
            var compo = GetSceneTagComponent();
            return compo.tags.Contains(tag);
        }

        static SceneTag GetSceneTagComponent()
        {
            gameObjBuffer.Clear();
            SceneManager.GetActiveScene().GetRootGameObjects(gameObjBuffer);
            foreach(var gameObj in gameObjBuffer)
                if(gameObj.name == OBJ_NAME)
                    return gameObj.GetComponent<SceneTag>();

            var attatchObj = new GameObject(OBJ_NAME);
#if !UNITY_EDITOR
            attatchObj.hideFlags = HideFlags.HideAndDontSave;  // 보이지 않게 한다.
#endif
            return attatchObj.AddComponent<SceneTag>();
        }

        //////////////////////////////////////////////////////////////////////////
        //

        HashSet<string> tags = new HashSet<string>();

        // reduces speed but removes GC.Alloc().
        static List<GameObject> gameObjBuffer = new List<GameObject>();
    }
}
