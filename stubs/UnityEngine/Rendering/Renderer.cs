// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer and LineRenderer: materials, property blocks,
// meshes and line points are kept and bounds computed; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        // Materials this renderer made for its own use through 'material'/'materials' (not copied again).
        readonly List<Material> _ownMaterials = new List<Material>();
        readonly MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetFirst(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // As in Unity, reading 'material' gives this renderer its own copy of the shared material (once).
        // A renderer with no material at all gets a default one (the prefabs' art is not there to give one).
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null)
                {
                    Material made = new Material();
                    made.name = "Default-Material (Instance)";
                    SetFirst(made);
                    _ownMaterials.Add(made);
                    return made;
                }
                return OwnMaterialAt(0);
            }
            set { SetFirst(value); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    if (m_Materials[i] != null) OwnMaterialAt(i);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        // World-space box around what the renderer draws (at the renderer's position with no size when it draws nothing).
        public Bounds bounds { get { return WorldBounds(); } }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { _propertyBlock.CopyFrom(properties); }

        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(_propertyBlock); }

        internal MaterialPropertyBlock PropertyBlock { get { return _propertyBlock; } }

        internal virtual Bounds WorldBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null) return new Bounds(transform.position, Vector3.zero);
            return TransformBounds(transform, mesh.bounds);
        }

        void SetFirst(Material value)
        {
            if (m_Materials.Length == 0) m_Materials = new Material[1];
            m_Materials[0] = value;
        }

        Material OwnMaterialAt(int index)
        {
            Material current = m_Materials[index];
            foreach (Material own in _ownMaterials)
                if (ReferenceEquals(own, current)) return current;
            Material copy = new Material(current);
            copy.name = current.name + " (Instance)";
            m_Materials[index] = copy;
            _ownMaterials.Add(copy);
            return copy;
        }

        // The axis-aligned world box around the eight corners of a local box.
        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Bounds world = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                world.Encapsulate(t.TransformPoint(corner));
            }
            return world;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        internal override Bounds WorldBounds()
        {
            if (m_Mesh == null) return new Bounds(transform.position, Vector3.zero);
            return TransformBounds(transform, m_Mesh.bounds);
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        [SerializeField] Color m_StartColor = Color.white;
        [SerializeField] bool m_UseWorldSpace = true;

        // Changing the count keeps the points that remain (new ones are at the origin).
        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                if (value < 0) value = 0;
                Vector3[] resized = new Vector3[value];
                System.Array.Copy(m_Positions, resized, Mathf.Min(value, m_Positions.Length));
                m_Positions = resized;
            }
        }

        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        // Sets the first positionCount points from the array.
        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, m_Positions, Mathf.Min(positions.Length, m_Positions.Length));
        }

        internal Vector3[] PositionsInternal { get { return m_Positions; } }

        // The box around the points (given in world space, or in the renderer's space when not using world space).
        internal override Bounds WorldBounds()
        {
            if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
            Bounds world = new Bounds(WorldPoint(m_Positions[0]), Vector3.zero);
            foreach (Vector3 p in m_Positions) world.Encapsulate(WorldPoint(p));
            return world;
        }

        Vector3 WorldPoint(Vector3 p) { return m_UseWorldSpace ? p : transform.TransformPoint(p); }
    }
}
