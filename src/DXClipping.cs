/*
 * Restricts later drawing to the given rectangles by marking them in the stencil buffer and then
 * letting pixels pass only where that mark is. The clip stays in force until ResetClipRectangle
 * switches the stencil test off.
 */
using System;
using System.Linq;
using SlimDX.Direct3D9;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
  public class DXClipping
  {
    public static void SetClipRectangle(Device device, Rectangle[] clipRectangles)
    {
      device.SetRenderState(RenderState.StencilEnable, true);

      device.SetRenderState(RenderState.StencilFunc, Compare.Always);
      // Every pixel the rectangles cover gets the stencil value 7, whatever the buffer held
      // before.
      device.SetRenderState(RenderState.StencilRef, 7);
      device.SetRenderState(RenderState.StencilPass, StencilOperation.Replace);
      // Only the alpha channel is written, so the red rectangles mark the stencil without changing
      // the visible colours.
      device.SetRenderState(RenderState.ColorWriteEnable, ColorWriteEnable.Alpha); 
      
      foreach(Rectangle r in clipRectangles)
      {
        r.Offset(-1, -1);
        DXPrimitiveDrawing.DrawRectangle(device, r, Color.Red);
      }
      device.SetRenderState(RenderState.ColorWriteEnable, ColorWriteEnable.All);

      // From here on, a pixel is drawn only where the stencil holds 7, and Keep leaves that mark
      // unchanged for every further draw.
      device.SetRenderState(RenderState.StencilFunc, Compare.Equal);
      device.SetRenderState(RenderState.StencilPass, StencilOperation.Keep);
    }

    public static void ResetClipRectangle(Device device)
    {
      // Stencil values stay in the buffer; only the test is switched off.
      device.SetRenderState(RenderState.StencilEnable, false);
    }
  }
}
