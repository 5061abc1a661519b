// Stand-in for TextMeshPro (TMPro): text components hold their string; link info comes from the
// <link="id">label</link> tags of the text. Nothing is drawn: for hit tests the tag-stripped
// characters are laid out evenly on one line across the text's rect.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string id;
        internal int linkTextfirstCharacterIndex;
        internal int linkTextLength;

        public string GetLinkID() => id;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        /// <summary>The text without its rich-text tags, with the links found in it.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                var info = new TMP_TextInfo();
                var links = new List<TMP_LinkInfo>();
                var plain = new StringBuilder();
                int open = -1;
                string openId = null;
                for (int i = 0; i < m_text.Length; i++)
                {
                    int close = m_text[i] == '<' ? m_text.IndexOf('>', i + 1) : -1;
                    if (close < 0 || m_text.IndexOf('<', i + 1, close - i - 1) >= 0)
                    {
                        plain.Append(m_text[i]);
                        continue;
                    }
                    var tag = m_text.Substring(i + 1, close - i - 1);
                    if (tag.StartsWith("link="))
                    {
                        open = plain.Length;
                        openId = tag.Substring(5).Trim('"', '\'');
                    }
                    else if (tag == "/link" && open >= 0)
                    {
                        var label = plain.ToString(open, plain.Length - open);
                        links.Add(new TMP_LinkInfo { id = openId, linkTextfirstCharacterIndex = open, linkTextLength = label.Length });
                        open = -1;
                    }
                    i = close;
                }
                info.characterCount = plain.Length;
                info.linkCount = links.Count;
                info.linkInfo = links.ToArray();
                return info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        /// <summary>Index of the link under a screen point, or -1. A null camera means a screen-space
        /// overlay canvas, where screen points are world points.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var rt = text.rectTransform;
            if (rt == null) return -1;
            var p = camera == null ? position : camera.ScreenToWorldPoint(position);
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float xMin = Mathf.Min(corners[0].x, corners[2].x), xMax = Mathf.Max(corners[0].x, corners[2].x);
            float yMin = Mathf.Min(corners[0].y, corners[2].y), yMax = Mathf.Max(corners[0].y, corners[2].y);
            if (p.x < xMin || p.x > xMax || p.y < yMin || p.y > yMax) return -1;
            var info = text.textInfo;
            if (info.characterCount == 0 || xMax <= xMin) return -1;
            int ch = Mathf.Min(info.characterCount - 1, (int)((p.x - xMin) / (xMax - xMin) * info.characterCount));
            for (int i = 0; i < info.linkCount; i++)
            {
                var link = info.linkInfo[i];
                if (ch >= link.linkTextfirstCharacterIndex && ch < link.linkTextfirstCharacterIndex + link.linkTextLength) return i;
            }
            return -1;
        }
    }
}
