// Stand-in for Unity's engine: meshes, renderers, materials and textures.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // The material that was set, not a copy.
        public Material material { get; set; }

        // World-space box around the MeshFilter's vertices.
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : Bounds.FromPoints(mesh.verts, transform.TransformPoint);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        /// <summary>
        /// Here mesh is the same object as sharedMesh; Unity's mesh getter gives the filter its own
        /// copy of a shared mesh on first access.
        /// </summary>
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    // Points are in world space.
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        public Vector3 GetPosition(int index) => points[index];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        internal Vector3[] verts = new Vector3[0];
        internal int[] tris = new int[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];

        // Getters return copies; setting the vertices recomputes the bounds.
        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set { verts = (Vector3[])value.Clone(); bounds = Bounds.FromPoints(verts, p => p); }
        }
        /// <summary>
        /// Indices are not checked against the vertex count, whereas Unity rejects triangles that
        /// reference vertices out of range.
        /// </summary>
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public Bounds bounds { get; private set; }
        public int vertexCount => verts.Length;

        // Each vertex gets the normalized sum of its triangles' (area-weighted) face normals.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
                var face = Vector3.Cross(b - a, c - a);
                n[tris[i]] += face;
                n[tris[i + 1]] += face;
                n[tris[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i].Normalize();
            norms = n;
        }

        // Replaces this mesh with the instances one after another. Transforms are only ever the
        // identity here, so useMatrices changes nothing; uv are not carried over.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // mergeSubMeshes is ignored and one triangle list results; in Unity, false keeps each
            // instance as its own submesh.
            int vertexTotal = 0, triangleTotal = 0;
            foreach (var ci in combine) { vertexTotal += ci.mesh.verts.Length; triangleTotal += ci.mesh.tris.Length; }
            var v = new Vector3[vertexTotal];
            var n = new Vector3[vertexTotal];
            var t = new int[triangleTotal];
            int vo = 0, to = 0;
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                m.verts.CopyTo(v, vo);
                if (m.norms.Length == m.verts.Length) m.norms.CopyTo(n, vo);
                for (int i = 0; i < m.tris.Length; i++) t[to + i] = m.tris[i] + vo;
                vo += m.verts.Length;
                to += m.tris.Length;
            }
            vertices = v;
            norms = n;
            tris = t;
            uvs = new Vector2[0];
        }
    }

    public class Shader : Object
    {
        internal Shader() { }
        // Any name gives a shader of that name.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        // Only the PNG header is read: width and height come from IHDR; other data gives false.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != PngSignature[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        static int BigEndian(byte[] d, int at) => d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
    }

    public static class Resources
    {
        /// <summary>
        /// Does nothing; Unity unloads assets that nothing references and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }
}
