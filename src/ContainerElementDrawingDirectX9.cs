using System;
using SlimDX.Direct3D9;
using System.Drawing;
namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Draws a container's child elements shifted to the container's position, optionally clipped
    /// to its on-screen area.
    /// </summary>
    public class ContainerElementDrawingDirectX9 : DrawingDirectX9
    {
        float m_zRotation;
        float m_yRotation;
        public ContainerElementDrawingDirectX9(BaseElement baseElement)
            : base(baseElement)
        {
        }

		/// <summary>
		/// Range 0 to 2π, i.e. one full turn in radians.
		/// </summary>
		[torneTec.Visualization.PropertyGrid.SpinButtonIncrement(0, 2 * Math.PI, 0, 2 * Math.PI)]
		public float ZRotation
		{
			get { return m_zRotation; }
			set
			{
				m_zRotation = value;
				this.BaseElement.Invalidate();
			}
		}
		[torneTec.Visualization.PropertyGrid.SpinButtonIncrement(0, 2 * Math.PI, 0, 2 * Math.PI)]
		public float YRotation
		{
			get { return m_yRotation; }
			set
			{
				m_yRotation = value;
				this.BaseElement.Invalidate();
			}
		}

        /// <summary>
        /// With Draw_AddOnly set, the container's own base drawing is skipped and only its children
        /// are drawn.
        /// </summary>
        public override void Draw(Rectangle rect, UpdateReason updateReason)
        {
            if ((updateReason & UpdateReason.Draw_AddOnly) != UpdateReason.Draw_AddOnly)
            {
                base.Draw(rect, updateReason);
            }

            ContainerElement ce = (ContainerElement)this.BaseElement;
            Device device = ce.DirectXAccess.Device;
            bool outerClipping = device.GetRenderState<bool>(RenderState.ScissorTestEnable);
            Rectangle outerScissorRect = device.ScissorRect;

            if (ce.ClippingEnabled)
            {
                // Position is in chart-container coordinates. The client offset moves it into the
                // coordinates the device scissor uses. Intersecting with the client area keeps the
                // clip inside the chart, and with an outer container's clip inside that one.
                Rectangle scissorRect = ce.Position;
                Point offset = ce.ChartContainer.GetClientOffset(null, true);
                scissorRect.Offset(-offset.X, -offset.Y);
                scissorRect = Rectangle.Intersect(scissorRect, ce.ChartClientPosition);
                if (outerClipping)
                {
                    scissorRect = Rectangle.Intersect(scissorRect, outerScissorRect);
                }
                // If the clip rectangle is empty, nothing of the container can be seen, so its
                // children are not drawn.
                if (!scissorRect.IsEmpty)
                {
                    device.ScissorRect = scissorRect;
                    device.SetRenderState(RenderState.ScissorTestEnable, true);
                }
                else
                {
                    return;
                }
            }

            if (!rect.IsEmpty)
            {
                // Children are drawn relative to the container, so the update rectangle is made
                // container-local. An empty rectangle stays empty.
                rect.Offset(-ce.Position.X, -ce.Position.Y);
            }

            SlimDX.Matrix matrix = device.GetTransform(TransformState.World);
            // The translation is applied after the current world transform, so nested containers
            // add up their offsets. The saved matrix is restored once the children are drawn.
            device.SetTransform(TransformState.World, matrix * SlimDX.Matrix.Translation(ce.Position.X, ce.Position.Y, 0));
            ce.VisualElements.Draw(rect, updateReason);
            device.SetTransform(TransformState.World, matrix);

            if (ce.ClippingEnabled)
            {
                // The outer clip, if any, holds again for what follows.
                device.ScissorRect = outerScissorRect;
                device.SetRenderState(RenderState.ScissorTestEnable, outerClipping);
            }
        }
    }
}
