using System.Drawing;
using SlimDX.Direct3D9;
using SlimDX;

namespace torneTec.Visualization.Instruments.XChart
{
  /// <summary>
  /// Clipping uses four user clip planes in place of a scissor rectangle.
  /// </summary>
  public static class DXUtils
  {
    /// <summary>
    /// resets the clip rectangle
    /// </summary>
    /// <param name="device">the device for which the clip bounds should be reset</param>
    public static void ResetClipRectangle(Device device)
    {
      device.SetRenderState(RenderState.ClipPlaneEnable, 0);
    }

    /// <summary>
    /// sets a clip rectangle for the device
    /// </summary>
    /// <param name="device">the device for which the clip bounds should be set</param>
    /// <param name="clipRectangle">the clip bounds</param>
    public static void SetClipRectangle(Device device, Rectangle clipRectangle)
    {
      // An empty rectangle switches clipping off instead of clipping everything.
      if (clipRectangle == Rectangle.Empty)
      {
        device.SetRenderState(RenderState.ClipPlaneEnable, 0);
        return;
      }
      Vector3 p0, p1, p2;
      p0 = new Vector3();
      p1 = new Vector3();
      p2 = new Vector3();

      p0.X = clipRectangle.X;
      p1.X = clipRectangle.X;
      p2.X = clipRectangle.X;
      // Three points on x = Left, varying in y and z, define the left plane; their order fixes
      // which side is kept.
      p1.Y = 1;
      p2.Y = 1;
      p2.Z = 1;
      device.SetClipPlane(0, new Plane(p0, p1, p2));

      p0.X = clipRectangle.Right;
      p1.X = clipRectangle.Right;
      p2.X = clipRectangle.Right;
      // Flipping z reverses the winding, so the right plane keeps the opposite side from the left
      // one.
      p2.Z = -1;
      device.SetClipPlane(1, new Plane(p0, p1, p2));

      p0.X = 0;
      p0.Y = clipRectangle.Top;
      p0.Z = 0;
      p1.X = 1;
      p1.Y = clipRectangle.Top;
      p1.Z = 0;
      p2.X = 1;
      p2.Y = clipRectangle.Top;
      p2.Z = -1;
      device.SetClipPlane(2, new Plane(p0, p1, p2));

      p0.Y = clipRectangle.Bottom;
      p1.Y = clipRectangle.Bottom;
      p2.Y = clipRectangle.Bottom;
      p2.Z = 1;
      device.SetClipPlane(3, new Plane(p0, p1, p2));

      // The mask 65535 enables clip planes 0 to 15, not only the four set here.
      device.SetRenderState(RenderState.ClipPlaneEnable, 65535);
    }

    /// <summary>
    /// Round-trips through an in-memory BMP so Direct3D can load it with Texture.FromStream.
    /// </summary>
    static public Texture TextureFromBitmap(Device device, Bitmap bitmap)
    {
      System.IO.MemoryStream ms = new System.IO.MemoryStream();
      bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
      ms.Position = 0;
      return SlimDX.Direct3D9.Texture.FromStream(device, ms, Usage.None, Pool.Managed);
    }
  }
}
