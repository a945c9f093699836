// Stand-in for Unity's Camera: the projection settings and Unity's projection math between world, screen and
// viewport (perspective and orthographic, from the camera's position and rotation; screen origin bottom-left).
// Render() draws nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] float m_Depth;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] RenderTexture m_TargetTexture;
        // Set through 'aspect'; otherwise the aspect follows the pixel size.
        float _aspect;
        bool _aspectSet;
        Shader _replacementShader;
        string _replacementTag;

        // The first enabled camera tagged "MainCamera" among the active objects of the scene (kept until it stops being one,
        // as Unity caches it: games ask for it every frame).
        public static Camera main
        {
            get
            {
                if (s_Main != null && s_Main.enabled && s_Main.gameObject.activeInHierarchy && s_Main.gameObject.tag == "MainCamera") return s_Main;
                s_Main = null;
                s_All.RemoveAll(c => c.m_Destroyed);
                foreach (Camera c in s_All)
                    if (c.gameObject != null && c.gameObject.IsLive && c.enabled && c.gameObject.tag == "MainCamera") return s_Main = c;
                return null;
            }
        }

        static Camera s_Main;
        // Every camera made (Unity keeps its cameras in a list too, so 'main' needs no search of the scene).
        static readonly System.Collections.Generic.List<Camera> s_All = new System.Collections.Generic.List<Camera>();

        public Camera() { s_All.Add(this); }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        public float aspect
        {
            get { return _aspectSet ? _aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { _aspect = value; _aspectSet = true; }
        }

        // The size of what the camera renders into: its target texture, or the screen.
        public int pixelWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        public int pixelHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

        public void Render() { }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            _replacementShader = shader;
            _replacementTag = replacementTag;
        }

        internal Shader ReplacementShader { get { return _replacementShader; } }
        internal string ReplacementTag { get { return _replacementTag; } }

        // Screen position in pixels; z is the distance in front of the camera along its view direction.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewport(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // p.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorld(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        // A ray from the near plane through the screen point (along the view direction for an orthographic camera).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 viewport = new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, m_NearClipPlane);
            Vector3 origin = ViewportToWorld(viewport);
            Transform t = transform;
            Vector3 direction = m_Orthographic ? t.rotation * Vector3.forward : origin - t.position;
            return new Ray(origin, direction);
        }

        // Camera space here: x right, y up, z forward (the distance in front of the camera); the camera's scale is not used.
        Vector3 WorldToViewport(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfHeight, halfWidth;
            HalfExtents(local.z, out halfWidth, out halfHeight);
            return new Vector3(0.5f + 0.5f * local.x / halfWidth, 0.5f + 0.5f * local.y / halfHeight, local.z);
        }

        Vector3 ViewportToWorld(Vector3 viewport)
        {
            float halfHeight, halfWidth;
            HalfExtents(viewport.z, out halfWidth, out halfHeight);
            Vector3 local = new Vector3((viewport.x * 2f - 1f) * halfWidth, (viewport.y * 2f - 1f) * halfHeight, viewport.z);
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        // Half the width and height of the view at distance z.
        void HalfExtents(float z, out float halfWidth, out float halfHeight)
        {
            halfHeight = m_Orthographic ? m_OrthographicSize : z * (float)System.Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            halfWidth = halfHeight * aspect;
        }
    }
}
