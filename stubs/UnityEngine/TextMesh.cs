// Stand-in for Unity's TextMesh, written for this project: no glyphs are drawn; text, colour and size are kept and give the text's box.
namespace UnityEngine
{
    /// <summary>
    /// Text shown in the world. Its MeshRenderer's bounds are the text's box: each line is
    /// fontSize / 10 units high (the font's size 16 when fontSize is 0) and each character half as wide.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";

        public Color color = Color.white;

        public int fontSize;

        internal Vector3 LocalSize
        {
            get
            {
                float lineHeight = 0.1f * (fontSize > 0 ? fontSize : 16);
                string[] lines = (text ?? "").Split('\n');
                int longest = 0;
                foreach (string line in lines)
                    longest = Mathf.Max(longest, line.Length);
                return new Vector3(longest * lineHeight * 0.5f, lines.Length * lineHeight, 0f);
            }
        }
    }
}
