namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Base of the toolbar's drawing; the drawing takes its toolbar in its own constructor.
    /// </summary>
    public abstract class ToolbarDrawing : Drawing
    {
        protected ToolbarDrawing()
        {
        }
    }
}
