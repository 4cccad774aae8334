using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// A container with a selected range that is drawn over its children as a move handle between
    /// a left and a right handle.
    /// </summary>
    public class Navigationbar : ContainerElement
    {
        /// <summary>
        /// Width of the left and the right handle in pixels.
        /// </summary>
        public const int ThumbWidth = 9;

        private ThumbDrawing m_ThumbDrawing = new ThumbDrawingDirectX9();
        private int m_RenderTransparenz = 255;
        private int m_SelectionStart;
        private int m_SelectionEnd;

        /// <summary>
        /// Alpha (0 to 255) the handles are drawn with.
        /// </summary>
        public int RenderTransparenz
        {
            get { return m_RenderTransparenz; }
            set { m_RenderTransparenz = value; Invalidate(); }
        }

        /// <summary>
        /// Left end of the selected range, in pixels from the bar's left edge.
        /// </summary>
        public int SelectionStart
        {
            get { return m_SelectionStart; }
            set { m_SelectionStart = value; Invalidate(); }
        }

        /// <summary>
        /// Right end of the selected range (exclusive), in pixels from the bar's left edge.
        /// </summary>
        public int SelectionEnd
        {
            get { return m_SelectionEnd; }
            set { m_SelectionEnd = value; Invalidate(); }
        }

        /// <summary>
        /// Draws the background and the children, then the handles of the selected range in the
        /// coordinates of the bar's container.
        /// </summary>
        public override void Draw(Rectangle rect, UpdateReason updateReason)
        {
            base.Draw(rect, updateReason);

            int left = Position.X + m_SelectionStart;
            int right = Position.X + m_SelectionEnd;
            m_ThumbDrawing.RenderThumb(this, left - ThumbWidth, Position.Y, ThumbWidth, Position.Height, 0, true, false, false);
            m_ThumbDrawing.RenderThumb(this, right, Position.Y, ThumbWidth, Position.Height, 0, false, true, false);
            m_ThumbDrawing.RenderThumb(this, left, Position.Y, right - left, Position.Height, 0, false, false, true);
        }
    }
}
