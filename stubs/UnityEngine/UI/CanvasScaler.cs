// Stand-in for Unity's UnityEngine.UI.CanvasScaler: gives the canvas its scale factor (constant, or from the screen
// size against a reference resolution, matching width or height in log space as Unity does) and drives the root
// canvas's RectTransform each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2
        }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float m_MatchWidthOrHeight = 0f;

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set
            {
                m_ReferenceResolution = value;
                Drive();
            }
        }

        internal float ComputeScaleFactor()
        {
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) return m_ScaleFactor;
            if (m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f) return 1f;
            float logWidth = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2f);
            float logHeight = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2f);
            float t = Mathf.Clamp01(m_MatchWidthOrHeight);
            return Mathf.Pow(2f, logWidth + (logHeight - logWidth) * t);
        }

        private void Drive()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null) canvas.DriveRootRect();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Drive();
        }

        protected virtual void Update()
        {
            Drive();
        }
    }
}
