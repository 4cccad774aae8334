namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The rectangle the user drags to zoom; drawn with the common element look.
    /// </summary>
    public class ZoomRectangle : BaseElement
    {
        protected override Drawing NewDrawing()
        {
            return new ZoomRectangleDrawingDirectX9(this);
        }
    }
}
