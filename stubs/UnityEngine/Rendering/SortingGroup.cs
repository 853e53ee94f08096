// Stand-in for UnityEngine.Rendering.SortingGroup: holds the sorting order set on it; nothing is drawn.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}
