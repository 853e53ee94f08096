/*
 * Draws a red wire rectangle in the editor at the RectTransform's position, using its rect size.
 * The component lookup is cached on the first gizmo draw.
 */
using UnityEngine;

namespace MT {
public class ScreenBorderGizmo : MonoBehaviour {
RectTransform rectTr;
readonly Color rectColor = Color.red;

private void OnDrawGizmos() {
  rectTr = rectTr ?? gameObject.GetComponent<RectTransform>();
  DrawRect();
}

private void DrawRect() {
  Gizmos.color = rectColor;
  var center = rectTr.position;
  var size = new Vector3(rectTr.rect.width, rectTr.rect.height, 0f);
  Gizmos.DrawWireCube(center, size);
}
}
} // namespace MT
