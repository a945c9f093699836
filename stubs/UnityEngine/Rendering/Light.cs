// Stand-in for Unity's Light and ReflectionProbe: their settings are kept; nothing is lit.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        [SerializeField] LightType m_Type = LightType.Point;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] float m_Range = 10f;
        [SerializeField] LightShadows m_Shadows = LightShadows.None;
        [SerializeField] int m_CullingMask = -1;

        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
    }

    // The game only switches it on and off (Behaviour.enabled).
    public class ReflectionProbe : Behaviour { }
}
