/*
 * Keeps the background, highlight, border and image settings of one element. Each setter stores
 * the value and then calls the owner's Update, which renders the owner's drawing again and asks
 * its container to repaint its position.
 */
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The look every element shares; a change renders the owner's drawing again.
    /// </summary>
    public class BaseStyle
    {
        private BaseElement m_Owner;
        private Color m_BackColor = Color.Transparent;
        private bool m_HighlightingEnabled;
        private Color m_HighlightColor = Color.Yellow;
        private bool m_BorderDrawingEnabled;
        private Color m_BorderColor = Color.Black;
        private BitmapDescription m_Image;

        /// <summary>
        /// The owner must not be null: every setter here, and every setter of the BitmapDescription
        /// created here, calls back into it.
        /// </summary>
        public BaseStyle(BaseElement owner)
        {
            m_Owner = owner;
            m_Image = new BitmapDescription(owner);
        }

        public Color BackColor
        {
            get { return m_BackColor; }
            // Update runs even when the value is the same, unlike Position in BaseElement, so each
            // assignment costs a render.
            set { m_BackColor = value; m_Owner.Update(); }
        }

        /// <summary>
        /// Draws the background in HighlightColor instead of BackColor.
        /// </summary>
        public bool HighlightingEnabled
        {
            get { return m_HighlightingEnabled; }
            set { m_HighlightingEnabled = value; m_Owner.Update(); }
        }

        public Color HighlightColor
        {
            get { return m_HighlightColor; }
            set { m_HighlightColor = value; m_Owner.Update(); }
        }

        public bool BorderDrawingEnabled
        {
            get { return m_BorderDrawingEnabled; }
            set { m_BorderDrawingEnabled = value; m_Owner.Update(); }
        }

        public Color BorderColor
        {
            get { return m_BorderColor; }
            set { m_BorderColor = value; m_Owner.Update(); }
        }

        public BitmapDescription Image
        {
            get { return m_Image; }
        }
    }
}
