/*
 * Draws a y-axis cursor line through the base drawing. When DrawInvertedBackground is set, the
 * blend mode is switched before the base draws so the line shows against inverted destination
 * colours.
 */
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
    public class YAxisLineDrawingDirectX9 : DrawingDirectX9
    {
		public YAxisLineDrawingDirectX9(BaseElement baseElement)
            : base(baseElement)
        {
        }

        YAxisLine YAxisCursorLine
        {
            get { return this.BaseElement as YAxisLine; }
        }

		public override void Draw(System.Drawing.Rectangle rect, UpdateReason updateReason)
		{
			if (YAxisCursorLine.DrawInvertedBackground)
			{
				// The source is multiplied by the inverted destination colour, so the line
				// contrasts with what lies under it.
				this.DirectXAccess.Device.SetRenderState(RenderState.SourceBlend, Blend.InverseDestinationColor);
				this.DirectXAccess.Device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
			}

			base.Draw(rect, updateReason);

			if (YAxisCursorLine.DrawInvertedBackground)
			{
				// Sets the blend back to ordinary source-alpha blending afterwards.
				this.DirectXAccess.Device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
				this.DirectXAccess.Device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
			}
		}
    }
}
