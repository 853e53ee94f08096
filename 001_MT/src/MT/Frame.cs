/*
 * Builds three meshes from a region-specific background texture. The frame mesh is a ring between
 * an enlarged canvas bound and the playable area, and its inner edge fades to transparent with
 * rounded corners. The plate mesh fills the playable area. The cover mesh spans the whole frame,
 * and its alpha is set through CoverAlpha. OnSetup loads the texture, gives all three renderers
 * one Sprites/Default material and creates empty meshes. Each StageCameraController.Changed
 * message then rebuilds all three meshes through SetFramePixel and SetFrame. GetRect maps UI rect
 * transforms into coordinates relative to the 2D camera. AddVert derives every UV from the same
 * uvRect, so the three meshes sample the texture in one placement and line up. OnCleanup destroys
 * the meshes.
 */
using UnityEngine;
using UnityEngine.UI;

using MT.Model;
using Melvezo;

namespace MT
{
    public class Frame : ResettableEntity
    {
        [SceneObject("UIRoot/StageCanvas")]
        private RectTransform canvasTr;

        [SceneObject("UIRoot/StageCanvas/PlayableArea")]
        private RectTransform areaTr;

        [SceneObject("UIRoot/Camera")]
        private Camera uiCamera;

        [SceneObject("2DRoot/Camera")]
        private Camera camera2D;

        [GameObject("2DRoot/Camera", "Frame")]
        private MeshRenderer frameMeshRenderer;

        [GameObject("2DRoot/Camera", "Frame")]
        private MeshFilter frameMeshFilter;

        [GameObject("2DRoot/Camera", "Plate")]
        private MeshRenderer plateMeshRenderer;

        [GameObject("2DRoot/Camera", "Plate")]
        private MeshFilter plateMeshFilter;

        [GameObject("2DRoot/Camera", "Cover")]
        private MeshRenderer coverMeshRenderer;

        [GameObject("2DRoot/Camera", "Cover")]
        private MeshFilter coverMeshFilter;
        
        private const string BACKGROUND_IMAGE_FOLDER_PATH = "Stage/BackgroundFar/";
        private const string DEFAULT_BACKGROUND_IMAGE = "bg_far_02";
        /// <summary>
        /// Sets how many intermediate vertices AddCorner places along each rounded corner arc.
        /// </summary>
        private const int DENSITY = 10;
        private UIVertex vertexTemp;
        private Texture2D backgroundTextrue;
        private float coverAlpha = 0;

        public float CoverAlpha
        {
            get => coverAlpha;
            set
            {
                // Negative values are clamped to 0. A value of about 0 hides the cover renderer
                // instead of drawing it fully transparent.
                coverAlpha = Mathf.Max(value, 0);

                if (Mathf.Approximately(coverAlpha, 0))
                {
                    coverMeshRenderer.SetActive(false);
                }
                else
                {
                    // Reuses the shared block that still holds _MainTex from OnSetup, so setting
                    // _Color keeps the background texture on the cover.
                    propertyBlock.SetColor("_Color", Color.white.OverrideAlpha(coverAlpha));
                    coverMeshRenderer.SetPropertyBlock(propertyBlock);
                    coverMeshRenderer.SetActive(true);
                }
            }
        }

        private float textureAspectRatio;
        private Vector3[] cornersTemp = new Vector3[4];
        private MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        protected override bool OnSetup()
        {
            // All three renderers share one material. Their per-renderer differences come only
            // from the property block.
            Material sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            frameMeshRenderer.sharedMaterial = sharedMaterial;
            plateMeshRenderer.sharedMaterial = sharedMaterial;
            coverMeshRenderer.sharedMaterial = sharedMaterial;

            string tempRegionId = BasicStorage.GetLastVisitRegionId();
            // If no region was stored, a fixed default region id is used.
            string regionId = tempRegionId.IsNullOrEmpty() == false ? tempRegionId : "JamieHouse";
            string bgName = !GameDB.RegionTable[regionId].StageBgName.IsNullOrEmpty() ? GameDB.RegionTable[regionId].StageBgName : DEFAULT_BACKGROUND_IMAGE;
            // If the region's image cannot be loaded and Load returns null, the default background
            // is loaded instead.
            backgroundTextrue = Resources.Load<Texture2D>(BACKGROUND_IMAGE_FOLDER_PATH + bgName) ?? Resources.Load<Texture2D>("Stage/BackgroundFar/" + DEFAULT_BACKGROUND_IMAGE);
            // The width-to-height ratio later sizes uvRect in SetFrame; for example, a 2048×1024
            // texture gives 2.
            textureAspectRatio = (float)backgroundTextrue.width / backgroundTextrue.height;

            propertyBlock.Clear();
            propertyBlock.SetTexture("_MainTex", backgroundTextrue);
            frameMeshRenderer.SetPropertyBlock(propertyBlock);
            plateMeshRenderer.SetPropertyBlock(propertyBlock);
            coverMeshRenderer.SetPropertyBlock(propertyBlock);

            frameMeshRenderer.SetSortingOrder(StageSortingOrder.Frame);
            plateMeshRenderer.SetSortingOrder(StageSortingOrder.Plate);
            coverMeshRenderer.SetSortingOrder(StageSortingOrder.Cover);

            // Fresh meshes are created on every setup and destroyed in OnCleanup.
            frameMeshFilter.sharedMesh = new Mesh();
            plateMeshFilter.sharedMesh = new Mesh();
            coverMeshFilter.sharedMesh = new Mesh();
            // The cover starts hidden until something raises CoverAlpha.
            CoverAlpha = 0;

            return true;
        }

