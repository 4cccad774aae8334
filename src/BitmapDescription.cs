using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The image drawn over an element's area; a change renders the owner's drawing again.
    /// </summary>
    public class BitmapDescription
    {
        private BaseElement m_Owner;
        private bool m_ImageDrawingEnabled;
        private string m_ResourceIdentifier;
        private bool m_UseImageColor;
        private Color m_ImageColor = Color.White;
        private int m_ImageTransparency = 255;
        private Size m_ImageSize;

        public BitmapDescription(BaseElement owner)
        {
            m_Owner = owner;
        }

        public bool ImageDrawingEnabled
        {
            get { return m_ImageDrawingEnabled; }
            set
            {
                m_ImageDrawingEnabled = value;
                if (value && m_Owner.Drawing != null)
                {
                    m_Owner.Drawing.UpdateImage();
                }
                m_Owner.Update();
            }
        }

        /// <summary>
        /// Names the image for the container's ResourceCallback; the drawing loads it at once.
        /// </summary>
        public string ResourceIdentifier
        {
            get { return m_ResourceIdentifier; }
            set
            {
                m_ResourceIdentifier = value;
                if (m_Owner.Drawing != null)
                {
                    m_Owner.Drawing.UpdateImage();
                }
                m_Owner.Update();
            }
        }

        /// <summary>
        /// Tints the image with ImageColor.
        /// </summary>
        public bool UseImageColor
        {
            get { return m_UseImageColor; }
            set { m_UseImageColor = value; m_Owner.Update(); }
        }

        public Color ImageColor
        {
            get { return m_ImageColor; }
            set { m_ImageColor = value; m_Owner.Update(); }
        }

        /// <summary>
        /// 0 (invisible) to 255 (opaque).
        /// </summary>
        public int ImageTransparency
        {
            get { return m_ImageTransparency; }
            set { m_ImageTransparency = value; m_Owner.Update(); }
        }

        /// <summary>
        /// The size of the loaded image, set by the drawing.
        /// </summary>
        public Size ImageSize
        {
            get { return m_ImageSize; }
            set { m_ImageSize = value; }
        }
    }
}
