// Stand-in for UnityEngine.Canvas and CanvasGroup: hold sorting, scale and alpha set on them; nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null)
                        root = c;
                }
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}
