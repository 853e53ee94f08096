// Stand-in for UnityEngine.UI.VertexHelper and UIVertex: collects vertices and triangles and fills a Mesh with them.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> verts = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount { get { return verts.Count; } }

        public void Clear()
        {
            verts.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts[i]; }

        /// <summary>
        /// Unlike Unity, which throws above 65000 vertices and also writes normals, tangents and
        /// further UV sets, this fills only positions, colors, first UVs and triangles.
        /// </summary>
        public void FillMesh(Mesh mesh)
        {
            var positions = new Vector3[verts.Count];
            var colors = new Color32[verts.Count];
            var uvs = new Vector2[verts.Count];
            for (int i = 0; i < verts.Count; i++)
            {
                positions[i] = verts[i].position;
                colors[i] = verts[i].color;
                uvs[i] = verts[i].uv0;
            }
            mesh.Clear();
            mesh.vertices = positions;
            mesh.colors32 = colors;
            mesh.uv = uvs;
            mesh.triangles = indices.ToArray();
        }

        public void Dispose() { Clear(); }
    }
}
