/*
 * Draws an x-axis cursor line through the base element drawing, switching the blend factors around
 * that draw when an inverted background is asked for, so the line shows the inverse of what lies
 * under it.
 */
using System.Drawing;
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
  public class XAxisLineDrawingDirectX9 : DrawingDirectX9
  {
    public XAxisLineDrawingDirectX9(BaseElement baseElement)
      : base(baseElement)
    {
    }

    private XAxisLine XAxisCursorLine
    {
      // Null when the element is not an XAxisLine, and Draw then throws.
      get { return BaseElement as XAxisLine; }
    }

    public override void Draw(Rectangle rect, UpdateReason updateReason)
    {
      if(XAxisCursorLine.DrawInvertedBackground)
      {
        // Result is source times (1 − destination) plus destination times (1 − source alpha); an
        // opaque white line over colour 0.2 gives 0.8.
        DirectXAccess.Device.SetRenderState(RenderState.SourceBlend, Blend.InverseDestinationColor);
        DirectXAccess.Device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
      }

      base.Draw(rect, updateReason);

      if(XAxisCursorLine.DrawInvertedBackground)
      {
        // Sets the blend back to plain alpha blending for the drawings that follow.
        DirectXAccess.Device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
        DirectXAccess.Device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
      }
    }

  }
}
