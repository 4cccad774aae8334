using System;
using System.Linq;
using SlimDX.Direct3D9;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
  /// <summary>
  /// Draws the navigation bar's slider handles as a shaded block of horizontal lines plus a
  /// one-pixel frame, each line's grey level lowered by deltaBrightness.
  /// </summary>
  public class ThumbDrawingDirectX9 : ThumbDrawing
  {
    public override void RenderThumb(IChartContainer container, int x, int y, int width, int height, int deltaBrightness, bool leftThumb, bool rightThumb, bool moveThumb)
    {
      Device device = container.DirectXAccess.Device;

      // All coordinates below are relative to the handle; this translation is undone by the
      // inverse translation at the end, so both must stay paired or later drawing is shifted.
      device.SetTransform(TransformState.World,
         device.GetTransform(TransformState.World) * SlimDX.Matrix.Translation(x, y, 0));

      // The cast requires the container to be a Navigationbar; any other container throws
      // InvalidCastException.
      int transparency = ((Navigationbar)container).RenderTransparenz;

      // Half the inner height: the row where the upper gradient ends and the lower one starts; for
      // height 21 it is 10.
      int middleRow = (height - 1)/ 2;

      int color = Math.Max(0, 35 - deltaBrightness);
      DXPrimitiveDrawing.DrawLine(device, 1, 0, width - 2, 0, Color.FromArgb(transparency, color, color, color));

      color = Math.Max(0, 255 - 76 - deltaBrightness);
      // Only this clamp takes effect, so a negative deltaBrightness can lift the value to at most
      // 255.
      color = Math.Min(255, 255 - 76 - deltaBrightness);
      DXPrimitiveDrawing.DrawLine(device, 2, 1, width - 3, 1, Color.FromArgb(transparency, color, color, color));

      // A fractional step; for height 21 it is 56 / 7 = 8. For heights 7 and 8 the divisor is zero
      // and the step infinite, but the single row is drawn before the step is taken.
      double step = 56.0 / ((middleRow - 1) - 2);
      double currcolorDouble = Math.Max(0, 255 - 108 - deltaBrightness);
      currcolorDouble = Math.Min(255, 255 - 108 - deltaBrightness);
      // Upper gradient: rows 2 to middleRow - 1, each darker by step than the one above.
      for (int yi = 2; yi <= middleRow - 1; yi++)
      {
        DXPrimitiveDrawing.DrawLine(device, 2, yi, width - 3, yi, Color.FromArgb(transparency, (int)currcolorDouble, (int)currcolorDouble, (int)currcolorDouble));
        currcolorDouble -= step;

      }

      // Also fractional; for height 21 it is 19 / 28, so the lower part darkens gently.
      step = 19.0 / ((height - 3) + middleRow);
      currcolorDouble = Math.Max(0, 255 - 185 - deltaBrightness);
      currcolorDouble = Math.Min(255, 255 - 185 - deltaBrightness);

      int skipRow = 0;
      if(moveThumb == true)
      {
        skipRow = 0;
      }

      // Lower gradient starts at middleRow, so it meets the upper gradient without a gap.
      for (int yi = middleRow; yi <= height - 3 - skipRow; yi++)
      {
        DXPrimitiveDrawing.DrawLine(device, 2, yi, width - 3, yi, Color.FromArgb(transparency, (int)currcolorDouble, (int)currcolorDouble, (int)currcolorDouble));
        currcolorDouble -= step;
      }


      color = Math.Max(0, 255 - 76 - deltaBrightness);
      color = Math.Min(255, 255 - 76 - deltaBrightness);
      // Inner bright frame: bottom line and both side lines, one pixel inside the outer edge.
      DXPrimitiveDrawing.DrawLine(device, 1, height - 2 - skipRow, width - 2, height - 2 - skipRow, Color.FromArgb(transparency, color, color, color));
      DXPrimitiveDrawing.DrawLine(device, 1, 1, 1, height - 3 - skipRow, Color.FromArgb(transparency, color, color, color));
      DXPrimitiveDrawing.DrawLine(device, width - 2, 1, width - 2, height - 3 - skipRow, Color.FromArgb(transparency, color, color, color));

      color = Math.Max(0, 35 - deltaBrightness);
      color = Math.Min(255, 35 - deltaBrightness);
      DXPrimitiveDrawing.DrawLine(device, 0, height - 1 - skipRow, width - 1, height - 1 - skipRow, Color.FromArgb(transparency, color, color, color));
      // The outer left edge is left open on a right handle and the outer right edge on a left
      // handle, so that side of the handle has no dark border.
      if (rightThumb == false)
      {
        DXPrimitiveDrawing.DrawLine(device, 0, 0, 0, height - 2, Color.FromArgb(transparency, color, color, color));
      }


      if (leftThumb == false)
      {
        DXPrimitiveDrawing.DrawLine(device, width - 1, 0, width - 1, height - 2, Color.FromArgb(transparency, color, color, color));
      }

      // Restores the world transform set before this method by applying the opposite translation.
      device.SetTransform(TransformState.World,
        device.GetTransform(TransformState.World) * SlimDX.Matrix.Translation(-x, -y, 0));
    }

  }
}
