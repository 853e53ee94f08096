/*
 * Keeps only one child active: the child named after the current I18N code, or the first child
 * when none matches. It reselects on enable and on every call to GetSelectedGameObject, and
 * returns null when there are no children.
 */
using UnityEngine;
using MT.Model;

namespace MT
{
    /// <summary>
    /// 언어 코드(LangCode) 이름을 가진 자식 중 현재 언어의 것만 켠다. 맞는 것이 없으면 첫 자식.
    /// </summary>
    public class UILocalizeSelector : MonoBehaviour
    {
        private void OnEnable()
        {
            Select();
        }

        public GameObject GetSelectedGameObject()
        {
            return Select();
        }

        private GameObject Select()
        {
            var code = I18N.Code.ToString();
            Transform selected = null;
            foreach (Transform child in transform)
            {
                // The loop does not stop at a match, so when names repeat the last matching child
                // wins.
                if (child.name == code)
                    selected = child;
            }

            if (selected == null && 0 < transform.childCount)
                selected = transform.GetChild(0);

            foreach (Transform child in transform)
                child.gameObject.SetActive(child == selected);

            return selected != null ? selected.gameObject : null;
        }
    }
}
