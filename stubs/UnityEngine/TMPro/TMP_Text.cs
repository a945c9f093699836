// Stand-in for TextMesh Pro (TMPro): TMP_Text, TextMeshProUGUI, FontStyles, TextAlignmentOptions, TMP_TextInfo,
// TMP_LinkInfo and TMP_TextUtilities. The text is kept, not laid out; textInfo.linkInfo lists the <link="id">text</link>
// tags of the text. FindIntersectingLink: with no glyph layout, a point inside the text's rect is taken to be over its
// first link (-1 when the point is outside the rect or the text has no link).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
        CenterGeoAligned = 546
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;
        internal string linkText;

        public string GetLinkID()
        {
            return linkId ?? string.Empty;
        }

        public string GetLinkText()
        {
            return linkText ?? string.Empty;
        }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        internal int linkCount;
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRichText = true;

        private TMP_TextInfo m_TextInfo;
        private string m_ParsedText;

        private static readonly Regex s_LinkTag = new Regex("<link=(?:\"([^\"]*)\"|'([^']*)'|([^>]*))>(.*?)</link>", RegexOptions.Singleline);
        private static readonly Regex s_AnyTag = new Regex("<[^>]*>");

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        // The text's links, parsed again whenever the text changed.
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || m_ParsedText != m_text)
                {
                    m_TextInfo = ParseTextInfo(m_text, m_isRichText);
                    m_ParsedText = m_text;
                }
                return m_TextInfo;
            }
        }

        private static TMP_TextInfo ParseTextInfo(string source, bool richText)
        {
            TMP_TextInfo info = new TMP_TextInfo();
            if (!richText || string.IsNullOrEmpty(source)) return info;
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            foreach (Match m in s_LinkTag.Matches(source))
            {
                TMP_LinkInfo link = new TMP_LinkInfo();
                if (m.Groups[1].Success) link.linkId = m.Groups[1].Value;
                else if (m.Groups[2].Success) link.linkId = m.Groups[2].Value;
                else link.linkId = m.Groups[3].Value.Trim();
                link.linkText = s_AnyTag.Replace(m.Groups[4].Value, string.Empty);
                links.Add(link);
            }
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
            return info;
        }

        // The text as shown: rich text tags removed.
        internal string shownText
        {
            get { return m_isRichText ? s_AnyTag.Replace(m_text, string.Empty) : m_text; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // Index of the link under the position, or -1 (see the file comment for how the link is chosen).
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null || !text.isActiveAndEnabled) return -1;
            if (text.textInfo.linkCount == 0) return -1;
            RectTransform rt = text.rectTransform;
            Vector2 local;
            if (rt == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out local)) return -1;
            return rt.rect.Contains(local) ? 0 : -1;
        }
    }
}
