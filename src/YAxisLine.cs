namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// A cursor line across the plot at a y position.
    /// </summary>
    public class YAxisLine : BaseElement
    {
        private bool m_DrawInvertedBackground;

        /// <summary>
        /// Draws the line inverting the colours under it, so it shows on any background.
        /// </summary>
        public bool DrawInvertedBackground
        {
            get { return m_DrawInvertedBackground; }
            set { m_DrawInvertedBackground = value; Invalidate(); }
        }

        protected override Drawing NewDrawing()
        {
            return new YAxisLineDrawingDirectX9(this);
        }
    }
}
