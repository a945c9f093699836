// Stand-in for Unity's Canvas, CanvasGroup, RenderMode and RectTransformUtility (UnityEngine namespace, UI module).
// A root screen space canvas is driven as Unity does: its RectTransform covers the screen (centre at half the screen
// size, size = screen / scale factor, scale = scale factor), so that UI world units are screen pixels.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        // Higher orders are drawn (and hit by the UI raycast) in front.
        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        // No Canvas above this one.
        internal bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    if (t.GetComponent<Canvas>() != null) return false;
                }
                return true;
            }
        }

        // The scale factor given by an enabled CanvasScaler on this object (1 without one).
        internal float scaleFactor
        {
            get
            {
                CanvasScaler scaler = GetComponent<CanvasScaler>();
                if (scaler != null && scaler.enabled) return scaler.ComputeScaleFactor();
                return 1f;
            }
        }

        // Sets the root screen space canvas's RectTransform to cover the screen.
        internal void DriveRootRect()
        {
            if (!isRootCanvas || m_RenderMode == RenderMode.WorldSpace) return;
            RectTransform rt = transform as RectTransform;
            if (rt == null) return;
            float scale = scaleFactor;
            if (scale <= 0f) scale = 1f;
            Vector2 screen = new Vector2(Screen.width, Screen.height);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = screen / scale;
            rt.localScale = new Vector3(scale, scale, scale);
            rt.rotation = Quaternion.identity;
            rt.position = new Vector3(screen.x * 0.5f, screen.y * 0.5f, 0f);
        }

        // The root canvas above (or at) a transform, or null.
        internal static Canvas RootCanvasOf(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null) root = c;
            }
            return root;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_IgnoreParentGroups; }
            set { m_IgnoreParentGroups = value; }
        }
    }

    public static class RectTransformUtility
    {
        // The ray of a screen point: from the camera, or (no camera: overlay canvas) straight into the screen.
        private static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            Vector3 origin = new Vector3(screenPos.x, screenPos.y, -100f);
            return new Ray(origin, Vector3.forward);
        }

        // The point of the rect's plane under the screen point, in the rect's local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Canvas root = Canvas.RootCanvasOf(rect);
            if (root != null) root.DriveRootRect();
            return LocalPoint(rect, screenPoint, cam, out localPoint);
        }

        // As above, with the root canvas already driven.
        private static bool LocalPoint(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float distance;
            if (!plane.Raycast(ray, out distance)) return false;
            Vector3 local = rect.InverseTransformPoint(ray.GetPoint(distance));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        // Whether the screen point falls inside the rect (its root canvas already driven).
        internal static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (!LocalPoint(rect, screenPoint, cam, out local)) return false;
            return rect.rect.Contains(local);
        }
    }
}
