// Stand-in for UnityEngine.UI.Text: holds the string and font settings; sizes come from TextGenerator's estimate.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        private TextGenerator layoutGenerator;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set
            {
                if (m_FontSize == value)
                    return;
                m_FontSize = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public Font font { get; set; } = Font.Default;
        public float lineSpacing { get; set; } = 1f;
        public bool resizeTextForBestFit { get; set; }
        public bool alignByGeometry { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }

        public float pixelsPerUnit
        {
            // Unity uses the font's size ratio for non-dynamic fonts, but this stub returns the
            // canvas scale factor for every font, or 1 without a canvas.
            get
            {
                var c = canvas;
                return c == null ? 1f : c.scaleFactor;
            }
        }

        public TextGenerator cachedTextGeneratorForLayout { get { return layoutGenerator ?? (layoutGenerator = new TextGenerator()); } }

        public virtual float preferredWidth
        {
            get { return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit; }
        }

        public virtual float preferredHeight
        {
            get
            {
                var settings = GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f));
                return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, settings) / pixelsPerUnit;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // Unlike Unity, alignment, color, rich text, pivot and best-fit size limits stay at
            // their defaults here.
            return new TextGenerationSettings
            {
                font = font,
                fontSize = m_FontSize,
                lineSpacing = lineSpacing,
                scaleFactor = pixelsPerUnit,
                generationExtents = extents,
                horizontalOverflow = horizontalOverflow,
                verticalOverflow = verticalOverflow,
                resizeTextForBestFit = resizeTextForBestFit,
            };
        }
    }
}
