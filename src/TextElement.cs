using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// A text in a box, drawn with a Direct3D font.
    /// </summary>
    public class TextElement : BaseElement
    {
        private string m_Text = string.Empty;
        /// <summary>
        /// 8.25 pt is the size of the Windows Forms default font.
        /// </summary>
        private Font m_Font = new Font(FontFamily.GenericSansSerif, 8.25f);
        private Color m_TextColor = Color.Black;
        private int m_Margin;
        private AlignmentHorizontal m_TextAlignmentHorizontal = AlignmentHorizontal.Center;
        private AlignmentVertical m_TextAlignmentVertical = AlignmentVertical.Center;

        public string Text
        {
            get { return m_Text; }
            // Null is stored as given; the default is an empty string.
            set { m_Text = value; Invalidate(); }
        }

        public Font Font
        {
            get { return m_Font; }
            set
            {
                // The previous Font is not disposed here.
                m_Font = value;
                // Drawing is null until a drawing exists; before then only Invalidate runs.
                if (Drawing != null)
                {
                    Drawing.FontChanged(ChartFontType.TextFont);
                }
                Invalidate();
            }
        }

        public Color TextColor
        {
            get { return m_TextColor; }
            set { m_TextColor = value; Invalidate(); }
        }

        /// <summary>
        /// Space in pixels between the element's border and its text.
        /// </summary>
        public int Margin
        {
            get { return m_Margin; }
            // Margin is not range-checked, and a negative value is stored as given.
            set { m_Margin = value; Update(); }
        }

        public AlignmentHorizontal TextAlignmentHorizontal
        {
            get { return m_TextAlignmentHorizontal; }
            set { m_TextAlignmentHorizontal = value; Invalidate(); }
        }

        public AlignmentVertical TextAlignmentVertical
        {
            get { return m_TextAlignmentVertical; }
            set { m_TextAlignmentVertical = value; Invalidate(); }
        }

        protected override Drawing NewDrawing()
        {
            return new TextElementDrawingDirectX9(this);
        }
    }
}
