using System;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Small geometry helpers of the drawings.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Rounds each edge of the rectangle to the nearest pixel.
        /// </summary>
        public static Rectangle RectangleFtoRectangle(RectangleF rect)
        {
            return Rectangle.FromLTRB((int)Math.Round(rect.Left), (int)Math.Round(rect.Top), (int)Math.Round(rect.Right), (int)Math.Round(rect.Bottom));
        }

        /// <summary>
        /// Turns the rectangle by 90 degrees about its centre (width and height swap) and returns
        /// that centre.
        /// </summary>
        public static Point SwitchRectangleDirection(ref Rectangle rect)
        {
            Point center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            rect = new Rectangle(center.X - rect.Height / 2, center.Y - rect.Width / 2, rect.Height, rect.Width);
            return center;
        }

        /// <summary>
        /// Arc tangent by a first-order approximation (error below 0.005 rad); infinite values give
        /// ±π/2.
        /// </summary>
        public static float ArcTanFast(float x)
        {
            if (x > 1f)
            {
                return (float)(Math.PI / 2) - ArcTanFast(1f / x);
            }
            if (x < -1f)
            {
                return (float)(-Math.PI / 2) - ArcTanFast(1f / x);
            }
            return x * ((float)(Math.PI / 4) + 0.273f * (1f - Math.Abs(x)));
        }

        /// <summary>
        /// Returns a copy of the rectangle grown by value on every side (shrunk for a negative
        /// value).
        /// </summary>
        public static Rectangle AddInflate(this Rectangle rect, int value)
        {
            rect.Inflate(value, value);
            return rect;
        }
    }
}
