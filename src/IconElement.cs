namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// An image shown through the element's style (BaseStyle.Image).
    /// </summary>
    public class IconElement : BaseElement
    {
        protected override Drawing NewDrawing()
        {
            return new IconElementDrawingDirectX9(this);
        }
    }
}
