/*
 * Draws a mesh straight into a RenderTexture with immediate-mode GL, framing the given bounds to
 * fit the texture's aspect ratio. The short overload checks its arguments and fills in a
 * transparent clear color and the renderer's bounds.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace MT
{
    public static class RenderTextureHelper
    {
        public static void RenderNow(RenderTexture rt, MeshFilter meshFilter, MeshRenderer meshRenderer)
        {
            if (rt == null || meshFilter == null || meshRenderer == null)
            {
                Debug.LogErrorFormat("Some parameter is null. {0} {1} {2}", rt, meshFilter, meshRenderer);
                return;
            }
            RenderNow(rt, meshFilter, meshRenderer, Color.clear, meshRenderer.bounds);
        }

        public static void RenderNow(RenderTexture rt, MeshFilter meshFilter, MeshRenderer meshRenderer, Color clearColor, Bounds bounds)
        {
            Graphics.SetRenderTarget(rt);
            GL.Clear(true, true, clearColor);
            // Paired with PopMatrix at the end, so the pixel matrix set below does not outlast
            // this call.
            GL.PushMatrix();

            var textureAspect = 1.0f * rt.width / rt.height;
            var meshAspect = bounds.size.x / bounds.size.y;

            var pixvalue = new UnityEngine.Vector2();

            // The half-extents cover the bounds on the tighter axis and widen the other axis to
            // match the texture. Example: a 256x128 texture (aspect 2) with 4x4 bounds gives a
            // half-height of 2 and a half-width of 4.
            if (textureAspect > meshAspect)
            {
                pixvalue.y = bounds.size.y / 2.0f;
                pixvalue.x = pixvalue.y * textureAspect;
            }
            else
            {
                pixvalue.x = bounds.size.x / 2.0f;
                pixvalue.y = pixvalue.x / textureAspect;
            }

            GL.LoadPixelMatrix(bounds.center.x - pixvalue.x, bounds.center.x + pixvalue.x, bounds.center.y - pixvalue.y, bounds.center.y + pixvalue.y);

            var camera = UnityEngine.Camera.current;
            // Uses the current camera's position and rotation when a camera is rendering, and
            // identity otherwise.
            var view = camera ? Matrix4x4.TRS(camera.transform.position, camera.transform.rotation, Vector3.one) : Matrix4x4.identity;

            var m = meshFilter.sharedMesh;
            var materials = meshRenderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                var material = materials[i];
                for (int j = 0; j < material.passCount; j++)
                {
                    // Passes that fail SetPass are skipped; submesh i is drawn with material i.
                    if (!material.SetPass(j))
                        continue;
                    Graphics.DrawMeshNow(m, (view * meshFilter.transform.localToWorldMatrix), i);
                }
            }
            GL.PopMatrix();
        }
    }
}
