/*
 * Draws a blue wire rectangle centred on this object, sized to the main camera's orthographic
 * view: height is twice orthographicSize and width is height times aspect.
 */
using UnityEngine;

namespace MT
{
    public class CameraGizmo : MonoBehaviour
    {
        readonly Color cubeColor = Color.blue;

        void OnDrawGizmos()
        {
            DrawCameraBox();
        }

        void DrawCameraBox()
        {
            Gizmos.color = cubeColor;
            var height = Camera.main.orthographicSize * 2f;
            var position = transform.position;
            var size = new Vector3(height * Camera.main.aspect, height, 0f);
            Gizmos.DrawWireCube(position, size);
        }
    }
}
