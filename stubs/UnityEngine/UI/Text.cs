// 替身：Unity 的 UI 文字与字体（stand-in for UnityEngine.UI.Text, UnityEngine.Font, FontStyle, TextAnchor, wrap modes）
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    /// <summary>A font is only a name here; text sizes are estimated from the font size.</summary>
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public bool dynamic => true;
        public string[] fontNames { get; set; } = new string[0];
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontSize = size, fontNames = fontnames };
        /// <summary>
        /// These do nothing here, while in Unity they rasterise the requested glyphs into the font
        /// texture.
        /// </summary>
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    /// <summary>
    /// Text holder. preferredWidth/Height are estimated: a CJK or full-width character is fontSize wide, any other
    /// character half of that; a line is 1.15 × fontSize × lineSpacing high; wrapping uses the rect width.
    /// </summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private Font m_Font;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_AlignByGeometry;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] private float m_LineSpacing = 1;

        public Font font { get => m_Font; set => m_Font = value; }
        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        public float pixelsPerUnit => 1f;
        /// <summary>
        /// This is null here, whereas Unity's Text returns a texture from its font's material when
        /// it has one.
        /// </summary>
        public override Texture mainTexture => null;

        static readonly Regex s_Tags = new Regex("</?(b|i|size(=[^>]*)?|color(=[^>]*)?|material(=[^>]*)?|quad[^>]*)>", RegexOptions.IgnoreCase);

        string VisibleText => m_RichText ? s_Tags.Replace(m_Text ?? "", "") : (m_Text ?? "");

        /// <summary>
        /// A tab counts as twice fontSize here. Unity measures real glyph advances instead of
        /// estimating.
        /// </summary>
        static float CharWidth(char c, int size) => c >= 0x2E80 ? size : (c == '\t' ? size * 2f : size * 0.5f);

        float LineWidth(string line)
        {
            float w = 0;
            foreach (char c in line) w += CharWidth(c, m_FontSize);
            return w;
        }

        int LineCount(float wrapWidth)
        {
            int count = 0;
            foreach (string line in VisibleText.Replace("\r", "").Split('\n'))
            {
                if (wrapWidth <= 0 || m_HorizontalOverflow == HorizontalWrapMode.Overflow) { count++; continue; }
                float w = 0; int lines = 1;
                foreach (char c in line)
                {
                    float cw = CharWidth(c, m_FontSize);
                    // This breaks between any two characters, not at word boundaries as Unity's
                    // text generator does. A character wider than wrapWidth still gets a line of
                    // its own.
                    if (w + cw > wrapWidth && w > 0) { lines++; w = 0; }
                    w += cw;
                }
                count += lines;
            }
            return count;
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth
        {
            get
            {
                float max = 0;
                foreach (string line in VisibleText.Replace("\r", "").Split('\n')) max = Mathf.Max(max, LineWidth(line));
                return max;
            }
        }
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0;
                return LineCount(width) * m_FontSize * 1.15f * m_LineSpacing;
            }
        }
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }
}
