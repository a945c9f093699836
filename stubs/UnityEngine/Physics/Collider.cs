// Stand-in for Unity's Collider, BoxCollider and MeshCollider: shapes that Physics.Raycast can hit; nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        // Every collider made (scene objects, prefab assets, destroyed ones): Physics.Raycast tests the live ones of the
        // scene and drops the destroyed ones, instead of searching the whole scene on each ray.
        internal static readonly List<Collider> s_All = new List<Collider>();

        public Collider()
        {
            s_All.Add(this);
        }

        // Nearest hit of the ray on this collider within maxDistance; a ray starting inside the shape does not hit it, as in Unity.
        internal virtual bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }

        // Ray against an axis-aligned box in this collider's local space (the transform's position, rotation and scale).
        internal bool RaycastLocalBox(Ray ray, Bounds box, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 origin, direction;
            ToLocal(ray, out origin, out direction);
            float enter, exit;
            Vector3 face;
            if (!SlabIntersect(origin, direction, box.min, box.max, out enter, out exit, out face)) return false;
            if (enter < 0f || enter > maxDistance) return false;
            hit = new RaycastHit(this, ray.GetPoint(enter), enter, (transform.rotation * face).normalized);
            return true;
        }

        // The ray in local space; its direction keeps the length that one world unit along the ray has there,
        // so distances found in local space are world distances.
        internal void ToLocal(Ray ray, out Vector3 origin, out Vector3 direction)
        {
            Transform t = transform;
            origin = t.InverseTransformPoint(ray.origin);
            direction = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
        }

        // face: the outward normal (local) of the side the ray enters through.
        static bool SlabIntersect(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float enter, out float exit, out Vector3 face)
        {
            face = Vector3.zero;
            enter = float.NegativeInfinity;
            exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis], lo = min[axis], hi = max[axis];
                if (Mathf.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > enter) { enter = t1; face = Vector3.zero; face[axis] = d > 0f ? -1f : 1f; }
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            return exit >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit)
        {
            Vector3 s = new Vector3(Mathf.Abs(m_Size.x), Mathf.Abs(m_Size.y), Mathf.Abs(m_Size.z));
            return RaycastLocalBox(ray, new Bounds(m_Center, s), maxDistance, out hit);
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // Against the mesh's front-facing triangles (clockwise seen from the front), or its bounds when it has no triangles
        // (an art placeholder).
        internal override bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (m_Mesh == null) return false;
            Vector3[] vertices = m_Mesh.VerticesInternal;
            bool anyTriangle = false;
            for (int s = 0; s < m_Mesh.subMeshCount && !anyTriangle; s++) anyTriangle = m_Mesh.GetTrianglesInternal(s).Length > 0;
            if (!anyTriangle) return RaycastLocalBox(ray, m_Mesh.bounds, maxDistance, out hit);

            RaycastHit boxHit;
            Bounds b = m_Mesh.bounds;
            Bounds grown = new Bounds(b.center, b.size + Vector3.one * 1e-4f);
            Vector3 origin, direction;
            ToLocal(ray, out origin, out direction);
            if (!grown.Contains(origin) && !RaycastLocalBox(ray, grown, maxDistance, out boxHit)) return false;

            Vector3 scale = transform.lossyScale;
            bool mirrored = scale.x * scale.y * scale.z < 0f;
            float best = maxDistance;
            bool found = false;
            Vector3 bestNormal = Vector3.zero;
            for (int s = 0; s < m_Mesh.subMeshCount; s++)
            {
                int[] t = m_Mesh.GetTrianglesInternal(s);
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    float d;
                    if (RayTriangle(origin, direction, vertices[t[i]], vertices[t[i + 1]], vertices[t[i + 2]], mirrored, out d) && d >= 0f && d <= best)
                    {
                        best = d;
                        found = true;
                        bestNormal = Vector3.Cross(vertices[t[i + 1]] - vertices[t[i]], vertices[t[i + 2]] - vertices[t[i]]) * (mirrored ? -1f : 1f);
                    }
                }
            }
            if (!found) return false;
            hit = new RaycastHit(this, ray.GetPoint(best), best, (transform.rotation * bestNormal).normalized);
            return true;
        }

        // Möller–Trumbore; only triangles whose front faces the ray's origin count.
        static bool RayTriangle(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c, bool mirrored, out float distance)
        {
            distance = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 normal = Vector3.Cross(e1, e2);
            float facing = Vector3.Dot(normal, direction);
            if (mirrored) facing = -facing;
            if (facing >= 0f) return false;
            Vector3 p = Vector3.Cross(direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(direction, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            distance = Vector3.Dot(e2, q) * inv;
            return true;
        }
    }
}
