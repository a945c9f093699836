// Stand-in for Unity's Physics raycasts and RaycastHit: rays are tested against the colliders of the scene's active
// objects (enabled colliders, layers in the mask); the nearest hit is returned. Nothing is simulated.
namespace UnityEngine
{
    public struct RaycastHit
    {
        Collider _collider;
        Vector3 _point;
        float _distance;
        Vector3 _normal;

        internal RaycastHit(Collider collider, Vector3 point, float distance, Vector3 normal)
        {
            _collider = collider;
            _point = point;
            _distance = distance;
            _normal = normal;
        }

        public Collider collider { get { return _collider; } }
        public Vector3 point { get { return _point; } set { _point = value; } }
        public float distance { get { return _distance; } set { _distance = value; } }
        public Vector3 normal { get { return _normal; } set { _normal = value; } }
        /// <summary>
        /// Unity returns the transform of the collider's attached Rigidbody when there is one; this
        /// stub always returns the collider's own transform, and null when the hit has no collider.
        /// </summary>
        public Transform transform { get { return _collider != null ? _collider.transform : null; } }
    }

    public static class Physics
    {
        internal const int IgnoreRaycastLayer = 1 << 2;
        internal const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float best = maxDistance;
            Collider.s_All.RemoveAll(c => c.m_Destroyed);
            foreach (Collider c in Collider.s_All.ToArray())
            {
                if (!c.m_Enabled || !c.gameObject.IsLive) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit hit;
                if (c.RaycastInternal(ray, best, out hit) && (!found || hit.distance < best))
                {
                    hitInfo = hit;
                    best = hit.distance;
                    found = true;
                }
            }
            return found;
        }
    }
}
