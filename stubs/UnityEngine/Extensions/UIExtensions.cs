// Stand-in for the Unity UI Extensions package (UnityEngine.UI.Extensions): UILineRenderer (a Graphic keeping its line
// points), NicerOutline (an outline effect keeping its enabled state) and Gradient2 (an effect keeping its gradient).
// Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : Graphic
    {
        [SerializeField] private Vector2[] m_points = new Vector2[0];

        public Vector2[] Points
        {
            get { return m_points; }
            set
            {
                if (m_points == value) return;
                m_points = value;
                SetAllDirty();
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class NicerOutline : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class Gradient2 : UIBehaviour
    {
        [SerializeField] private Gradient _effectGradient;

        public Gradient EffectGradient
        {
            get { return _effectGradient; }
            set { _effectGradient = value; }
        }
    }
}
