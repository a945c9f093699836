// Stand-in for Unity's Gradient: colour and alpha keys, evaluated by blending between neighbouring keys
// (GradientMode.Blend) or by taking the key at or after the time (GradientMode.Fixed).
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        [SerializeField] GradientMode m_Mode = GradientMode.Blend;

        public Gradient() { }

        public GradientMode mode { get { return m_Mode; } set { m_Mode = value; } }

        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_ColorKeys.Clone(); } set { SetKeys(value, m_AlphaKeys); } }

        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); } set { SetKeys(m_ColorKeys, value); } }

        // Keys are kept sorted by time.
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            // Any number of keys is accepted here, unlike Unity, which allows at most eight colour
            // keys and eight alpha keys.
            GradientColorKey[] c = colorKeys == null ? new GradientColorKey[0] : (GradientColorKey[])colorKeys.Clone();
            GradientAlphaKey[] a = alphaKeys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(c, (x, y) => x.time.CompareTo(y.time));
            Array.Sort(a, (x, y) => x.time.CompareTo(y.time));
            m_ColorKeys = c;
            m_AlphaKeys = a;
        }

        public Color Evaluate(float time)
        {
            Color result = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = KeyAtOrAfter(n, k => m_ColorKeys[k].time, time);
                if (i == 0 || i == n || m_Mode == GradientMode.Fixed)
                {
                    result = m_ColorKeys[Mathf.Min(i, n - 1)].color;
                }
                else
                {
                    GradientColorKey a = m_ColorKeys[i - 1], b = m_ColorKeys[i];
                    result = Color.Lerp(a.color, b.color, Fraction(a.time, b.time, time));
                }
            }
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int i = KeyAtOrAfter(m, k => m_AlphaKeys[k].time, time);
                if (i == 0 || i == m || m_Mode == GradientMode.Fixed)
                {
                    result.a = m_AlphaKeys[Mathf.Min(i, m - 1)].alpha;
                }
                else
                {
                    GradientAlphaKey a = m_AlphaKeys[i - 1], b = m_AlphaKeys[i];
                    result.a = Mathf.Lerp(a.alpha, b.alpha, Fraction(a.time, b.time, time));
                }
            }
            else
            {
                result.a = 1f;
            }
            return result;
        }

        // Index of the first key whose time is at or after 'time' (count when none is).
        static int KeyAtOrAfter(int count, Func<int, float> keyTime, float time)
        {
            for (int i = 0; i < count; i++)
                if (keyTime(i) >= time) return i;
            return count;
        }

        static float Fraction(float from, float to, float time)
        {
            return to > from ? (time - from) / (to - from) : 1f;
        }
    }
}
