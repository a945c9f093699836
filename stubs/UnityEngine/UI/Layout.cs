// Stand-in for Unity's layout components (UnityEngine.UI LayoutGroup family, LayoutElement) and UnityEngine.RectOffset.
// Vertical and horizontal layout groups place their active children once a frame, after LateUpdate (outer groups
// first): one after another from the top (vertical) or left (horizontal) edge of their rect inside the padding, with
// spacing between them; across the axis each child lies against the padding's top-left (upper left alignment). Along
// the axis a child takes its layout size: LayoutElement's minHeight (vertical) or preferredWidth (horizontal) when set,
// else the size a layout group on it needs for its own children, else its own rect's size. A vertical group that
// controls the children's height gives each child that height. childForceExpandWidth and grid groups keep their
// settings as plain state.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left { get { return m_Left; } set { m_Left = value; } }
        public int right { get { return m_Right; } set { m_Right = value; } }
        public int top { get { return m_Top; } set { m_Top = value; } }
        public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        private static readonly List<LayoutGroup> s_Enabled = new List<LayoutGroup>();

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Enabled.Add(this);
        }

        protected override void OnDisable()
        {
            s_Enabled.Remove(this);
            base.OnDisable();
        }

        // Places the children of this group (nothing for groups that keep plain state).
        internal virtual void PlaceChildren()
        {
        }

        // The size (x, y) this group needs for its children, or a negative size where it has no say.
        internal virtual Vector2 ContentSize()
        {
            return new Vector2(-1f, -1f);
        }

        // The layout pass of a frame: every enabled group in the scene, outer groups before the groups inside them.
        internal static void LayOutAll()
        {
            s_Enabled.RemoveAll(g => g == null);
            if (s_Enabled.Count == 0) return;
            List<KeyValuePair<int, LayoutGroup>> groups = new List<KeyValuePair<int, LayoutGroup>>();
            foreach (LayoutGroup g in s_Enabled)
            {
                int depth = 0;
                for (Transform t = g.transform.parent; t != null; t = t.parent) depth++;
                groups.Add(new KeyValuePair<int, LayoutGroup>(depth, g));
            }
            groups.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (KeyValuePair<int, LayoutGroup> g in groups)
            {
                if (g.Value != null && g.Value.isActiveAndEnabled) g.Value.PlaceChildren();
            }
        }

        // The children a group places: active, with a RectTransform, not waiting to be destroyed (Unity destroys them
        // before the canvas is drawn).
        internal List<RectTransform> LaidOutChildren()
        {
            List<RectTransform> children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform child = transform.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeSelf && !child.gameObject.m_DestroyQueued) children.Add(child);
            }
            return children;
        }

        // A child's size along an axis (0: x, 1: y) as a layout group takes it.
        internal static float LayoutSize(RectTransform child, int axis)
        {
            LayoutElement element = child.GetComponent<LayoutElement>();
            if (element != null && element.enabled)
            {
                float set = axis == 0 ? element.preferredWidth : element.minHeight;
                if (set >= 0f) return set;
            }
            LayoutGroup group = child.GetComponent<LayoutGroup>();
            if (group != null && group.enabled)
            {
                float needed = group.ContentSize()[axis];
                if (needed >= 0f) return needed;
            }
            return child.rect.size[axis];
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }

        // 0: children one after another along x, 1: along y.
        internal abstract int Axis { get; }

        internal override Vector2 ContentSize()
        {
            int axis = Axis;
            float along = 0f, across = 0f;
            List<RectTransform> children = LaidOutChildren();
            foreach (RectTransform child in children)
            {
                along += LayoutSize(child, axis);
                across = Mathf.Max(across, LayoutSize(child, 1 - axis));
            }
            if (children.Count > 1) along += m_Spacing * (children.Count - 1);
            Vector2 size = new Vector2(m_Padding.left + m_Padding.right, m_Padding.top + m_Padding.bottom);
            size[axis] += along;
            size[1 - axis] += across;
            return size;
        }

        internal override void PlaceChildren()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null) return;
            int axis = Axis;
            Rect area = rt.rect;
            float left = area.xMin + m_Padding.left;
            float top = area.yMax - m_Padding.top;
            foreach (RectTransform child in LaidOutChildren())
            {
                float size = LayoutSize(child, axis);
                if (axis == 1 && m_ChildControlHeight && child.rect.height != size)
                {
                    child.sizeDelta = new Vector2(child.sizeDelta.x, child.sizeDelta.y + size - child.rect.height);
                }
                Rect own = child.rect;
                Vector3 at = new Vector3(left - own.xMin, top - own.yMax, child.localPosition.z);
                if (child.localPosition != at) child.localPosition = at;
                if (axis == 0) left += size + m_Spacing;
                else top -= size + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int Axis { get { return 0; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int Axis { get { return 1; } }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;

        public float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
    }
}
