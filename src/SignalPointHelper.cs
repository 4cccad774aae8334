/*
 * Draws a white, antialiased point marker of a given style into a square bitmap on a transparent
 * background. It then turns the bitmap into a Direct3D texture by writing it as a BMP to memory
 * and loading it from there. Being white, the marker can take a colour when it is drawn.
 */
using System.IO;
using SlimDX.Direct3D9;
using System.Drawing;
using System.Drawing.Imaging;
namespace torneTec.Visualization.Instruments.XChart
{
    public class SignalPointHelper
    {
        public static Texture CreatePointTexture(Device device, SignalPointStyle pointStyle, int size)
        {
            Texture pointTexture = null;

            // A square bitmap of size by size pixels; size must be positive for the Bitmap
            // constructor.
            Bitmap pointBitmap = new Bitmap(size, size);
            Graphics bitmapGraphics = Graphics.FromImage(pointBitmap);
            // A transparent background, so only the marker shape is visible in the texture.
            bitmapGraphics.Clear(Color.Transparent);
            bitmapGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Pen pointPen = new Pen(Color.White, 1);

            // Every shape is drawn within 0 to size-2, leaving a margin on the right and bottom
            // for the outline and antialiasing. A style outside these cases leaves the bitmap
            // empty.
            switch (pointStyle)
            {
                case SignalPointStyle.Point:
                    bitmapGraphics.FillEllipse(Brushes.White, new Rectangle(0, 0, size - 2, size - 2));
                    break;
                case SignalPointStyle.OpenPoint:
                    bitmapGraphics.DrawEllipse(pointPen, new Rectangle(0, 0, size - 2, size - 2));
                    break;
                case SignalPointStyle.Square:
                    bitmapGraphics.FillRectangle(Brushes.White, new Rectangle(0, 0, size - 2, size - 2));
                    break;
                case SignalPointStyle.OpenSquare:
                    bitmapGraphics.DrawRectangle(pointPen, new Rectangle(0, 0, size - 2, size - 2));
                    break;
                case SignalPointStyle.Diamond:
                    // For size 10, polyDimension is 8 and the diamond points are (4,0), (8,4),
                    // (4,8), (0,4); the last point closes the outline.
                    int polyDimension = size - 2;
                    Point[] diamondPoints = new Point[]
                                         {
                                             new Point(polyDimension / 2, 0),
                                             new Point(polyDimension, polyDimension / 2),
                                             new Point(polyDimension / 2, polyDimension),
                                             new Point(0, polyDimension / 2),
                                             new Point(polyDimension / 2, 0)
                                         };
                    bitmapGraphics.FillPolygon(Brushes.White, diamondPoints);
                    break;
                case SignalPointStyle.OpenDiamond:
                    polyDimension = size - 2;
                    Point[] openDiamondPoints = new Point[]
                                         {
                                             new Point(polyDimension / 2, 0),
                                             new Point(polyDimension, polyDimension / 2),
                                             new Point(polyDimension / 2, polyDimension),
                                             new Point(0, polyDimension / 2),
                                             new Point(polyDimension / 2, 0)
                                         };
                    bitmapGraphics.DrawPolygon(pointPen, openDiamondPoints);
                    break;
                case SignalPointStyle.Triangle:
                    polyDimension = size - 2;
                    // The apex sits at the top centre and the base runs along the bottom; for size
                    // 10 the points are (4,0), (8,8), (0,8).
                    Point[] triPoints = new Point[]
                       {
                           new Point(polyDimension / 2, 0),
                           new Point(polyDimension, polyDimension),
                           new Point(0, polyDimension),
                           new Point(polyDimension / 2, 0)
                       };
                    bitmapGraphics.FillPolygon(Brushes.White, triPoints);
                    break;
                case SignalPointStyle.OpenTriangle:
                    polyDimension = size - 2;
                    Point[] openTriangle = new Point[]
                       {
                           new Point(polyDimension / 2, 0),
                           new Point(polyDimension, polyDimension),
                           new Point(0, polyDimension),
                           new Point(polyDimension / 2, 0)
                       };
                    bitmapGraphics.DrawPolygon(pointPen, openTriangle);
                    break;
                case SignalPointStyle.Letter:
                    // The font height is size-1 pixels so the character nearly fills the bitmap;
                    // the font is disposed straight after.
                    System.Drawing.Font letterFont = new System.Drawing.Font("Arial", size - 1, GraphicsUnit.Pixel);
                    bitmapGraphics.DrawString("5", letterFont, Brushes.White, new Rectangle(0, 0, size - 2, size - 2));
                    letterFont.Dispose();
                    break;
            }
            bitmapGraphics.Dispose();

            // The bitmap goes through a BMP stream because the texture is loaded with
            // Texture.FromStream.
            MemoryStream memStream = new MemoryStream();
            pointBitmap.Save(memStream, System.Drawing.Imaging.ImageFormat.Bmp);
            pointBitmap.Dispose();

            // The stream is rewound after Save so the loader reads from the start.
            memStream.Position = 0;
            // The texture is created in the default pool with no special usage.
            pointTexture = Texture.FromStream(device, memStream, Usage.None, Pool.Default);

            memStream.Dispose();
            pointPen.Dispose();

            return pointTexture;
        }
    }
}
