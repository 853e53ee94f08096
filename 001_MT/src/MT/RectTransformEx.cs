/*
 * Extension helpers that convert between a RectTransform's local rect corners, world space and
 * normalized rect coordinates. Corners come from the rect, which is relative to the pivot, and
 * pass through the transform's matrices.
 */
using UnityEngine;

namespace MT
{
    public static class RectTransformEx
    {
        public static Vector3 GetWorldCornerMin(this RectTransform rectTr)
        {
            var localPos = rectTr.GetLocalCornerMin();
            var worldPos = rectTr.transform.localToWorldMatrix.MultiplyPoint(localPos);
            return worldPos;
        }

        public static Vector3 GetWorldCornerMax(this RectTransform rectTr)
        {
            var localPos = rectTr.GetLocalCornerMax();
            var worldPos = rectTr.transform.localToWorldMatrix.MultiplyPoint(localPos);
            return worldPos;
        }

        public static Vector3 GetLocalCornerMin(this RectTransform rectTr)
        {
            // rect.x and rect.y are the lower-left corner relative to the pivot; z is 0.
            return new Vector3(rectTr.rect.x, rectTr.rect.y);
        }

        public static Vector3 GetLocalCornerMax(this RectTransform rectTr)
        {
            return new Vector3(rectTr.rect.xMax, rectTr.rect.yMax);
        }

        public static Vector2 WorldPositionToPoint(this RectTransform rectTr, Vector3 worldPos)
        {
            // Only x and y of the local position are used afterward, so depth is dropped.
            var localPos = rectTr.transform.worldToLocalMatrix.MultiplyPoint(worldPos);
            return rectTr.LocalPositionToPoint(localPos);
        }

        public static Vector2 LocalPositionToPoint(this RectTransform rectTr, Vector3 localPos)
        {
            var t = new Vector2();
            // Each axis is passed to Number.Proportion with the rect's min and max edges and the
            // range 0 to 1.
            t.x = Melvezo.Number.Proportion(rectTr.rect.x, localPos.x, rectTr.rect.xMax, 0, 1);
            t.y = Melvezo.Number.Proportion(rectTr.rect.y, localPos.y, rectTr.rect.yMax, 0, 1);
            return t;
        }
    }
}
