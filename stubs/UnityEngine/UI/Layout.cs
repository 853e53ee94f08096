// Stand-in for the UnityEngine.UI layout system: no layout pass runs headless; rebuild requests do nothing and preferred sizes come from Text.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController { }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect)
        {
            var text = rect.GetComponent<Text>();
            return text == null ? 0f : text.preferredWidth;
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            var text = rect.GetComponent<Text>();
            return text == null ? 0f : text.preferredHeight;
        }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }
}
