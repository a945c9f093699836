// Stand-in for Unity's Mesh and MeshFilter: vertex data, sub-meshes and bounds are kept and computed, nothing is drawn.
// Array properties return copies, as in Unity. Art placeholders (Resources) are empty meshes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        [Serializable]
        internal sealed class SubMesh
        {
            [SerializeField] internal int[] m_Triangles = new int[0];
        }

        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector3[] m_Normals = new Vector3[0];
        [SerializeField] Vector3[] m_Tangents = new Vector3[0];
        [SerializeField] float[] m_TangentSigns = new float[0];
        [SerializeField] Vector2[] m_UV = new Vector2[0];
        [SerializeField] Vector2[] m_UV2 = new Vector2[0];
        [SerializeField] Color[] m_Colors = new Color[0];
        [SerializeField] SubMesh[] m_SubMeshes = new SubMesh[] { new SubMesh() };
        [SerializeField] Bounds m_Bounds;

        public Mesh() { }

        // A copy of every vertex attribute, sub-mesh and the bounds (what MeshFilter.mesh makes for its own use).
        internal Mesh(Mesh source)
        {
            m_Vertices = (Vector3[])source.m_Vertices.Clone();
            m_Normals = (Vector3[])source.m_Normals.Clone();
            m_Tangents = (Vector3[])source.m_Tangents.Clone();
            m_TangentSigns = (float[])source.m_TangentSigns.Clone();
            m_UV = (Vector2[])source.m_UV.Clone();
            m_UV2 = (Vector2[])source.m_UV2.Clone();
            m_Colors = (Color[])source.m_Colors.Clone();
            m_SubMeshes = new SubMesh[source.m_SubMeshes.Length];
            for (int i = 0; i < m_SubMeshes.Length; i++)
                m_SubMeshes[i] = new SubMesh { m_Triangles = (int[])source.m_SubMeshes[i].m_Triangles.Clone() };
            m_Bounds = source.m_Bounds;
        }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = Copy(value); } }
        public Vector2[] uv2 { get { return (Vector2[])m_UV2.Clone(); } set { m_UV2 = Copy(value); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Copy(value); } }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        // Setting the triangles makes a single sub-mesh and recalculates the bounds.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (SubMesh s in m_SubMeshes) all.AddRange(s.m_Triangles);
                return all.ToArray();
            }
            set
            {
                if (!IndicesValid(value)) return;
                m_SubMeshes = new SubMesh[] { new SubMesh { m_Triangles = Copy(value) } };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Length; }
            set
            {
                if (value < 0) throw new ArgumentException("Mesh.subMeshCount must not be negative");
                SubMesh[] resized = new SubMesh[value];
                for (int i = 0; i < value; i++) resized[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new SubMesh();
                m_SubMeshes = resized;
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length)
            {
                Debug.LogError("Failed setting triangles. Submesh index " + submesh + " is out of bounds (subMeshCount " + m_SubMeshes.Length + ").");
                return;
            }
            if (!IndicesValid(triangles)) return;
            m_SubMeshes[submesh] = new SubMesh { m_Triangles = Copy(triangles) };
            RecalculateBounds();
        }

        internal int[] GetTrianglesInternal(int submesh) { return m_SubMeshes[submesh].m_Triangles; }
        internal Vector3[] VerticesInternal { get { return m_Vertices; } }

        // Removes every vertex attribute and the triangles of every sub-mesh (the number of sub-meshes stays).
        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector3[0];
            m_TangentSigns = new float[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_Colors = new Color[0];
            foreach (SubMesh s in m_SubMeshes) s.m_Triangles = new int[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            m_Bounds = b;
        }

        // Each vertex normal is the normalized sum of the (area-weighted) normals of the triangles that use it;
        // triangles are clockwise seen from their front, as in Unity.
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[m_Vertices.Length];
            foreach (SubMesh s in m_SubMeshes)
            {
                int[] t = s.m_Triangles;
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    sums[t[i]] += n;
                    sums[t[i + 1]] += n;
                    sums[t[i + 2]] += n;
                }
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            m_Normals = sums;
        }

        // Tangents along the direction of increasing u of the first UV set, made orthogonal to the normals;
        // the sign tells the handedness of the (tangent, bitangent) frame.
        public void RecalculateTangents()
        {
            int n = m_Vertices.Length;
            Vector3[] tan = new Vector3[n];
            Vector3[] bitan = new Vector3[n];
            if (m_UV.Length >= n)
            {
                foreach (SubMesh s in m_SubMeshes)
                {
                    int[] t = s.m_Triangles;
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        int i0 = t[i], i1 = t[i + 1], i2 = t[i + 2];
                        Vector3 e1 = m_Vertices[i1] - m_Vertices[i0], e2 = m_Vertices[i2] - m_Vertices[i0];
                        Vector2 d1 = m_UV[i1] - m_UV[i0], d2 = m_UV[i2] - m_UV[i0];
                        float det = d1.x * d2.y - d2.x * d1.y;
                        if (Mathf.Abs(det) < 1e-12f) continue;
                        float r = 1f / det;
                        Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r;
                        Vector3 tdir = (e2 * d1.x - e1 * d2.x) * r;
                        tan[i0] += sdir; tan[i1] += sdir; tan[i2] += sdir;
                        bitan[i0] += tdir; bitan[i1] += tdir; bitan[i2] += tdir;
                    }
                }
            }
            m_Tangents = new Vector3[n];
            m_TangentSigns = new float[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 normal = i < m_Normals.Length ? m_Normals[i] : Vector3.zero;
                Vector3 t = (tan[i] - normal * Vector3.Dot(normal, tan[i])).normalized;
                m_Tangents[i] = t;
                m_TangentSigns[i] = Vector3.Dot(Vector3.Cross(normal, t), bitan[i]) < 0f ? -1f : 1f;
            }
        }

        // As in Unity, triangles that are not whole or that reference missing vertices are refused with an error.
        bool IndicesValid(int[] indices)
        {
            if (indices == null) indices = new int[0];
            if (indices.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in indices)
            {
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            }
            return true;
        }

        static T[] Copy<T>(T[] source) { return source == null ? new T[0] : (T[])source.Clone(); }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        // The mesh this filter made or was given through 'mesh' (edited in place from then on, not copied again).
        Mesh _ownMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // Unity gives each filter its own copy of a shared mesh the first time 'mesh' is read (a new empty mesh if it has none).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                }
                else if (!ReferenceEquals(m_Mesh, _ownMesh))
                {
                    Mesh copy = new Mesh(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                }
                _ownMesh = m_Mesh;
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                _ownMesh = value;
            }
        }
    }
}