        protected override void OnCleanup()
        {
            UnityEngine.Object.Destroy(frameMeshFilter.sharedMesh);
            UnityEngine.Object.Destroy(plateMeshFilter.sharedMesh);
            UnityEngine.Object.Destroy(coverMeshFilter.sharedMesh);
        }

        [Handler]
        private void Handler(StageCameraController.Changed msg)
        {
            // The fade is fixed at 10 pixels on every side, which PixelToUnit turns into 0.1
            // units.
            SetFramePixel(msg.Margin, msg.Offset, new Vector4(10f, 10f, 10f, 10f), msg.AreaScale, msg.CanvasScale);
        }

        private void SetFramePixel(Vector4 margin, Vector2 offset, Vector4 fade, float areaScale, float canvasScale)
        {
            SetFrame(PixelToUnit(margin), offset, PixelToUnit(fade), areaScale, canvasScale);
        }

        private void SetFrame(Vector4 margin, Vector2 offset, Vector4 fade, float areaScale, float canvasScale)
        {
            // The area is first scaled about its centre. The margin then grows it, with x and y as
            // the left and bottom edges and z and w as the right and top edges. For example, a
            // 10×6 area at (-5,-3) with a margin of 0.5 on every side and an offset of (1,0)
            // becomes 11×7 at (-4.5,-3.5).
            Rect area = GetRect(areaTr);
            area = AlignCenter(area, area.width * areaScale, area.height * areaScale);
            area.position -= new Vector2(margin.x, margin.y);
            area.position += offset;
            area.size += new Vector2(margin.x + margin.z, margin.y + margin.w);

            Rect canvas = GetRect(canvasTr);
            canvas = AlignCenter(canvas, canvas.width * canvasScale, canvas.height * canvasScale);
            // The canvas grows by 1 unit on each side and always ends at least 0.1 beyond the
            // area, so the ring between the two bounds never turns inside out.
            canvas.xMin = Mathf.Min(canvas.xMin - 1f, area.xMin - 0.1f);
            canvas.xMax = Mathf.Max(canvas.xMax + 1f, area.xMax + 0.1f);
            canvas.yMin = Mathf.Min(canvas.yMin - 1f, area.yMin - 0.1f);
            canvas.yMax = Mathf.Max(canvas.yMax + 1f, area.yMax + 0.1f);

            // areaFade is the area inset by the fade widths. Vertices on it get alpha 0, so
            // opacity falls from 1 at the area edge to 0 at this inner rectangle.
            Rect areaFade = new Rect(area.position + new Vector2(fade.x, fade.y), area.size - new Vector2(fade.x + fade.z, fade.y + fade.z));
            RectF uvRect;
            float ratio = canvas.width / canvas.height;
            // uvRect is centred on the camera origin and sized to cover the canvas at the
            // texture's aspect ratio. With a 20×10 canvas (ratio 2) and a ratio-1.5 texture, it
            // becomes 20 by about 13.33, so the texture is cropped at the top and bottom rather
            // than stretched.
            if (ratio > textureAspectRatio) uvRect = RectF.FromCenterSize(0f, 0f, canvas.width, canvas.width / textureAspectRatio);
            else uvRect = RectF.FromCenterSize(0f, 0f, canvas.height * textureAspectRatio, canvas.height);


            // Vertices 0-3 are the outer bound, pushed 2 units wider and 1 unit taller than the
            // canvas. Vertices 4-7 are the area and 8-11 the fade rectangle. All three sets run
            // bottom-left, top-left, top-right, bottom-right, which the triangle indices below
            // depend on.
            using (VertexHelper vh = new VertexHelper())
            {
                //Outter
                AddVert(vh, canvas.xMin - 2f, canvas.yMin - 1f, Color.white, uvRect);
                AddVert(vh, canvas.xMin - 2f, canvas.yMax + 1f, Color.white, uvRect);
                AddVert(vh, canvas.xMax + 2f, canvas.yMax + 1f, Color.white, uvRect);
                AddVert(vh, canvas.xMax + 2f, canvas.yMin - 1f, Color.white, uvRect);

                //Inner
                AddVert(vh, area.xMin, area.yMin, Color.white, uvRect);
                AddVert(vh, area.xMin, area.yMax, Color.white, uvRect);
                AddVert(vh, area.xMax, area.yMax, Color.white, uvRect);
                AddVert(vh, area.xMax, area.yMin, Color.white, uvRect);

                AddVert(vh, areaFade.xMin, areaFade.yMin, Color.white.OverrideAlpha(0f), uvRect);
                AddVert(vh, areaFade.xMin, areaFade.yMax, Color.white.OverrideAlpha(0f), uvRect);
                AddVert(vh, areaFade.xMax, areaFade.yMax, Color.white.OverrideAlpha(0f), uvRect);
                AddVert(vh, areaFade.xMax, areaFade.yMin, Color.white.OverrideAlpha(0f), uvRect);

                //Corner
                AddVert(vh, area.xMin, areaFade.yMin, Color.white, uvRect);
                // Vertices 12-19 lie on the area edges at the fade rectangle's coordinates. They
                // close the straight fade bands and serve as the start and end points of the
                // corner arcs.
                AddVert(vh, area.xMin, areaFade.yMax, Color.white, uvRect);

                AddVert(vh, areaFade.xMin, area.yMax, Color.white, uvRect);
                AddVert(vh, areaFade.xMax, area.yMax, Color.white, uvRect);

                AddVert(vh, area.xMax, areaFade.yMax, Color.white, uvRect);
                AddVert(vh, area.xMax, areaFade.yMin, Color.white, uvRect);

                AddVert(vh, areaFade.xMax, area.yMin, Color.white, uvRect);
                AddVert(vh, areaFade.xMin, area.yMin, Color.white, uvRect);

                // These eight triangles form four solid quads between the outer bound and the
                // area: top, right, bottom and left.
                vh.AddTriangle(5, 1, 2);
                vh.AddTriangle(2, 6, 5);

                vh.AddTriangle(7, 6, 2);
                vh.AddTriangle(2, 3, 7);

                vh.AddTriangle(0, 4, 7);
                vh.AddTriangle(7, 3, 0);

                vh.AddTriangle(0, 1, 5);
                vh.AddTriangle(5, 4, 0);

                // These eight triangles are the straight fade bands along each side, running from
                // an opaque area edge to the transparent fade rectangle.
                vh.AddTriangle(9, 14, 15);
                vh.AddTriangle(15, 10, 9);

                vh.AddTriangle(11, 10, 16);
                vh.AddTriangle(16, 17, 11);

                vh.AddTriangle(19, 8, 11);
                vh.AddTriangle(11, 18, 19);

                vh.AddTriangle(12, 13, 9);
                vh.AddTriangle(9, 8, 12);

                // Each call rounds one corner. The first index is the transparent fade corner, the
                // second is the matching opaque area corner, and the last two are that corner's
                // edge points, listed clockwise.
                AddCorner(vh, 9, 5, 13, 14, uvRect);
                AddCorner(vh, 10, 6, 15, 16, uvRect);
                AddCorner(vh, 11, 7, 17, 18, uvRect);
                AddCorner(vh, 8, 4, 19, 12, uvRect);

                vh.FillMesh(frameMeshFilter.sharedMesh);
            }

            using (VertexHelper vh = new VertexHelper())
            {
                //Area
                AddVert(vh, area.xMin, area.yMin, Color.white, uvRect);
                // The plate uses the same uvRect as the frame, so its texture continues seamlessly
                // into the frame.
                AddVert(vh, area.xMin, area.yMax, Color.white, uvRect);
                AddVert(vh, area.xMax, area.yMax, Color.white, uvRect);
                AddVert(vh, area.xMax, area.yMin, Color.white, uvRect);

                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);

                vh.FillMesh(plateMeshFilter.sharedMesh);
            }

