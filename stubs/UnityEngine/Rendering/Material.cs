// Stand-in for Unity's Material, MaterialPropertyBlock and Shader: properties kept by name, nothing is drawn.
// A Material keeps its shader and its colour, float and texture properties (with texture offset/scale) in
// serialized lists, so that copying it (new Material(source), Instantiate) copies every property.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        // Placeholder shaders (Resources art placeholders and Shader.Find) are created through this constructor.
        internal Shader() { }

        internal static void ResetFound() { s_Found.Clear(); }

        // No shader files exist: every name gives one placeholder shader of that name (the same object for the same name).
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader shader;
            // Unity's Shader.Find gives null for a name that matches no shader. Here an absent
            // entry, or one that compares equal to null, is replaced by a new placeholder of that
            // name, so a non-null name always yields a shader.
            if (!s_Found.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                s_Found[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        internal const string DefaultShaderName = "Standard";

        [Serializable]
        internal struct ColorProperty { [SerializeField] internal string m_Name; [SerializeField] internal Color m_Value; }
        [Serializable]
        internal struct FloatProperty { [SerializeField] internal string m_Name; [SerializeField] internal float m_Value; }
        [Serializable]
        internal struct TextureProperty
        {
            [SerializeField] internal string m_Name;
            [SerializeField] internal Texture m_Texture;
            [SerializeField] internal Vector2 m_Offset;
            [SerializeField] internal Vector2 m_Scale;
        }

        [SerializeField] Shader m_Shader;
        [SerializeField] List<ColorProperty> m_Colors = new List<ColorProperty>();
        [SerializeField] List<FloatProperty> m_Floats = new List<FloatProperty>();
        [SerializeField] List<TextureProperty> m_Textures = new List<TextureProperty>();

        // Placeholder materials (Resources art placeholders, a renderer's default material) use the standard shader.
        internal Material() { m_Shader = Shader.Find(DefaultShaderName); }

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Colors = new List<ColorProperty>(source.m_Colors);
            m_Floats = new List<FloatProperty>(source.m_Floats);
            m_Textures = new List<TextureProperty>(source.m_Textures);
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        // True for every property set on this material, and for the standard shader's common ones.
        public bool HasProperty(string name)
        {
            // Unity's HasProperty answers from the material's shader, so there these three names
            // give false for a shader that does not declare them. Here they give true whatever the
            // shader is.
            if (name == "_Color" || name == "_MainTex" || name == "_EmissionColor") return true;
            return IndexOfColor(name) >= 0 || IndexOfFloat(name) >= 0 || IndexOfTexture(name) >= 0;
        }

        public void SetColor(string name, Color value)
        {
            ColorProperty p = new ColorProperty { m_Name = name, m_Value = value };
            int i = IndexOfColor(name);
            if (i >= 0) m_Colors[i] = p; else m_Colors.Add(p);
        }

        public Color GetColor(string name)
        {
            int i = IndexOfColor(name);
            if (i >= 0) return m_Colors[i].m_Value;
            if (name == "_Color") return Color.white;
            if (name == "_EmissionColor") return Color.black;
            return Color.clear;
        }

        public void SetFloat(string name, float value)
        {
            FloatProperty p = new FloatProperty { m_Name = name, m_Value = value };
            int i = IndexOfFloat(name);
            if (i >= 0) m_Floats[i] = p; else m_Floats.Add(p);
        }

        public float GetFloat(string name)
        {
            int i = IndexOfFloat(name);
            return i >= 0 ? m_Floats[i].m_Value : 0f;
        }

        public void SetTexture(string name, Texture value)
        {
            TextureProperty p = TextureEntry(name);
            p.m_Texture = value;
            StoreTexture(p);
        }

        public Texture GetTexture(string name)
        {
            int i = IndexOfTexture(name);
            return i >= 0 ? m_Textures[i].m_Texture : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            TextureProperty p = TextureEntry(name);
            p.m_Offset = value;
            StoreTexture(p);
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            TextureProperty p = TextureEntry(name);
            p.m_Scale = value;
            StoreTexture(p);
        }

        internal Vector2 GetTextureOffsetInternal(string name)
        {
            int i = IndexOfTexture(name);
            return i >= 0 ? m_Textures[i].m_Offset : Vector2.zero;
        }

        internal Vector2 GetTextureScaleInternal(string name)
        {
            int i = IndexOfTexture(name);
            return i >= 0 ? m_Textures[i].m_Scale : Vector2.one;
        }

        TextureProperty TextureEntry(string name)
        {
            int i = IndexOfTexture(name);
            if (i >= 0) return m_Textures[i];
            return new TextureProperty { m_Name = name, m_Offset = Vector2.zero, m_Scale = Vector2.one };
        }

        void StoreTexture(TextureProperty p)
        {
            int i = IndexOfTexture(p.m_Name);
            if (i >= 0) m_Textures[i] = p; else m_Textures.Add(p);
        }

        int IndexOfColor(string name) { for (int i = 0; i < m_Colors.Count; i++) if (m_Colors[i].m_Name == name) return i; return -1; }
        int IndexOfFloat(string name) { for (int i = 0; i < m_Floats.Count; i++) if (m_Floats[i].m_Name == name) return i; return -1; }
        int IndexOfTexture(string name) { for (int i = 0; i < m_Textures.Count; i++) if (m_Textures[i].m_Name == name) return i; return -1; }
    }

    // Per-renderer property overrides: a renderer copies the block's values in SetPropertyBlock and back out in GetPropertyBlock.
    public sealed class MaterialPropertyBlock
    {
        /// <summary>
        /// Only colours and floats are held here. Unity's MaterialPropertyBlock also holds
        /// textures, vectors and matrices.
        /// </summary>
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public MaterialPropertyBlock() { }

        public void SetColor(string name, Color value) { _colors[name] = value; }
        public void SetFloat(string name, float value) { _floats[name] = value; }

        internal bool TryGetColor(string name, out Color value) { return _colors.TryGetValue(name, out value); }
        internal bool TryGetFloat(string name, out float value) { return _floats.TryGetValue(name, out value); }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _colors.Clear();
            _floats.Clear();
            if (other == null) return;
            foreach (KeyValuePair<string, Color> kv in other._colors) _colors[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, float> kv in other._floats) _floats[kv.Key] = kv.Value;
        }
    }
}
