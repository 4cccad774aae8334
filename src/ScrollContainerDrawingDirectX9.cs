/*
 * Draws a scroll container and then its children. Children are shifted left by the view's X
 * offset, so the container scrolls horizontally. The device's scissor state is saved, narrowed to
 * the container while the children draw, and then restored.
 */
using SlimDX;
using SlimDX.Direct3D9;
using System.Drawing;
namespace torneTec.Visualization.Instruments.XChart
{
	public class ScrollContainerDrawingDirectX9 : DrawingDirectX9
	{
		public ScrollContainerDrawingDirectX9(BaseElement baseElement)
			: base(baseElement)
		{
		}

		public override void Draw(Rectangle rect, UpdateReason updateReason)
		{
			base.Draw(rect, updateReason);

			ScrollContainer sc = (ScrollContainer)this.BaseElement;
			Device device = sc.DirectXAccess.Device;
			bool outerClipping = device.GetRenderState<bool>(RenderState.ScissorTestEnable);
			Rectangle outerScissorRect = device.ScissorRect;

			if (sc.ClippingEnabled)
			{
				// The client offset moves Position into the coordinates the device scissor uses;
				// an outer container's clip keeps it inside that one.
				Rectangle scissorRect = sc.Position;
				Point offset = sc.ChartContainer.GetClientOffset(null, true);
				scissorRect.Offset(-offset.X, -offset.Y);
				if (outerClipping)
					scissorRect = Rectangle.Intersect(scissorRect, outerScissorRect);
				device.ScissorRect = scissorRect;
				device.SetRenderState(SlimDX.Direct3D9.RenderState.ScissorTestEnable, true);
			}

			// Moves the update rectangle into child coordinates, the opposite of the translation
			// below.
			if (!rect.IsEmpty)
				rect.Offset(-sc.Position.X + sc.ViewRectangle.X, -sc.Position.Y); 
			
			SlimDX.Matrix matrix = device.GetTransform(TransformState.World);
			// For Position.X 100 and ViewRectangle.X 40, the children move right by 60, so a child
			// at x 40 shows at the container's left edge.
			device.SetTransform(TransformState.World, matrix * SlimDX.Matrix.Translation(sc.Position.X - sc.ViewRectangle.X, sc.Position.Y, 0));
			sc.VisualElements.Draw(rect, updateReason);
			device.SetTransform(TransformState.World, matrix);

			if (sc.ClippingEnabled)
			{
				// The outer clip, if any, holds again for what follows.
				device.ScissorRect = outerScissorRect;
				device.SetRenderState(SlimDX.Direct3D9.RenderState.ScissorTestEnable, outerClipping);
			}
		}
	}
}
