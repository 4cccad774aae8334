namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Draws one slider handle of a navigation bar.
    /// </summary>
    public abstract class ThumbDrawing
    {
        /// <summary>
        /// Draws a handle at x, y (in the current world transform); leftThumb and rightThumb leave
        /// its inner side open, moveThumb marks the handle over the selected range.
        /// </summary>
        public abstract void RenderThumb(IChartContainer container, int x, int y, int width, int height, int deltaBrightness, bool leftThumb, bool rightThumb, bool moveThumb);
    }
}
