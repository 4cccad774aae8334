using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// A container that shows its children scrolled horizontally by ViewRectangle.X.
    /// </summary>
    public class ScrollContainer : ContainerElement
    {
        private Rectangle m_ViewRectangle;

        /// <summary>
        /// The part of the children's area that is shown, in the children's coordinates.
        /// </summary>
        public Rectangle ViewRectangle
        {
            get { return m_ViewRectangle; }
            set { m_ViewRectangle = value; Invalidate(); }
        }

        protected override Point ChildOrigin
        {
            get { return new Point(Position.X - m_ViewRectangle.X, Position.Y); }
        }

        protected override Drawing NewDrawing()
        {
            return new ScrollContainerDrawingDirectX9(this);
        }
    }
}
