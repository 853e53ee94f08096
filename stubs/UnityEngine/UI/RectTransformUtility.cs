// Stand-in for UnityEngine.RectTransformUtility: screen/world/rectangle conversions over the stand-in's cameras and RectTransforms.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            // Unlike Unity, which casts a ray from the screen point onto the rect's plane, this
            // stub takes the world point at depth zero, so tilted or offset rects can give other
            // results.
            var world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(screenPoint);
            var local = rect.InverseTransformPoint(world);
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }

        // Bounds of child and the RectTransforms under it, in root's local space.
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0)
                return new Bounds(Vector3.zero, Vector3.zero);
            var corners = new Vector3[4];
            var toRoot = root.worldToLocalMatrix;
            var bounds = new Bounds(toRoot.MultiplyPoint3x4(rects[0].position), Vector3.zero);
            foreach (var r in rects)
            {
                r.GetWorldCorners(corners);
                foreach (var c in corners)
                    bounds.Encapsulate(toRoot.MultiplyPoint3x4(c));
            }
            return bounds;
        }
    }
}
