// Stand-in for TextMeshPro: a text with <link> tags, laid out plainly (one unit a character, on one line from the text's position).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string linkText;
        internal int firstCharacterIndex;
        public string GetLinkText() => linkText;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public class TextMeshProUGUI : Behaviour
    {
        private string content = "";
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        public string text
        {
            get => content;
            set
            {
                content = value;
                var links = new List<TMP_LinkInfo>();
                int visible = 0;
                foreach (Match m in Regex.Matches(value, @"<link=""?([^"">]*)""?>(.*?)</link>|<[^>]+>|[^<]+"))
                {
                    if (m.Groups[1].Success)
                        links.Add(new TMP_LinkInfo { linkText = m.Groups[2].Value, firstCharacterIndex = visible });
                    if (m.Groups[1].Success || !m.Value.StartsWith("<")) visible += m.Groups[1].Success ? m.Groups[2].Length : m.Length;
                }
                textInfo.linkInfo = links.ToArray();
            }
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>The index of the link under position, or -1.</summary>
        public static int FindIntersectingLink(TextMeshProUGUI text, Vector3 position, Camera camera)
        {
            // The camera is ignored and position is read in world units, one per character on a
            // single line. TextMeshPro tests the real character bounds, using the camera for
            // screen positions.
            var origin = text.transform.position;
            if (position.y < origin.y - 0.5f || position.y > origin.y + 0.5f) return -1;
            float column = position.x - origin.x;
            var links = text.textInfo.linkInfo;
            for (int i = 0; i < links.Length; i++)
                if (column >= links[i].firstCharacterIndex && column < links[i].firstCharacterIndex + links[i].linkText.Length) return i;
            return -1;
        }
    }
}
