using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// A text with an icon left of it; the icon is an image file framed by a border.
    /// </summary>
    public class IconTextElement : TextElement
    {
        private bool m_ShowText = true;
        private bool m_ShowIcon = true;
        private string m_IconPath;
        private int m_IconSize = 16;
        private Color m_IconColor = Color.White;
        private Color m_IconBorderColor = Color.Black;

        public bool ShowText
        {
            get { return m_ShowText; }
            set { m_ShowText = value; Invalidate(); }
        }

        public bool ShowIcon
        {
            get { return m_ShowIcon; }
            set { m_ShowIcon = value; Update(); }
        }

        /// <summary>
        /// The icon's image file; the drawing loads it at once.
        /// </summary>
        public string IconPath
        {
            get { return m_IconPath; }
            set
            {
                m_IconPath = value;
                if (Drawing != null)
                {
                    Drawing.UpdateIconResources(m_IconPath);
                }
                Update();
            }
        }

        /// <summary>
        /// Width and height of the icon in pixels.
        /// </summary>
        public int IconSize
        {
            get { return m_IconSize; }
            set { m_IconSize = value; Update(); }
        }

        /// <summary>
        /// Tints the icon.
        /// </summary>
        public Color IconColor
        {
            get { return m_IconColor; }
            set { m_IconColor = value; Update(); }
        }

        public Color IconBorderColor
        {
            get { return m_IconBorderColor; }
            set { m_IconBorderColor = value; Update(); }
        }

        protected override Drawing NewDrawing()
        {
            return new IconTextElementDrawingDirectX9(this);
        }

        internal override void CreateDrawing()
        {
            base.CreateDrawing();
            Drawing.UpdateIconResources(m_IconPath);
        }
    }
}