            using (VertexHelper vh = new VertexHelper())
            {
                //Canvas
                AddVert(vh, canvas.xMin - 2f, canvas.yMin - 1f, Color.white, uvRect);
                // The cover repeats the frame's outer bound so it can darken the whole frame area
                // when its alpha is raised.
                AddVert(vh, canvas.xMin - 2f, canvas.yMax + 1f, Color.white, uvRect);
                AddVert(vh, canvas.xMax + 2f, canvas.yMax + 1f, Color.white, uvRect);
                AddVert(vh, canvas.xMax + 2f, canvas.yMin - 1f, Color.white, uvRect);

                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);

                vh.FillMesh(coverMeshFilter.sharedMesh);
            }
        }

        private void AddVert(VertexHelper vh, float x, float y, Color color, RectF uvRect)
        {
            Vector3 position = new Vector3(x, y);
            Vector2 uv = new Vector2(Number.Proportion(uvRect.Left, x, uvRect.Right, 0f, 1f),
                                     Number.Proportion(uvRect.Top, y, uvRect.Bottom, 0f, 1f));
            vh.AddVert(position, color, uv);
        }

        private void AddCorner(VertexHelper vh, int originIndex, int otherIndex, int startIndex, int endIndex, RectF uvRect)
        {
            Vector3 origin = GetVector(vh, originIndex);
            Vector3 other = GetVector(vh, otherIndex);
            Vector3 start = GetVector(vh, startIndex);
            // The arc starts in the direction from the fade corner to startIndex and sweeps 90
            // degrees clockwise toward endIndex.
            Vector3 dir = (start - origin).normalized;

            // With DENSITY 10, steps fall at 1/11 to 10/11 of 90 degrees, about 8.2 degrees apart.
            // That adds 10 vertices per corner, or 40 in all.
            float intervalAngle = 1f / (DENSITY + 1);
            // Scaling per axis by the fade widths turns the quarter circle into a quarter ellipse,
            // so the arc still ends on both edge points when the horizontal and vertical fades
            // differ.
            Vector3 scale = new Vector3(Mathf.Abs(other.x - origin.x),
                                        Mathf.Abs(other.y - origin.y));

            int prevIndex = startIndex;
            for (int i = 0; i < DENSITY; ++i)
            {
                float angle = (i + 1) * intervalAngle;
                Quaternion rot = Quaternion.Euler(0f, 0f, -90f * angle);
                Vector3 diff = rot * dir;
                diff.Scale(scale);
                Vector3 pos = origin + diff;

                AddVert(vh, pos.x, pos.y, Color.white, uvRect);
                int curIndex = vh.currentVertCount - 1;

                // The first triangle fans from the transparent corner to the arc and forms the
                // fade. The second fills between the arc and the opaque area corner, so the corner
                // stays solid outside the curve.
                vh.AddTriangle(originIndex, prevIndex, curIndex);
                vh.AddTriangle(prevIndex, otherIndex, curIndex);
                prevIndex = curIndex;
            }

            // These close the fan onto endIndex, the 90-degree end of the arc.
            vh.AddTriangle(originIndex, prevIndex, endIndex);
            vh.AddTriangle(prevIndex, otherIndex, endIndex);
        }

        private Vector3 GetVector(VertexHelper vh, int index)
        {
            // Reads a vertex back out of the helper into the reused vertexTemp, avoiding a new
            // allocation per lookup.
            vh.PopulateUIVertex(ref vertexTemp, index);
            return vertexTemp.position;
        }

        private Vector4 PixelToUnit(Vector4 vec)
        {
            // Divides by 100, so a 50-pixel margin becomes 0.5 units.
            for (int i = 0; i < 4; ++i) vec[i] /= 100f;
            return vec;
        }

        private Rect GetRect(RectTransform tr)
        {
            // GetWorldCorners yields bottom-left at index 0 and top-right at index 2. These points
            // are passed through the UI camera's viewport into the 2D camera's world, then made
            // relative to the 2D camera's position.
            tr.GetWorldCorners(cornersTemp);
            Vector3 p0 = uiCamera.WorldToViewportPoint(cornersTemp[0]);
            Vector3 p2 = uiCamera.WorldToViewportPoint(cornersTemp[2]);
            p0 = camera2D.ViewportToWorldPoint(p0);
            p2 = camera2D.ViewportToWorldPoint(p2);
            p0 -= camera2D.transform.position;
            p2 -= camera2D.transform.position;
            return Rect.MinMaxRect(p0.x, p0.y, p2.x, p2.y);
        }

        public Rect AlignCenter(Rect rect, float width, float height)
        {
            // Keeps the centre and replaces the size. For example, x=0 with width 10 resized to
            // width 8 gives x=1.
            rect.x = (float)(rect.x + rect.width * 0.5 - width * 0.5);
            rect.y = (float)(rect.y + rect.height * 0.5 - height * 0.5);
            rect.width = width;
            rect.height = height;
            return rect;
        }

    }
}
