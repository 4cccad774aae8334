namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// An area that lays out other elements; drawn with the common element look.
    /// </summary>
    public class LayoutManager : BaseElement
    {
        protected override Drawing NewDrawing()
        {
            return new LayoutManagerDrawingDirectX9(this);
        }
    }
}
