// Stand-in for Unity's Sprite: a rectangle of a texture with a pivot; nothing is drawn.
// Art placeholders (created by Resources through the parameterless constructor) cover the whole of their own 1x1 blank texture.
namespace UnityEngine
{
    public class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        // Placeholder: its own 1x1 blank texture, named after the sprite when first asked for.
        internal Sprite() { m_Texture = new Texture2D(); _namesItsTexture = true; }

        readonly bool _namesItsTexture;

        Sprite(Texture2D texture, Rect rect, Vector2 pivot)
        {
            m_Texture = texture;
            m_Rect = rect;
            m_Pivot = pivot;
        }

        /// <summary>
        /// A rect that reaches past the texture is kept here, unlike Unity, which throws
        /// ArgumentException.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite(texture, rect, pivot);
        }

        public Texture2D texture
        {
            get
            {
                if (_namesItsTexture && m_Texture != null && string.IsNullOrEmpty(m_Texture.name)) m_Texture.name = name;
                return m_Texture;
            }
        }

        public Rect rect { get { return m_Rect; } }

        public Rect textureRect { get { return m_Rect; } }

        internal Vector2 normalizedPivot { get { return m_Pivot; } }
    }
}
