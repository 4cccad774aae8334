/*
 * Direct3D 9 drawing class for the layout manager that only passes its owner to DrawingDirectX9.
 */
namespace torneTec.Visualization.Instruments.XChart
{
    public class LayoutManagerDrawingDirectX9 : DrawingDirectX9
    {
        public LayoutManagerDrawingDirectX9(BaseElement owner)
            : base(owner)
        {
        }
    }
}
