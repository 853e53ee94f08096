/*
 * Attaches an arbitrary object to a GameObject through a TagComponent. SetTag adds the component
 * on first use and overwrites any existing tag. GetTag returns null both when there is no
 * component and when the stored tag is null. The GameObject overloads forward to the Transform
 * ones.
 */
using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// Stores a tag of an application.
    /// </summary>
    [AddComponentMenu("SUF/View/TagComponent")]
    public class TagComponent : MonoBehaviour
    {
        /// <summary>
        /// tag info.
        /// </summary>
        public object Tag;

        // utility.
        public static void SetTag(GameObject gameObj, object tag)
        {
            SetTag(gameObj.transform, tag);
        }

        // utility.
        public static void SetTag(Transform tr, object tag)
        {
            var compo = tr.GetComponent<TagComponent>();
            // The component is added only when absent, so repeated calls reuse the same one.
            if(compo == null)
                compo = tr.gameObject.AddComponent<TagComponent>();

            compo.Tag = tag;
        }

        // utility.
        public static object GetTag(GameObject gameObj)
        {
            return GetTag(gameObj.transform);
        }

        // utility.
        public static object GetTag(Transform tr)
        {
            var compo = tr.GetComponent<TagComponent>();
            if(compo == null)
                return null;

            return compo.Tag;
        }
    }
}
