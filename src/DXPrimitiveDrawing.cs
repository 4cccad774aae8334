using System.Drawing;
using System.Drawing.Imaging;

using SlimDX;
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
    public static class DXPrimitiveDrawing
    {
        #region internal member

        /// <summary>
        /// Shared by both line methods, so they are not safe to call from several threads at once.
        /// </summary>
        static ColoredVertex[] m_Verts = new ColoredVertex[6];

        #endregion

        #region public methods for drawing primitives

        /// <summary>
        /// Draws a filled, colored rectangle without any transformation
        /// </summary>
        /// <param name="device">The device to use for drawing.</param>
        /// <param name="rect">The rectangle.</param>
        /// <param name="color">The color.</param>
        public static void DrawRectangle(Device device, Rectangle rect, Color color)
        {
            DrawRectangle(device, rect.X, rect.Y, rect.Width, rect.Height, color);
        }

        /// <summary>
        /// Draws a filled, colored rectangle without any transformation
        /// </summary>
        /// <param name="device">The device to use for drawing.</param>
        /// <param name="x">The left X coordinate.</param>
        /// <param name="y">The top Y coordinate.</param>
        /// <param name="width">The rectangle width.</param>
        /// <param name="height">The rectangle height.</param>
        /// <param name="color">The color.</param>
        public static void DrawRectangle(Device device, int x, int y, int width, int height, Color color)
        {
            // Two triangles, 0-1-2 and 3-4-5, sharing the diagonal from top left to bottom right.
            ColoredVertex[] verts = new ColoredVertex[6];

            int val = color.ToArgb();

            float z = 0;

            // Z of vertex 0 is left at the default of zero, which equals z here.
            verts[0].X = x;
            verts[0].Y = y;
            verts[0].Color = val;

            verts[1].Z = z;
            verts[1].X = x + width;
            verts[1].Y = y + height;
            verts[1].Color = val;

            verts[2].Z = z;
            verts[2].X = x;
            verts[2].Y = y + height;
            verts[2].Color = val;

            verts[3].Z = z;
            verts[3].X = x + width;
            verts[3].Y = y + height;
            verts[3].Color = val;

            verts[4].Z = z;
            verts[4].X = x;
            verts[4].Y = y;
            verts[4].Color = val;

            verts[5].Z = z;
            verts[5].X = x + width;
            verts[5].Y = y;
            verts[5].Color = val;

            // 0---5
            // |\  |
            // | \ |
            // |  \|
            // 2---3
            // \   /
            //  \ /
            //   1,4


            VertexFormat prevFormat = device.VertexFormat;
            device.VertexFormat = ColoredVertex.Format;

            device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, verts);

            device.VertexFormat = prevFormat;
        }

        /// <summary>
        /// Draws a colored line between the specified points
        /// </summary>
        /// <param name="device">The device to use for drawing lines.</param>
        /// <param name="x1">X coordinate of first point.</param>
        /// <param name="y1">Y ccoordinate of first point.</param>
        /// <param name="x2">X ccoordinate of second point.</param>
        /// <param name="y2">Y ccoordinate of second point.</param>
        /// <param name="color">The color.</param>
        public static void DrawLine(Device device, int x1, int y1, int x2, int y2, Color color)
        {
            int c = color.ToArgb();

            int i = 0;
            int j = 0;

            // Horizontal and vertical lines are extended by one pixel at the end so the last pixel
            // is also drawn; diagonal lines are not extended.
            if (y1 == y2)
                i = 1;
            else if (x1 == x2)
                j = 1;

            m_Verts[0].X = x1;
            m_Verts[0].Y = y1;
            m_Verts[0].Color = c;

            m_Verts[1].X = x2 + i;
            m_Verts[1].Y = y2 + j;
            m_Verts[1].Color = c;

            VertexFormat prevFormat = device.VertexFormat;
            device.VertexFormat = ColoredVertex.Format;


            device.DrawUserPrimitives(PrimitiveType.LineList, 1, m_Verts);

            device.VertexFormat = prevFormat;
        }

        /// <summary>
        /// Draws a colored line between the specified points
        /// </summary>
        /// <param name="device">The device to use for drawing lines.</param>
        /// <param name="x1">X coordinate of first point.</param>
        /// <param name="y1">Y ccoordinate of first point.</param>
        /// <param name="x2">X ccoordinate of second point.</param>
        /// <param name="y2">Y ccoordinate of second point.</param>
        /// <param name="color">The color.</param>
        public static void DrawLineNotTransformed(Device device, int x1, int y1, int x2, int y2, Color color)
        {
            int c = color.ToArgb();

            int i = 0;
            int j = 0;

            if (y1 == y2)
                i = 1;
            else if (x1 == x2)
                j = 1;

            m_Verts[0].X = x1;
            m_Verts[0].Y = y1;
            m_Verts[0].Color = c;

            m_Verts[1].X = x2 + i;
            m_Verts[1].Y = y2 + j;
            m_Verts[1].Color = c;

            device.DrawUserPrimitives(PrimitiveType.LineList, 1, m_Verts);
        }

        #endregion

        #region public methods for drawing with textures

        /// <summary>
        /// Draws a textured bitmap with specified position and dimensions
        /// </summary>
        public static void DrawBitmap(DirectXAccess dxAccess, Bitmap bitmap, int x, int y, int width, int height, Color color)
        {
            // create texture from the bitmap
            Texture texture = DXUtils.TextureFromBitmap(dxAccess.Device, bitmap);

            DrawTexture(dxAccess, texture, x, y, width, height, color);

            texture.Dispose();
        }

        /// <summary>
        /// Draws a textured bitmap with specified position and dimensions
        /// </summary>
        public static void DrawBitmap(DirectXAccess dxAccess, Bitmap bitmap, Rectangle pos, Color color)
        {
            DrawBitmap(dxAccess, bitmap, pos.X, pos.Y, pos.Width, pos.Height, color);
        }


        public static void DrawTexture(DirectXAccess dxAccess, Texture texture, Rectangle pos, Color color)
        {
            // Moves the quad up and left by one pixel; the overload below takes coordinates as
            // given.
            DrawTexture(dxAccess, texture, pos.X - 1, pos.Y - 1, pos.Width, pos.Height, color);
        }

        /// <summary>
        /// Draws a texture with specified position and dimensions
        /// </summary>
        public static void DrawTexture(DirectXAccess dxAccess, Texture texture, int x, int y, int width, int height, Color color)
        {
            // Four vertices in strip order 0,1,2,3 form the two triangles of the quad, with UV
            // 0..1 mapping the whole texture onto it.
            TextureColorVertex[] verts = new TextureColorVertex[4];

            int val = color.ToArgb();

            float z = 0;

            verts[0].X = x;
            verts[0].Y = y;
            verts[0].Color = val;

            verts[1].Z = z;
            verts[1].X = x;
            verts[1].Y = y + height;
            verts[1].Color = val;

            verts[2].Z = z;
            verts[2].X = x + width;
            verts[2].Y = y;
            verts[2].Color = val;

            verts[3].Z = z;
            verts[3].X = x + width;
            verts[3].Y = y + height;
            verts[3].Color = val;

            verts[0].U = 0.0f;
            verts[0].V = 0.0f;

            verts[1].U = 0.0f;
            verts[1].V = 1.0f;

            verts[2].U = 1.0f;
            verts[2].V = 0.0f;

            verts[3].U = 1.0f;
            verts[3].V = 1.0f;

            // 0---2
            // |\  |
            // | \ |
            // |  \|      Z = 0 (nearest to screen)
            // 1---3

            dxAccess.SetVertexDeclarationPositionColorTexture();

            // activate texture...
            dxAccess.Device.SetTexture(0, texture);

            // draw primitive
            dxAccess.Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, verts);

            // remove texture out of sampler
            dxAccess.Device.SetTexture(0, null);
        }

        #endregion
    }

    /// <summary>
    /// Structure for a vertex with a position and a color value.
    /// </summary>
    public struct ColoredVertex
    {
        /// <summary>
        /// Normal format of fixed function pipeline
        /// </summary>
        public const VertexFormat Format = VertexFormat.Position | VertexFormat.Diffuse;
        /// <summary>
        /// Position then colour, the layout Format describes, so the field order must not change.
        /// </summary>
        Vector3 m_Position;
        private int m_Color;

        /// <summary>
        /// Construktor
        /// </summary>
        public ColoredVertex(Vector3 pos, int color)
        {
            m_Position = pos;
            m_Color = color;
        }

        /// <summary>
        /// Construktor
        /// </summary>
        public ColoredVertex(Vector3 pos, Color color)
        {
            m_Position = pos;
            m_Color = color.ToArgb();
        }
        
        /// <summary>
        /// Construktor
        /// </summary>
        public ColoredVertex(float x, float y, float z, int color)
        {
            m_Position.X = x;
            m_Position.Y = y;
            m_Position.Z = z;
            m_Color = color;
        }

        /// <summary>
        /// Construktor
        /// </summary>
        public ColoredVertex(float x, float y, float z, Color color)
        {
            m_Position.X = x;
            m_Position.Y = y;
            m_Position.Z = z;
            m_Color = color.ToArgb();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the x.
        /// </summary>
        /// <value>The x.</value>
        public float X
        {
            get { return m_Position.X; }
            set { m_Position.X = value; }
        }

        /// <summary>
        /// Gets or sets the y.
        /// </summary>
        /// <value>The y.</value>
        public float Y
        {
            get { return m_Position.Y; }
            set { m_Position.Y = value; }
        }

        /// <summary>
        /// Gets or sets the z.
        /// </summary>
        /// <value>The z.</value>
        public float Z
        {
            get { return m_Position.Z; }
            set { m_Position.Z = value; }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public int Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        #endregion
    }
}
