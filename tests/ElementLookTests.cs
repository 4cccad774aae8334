/*
 * Checks how an element's style becomes recorded draw calls: a filled background strip, a
 * highlight colour that replaces the back colour, a closed border strip, and a tinted,
 * semi-transparent image quad. Each test builds a TestChart, places elements with chart.Add,
 * changes style properties, then reads the device's recorded draws from chart.Draw(). Within one
 * element the draws come in the order background, image, border, and later elements follow earlier
 * ones. ImageFile writes real PNG files so that image sizes and textures come from actual files.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;

namespace XChart.Tests
{
    public class ElementLookTests
    {
        /// <summary>
        /// An image file of the given size, as the chart's default resource callback loads it.
        /// </summary>
        internal static string ImageFile(int width, int height)
        {
            // The size is part of the name, so every call with the same size writes the same file,
            // and both icons in a test can name one path.
            string path = Path.Combine(Path.GetTempPath(), "xchart-" + width + "x" + height + ".png");
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void BackgroundHighlightAndBorderAreDrawnOverThePosition()
        {
            using (TestChart chart = new TestChart())
            {
                LayoutManager element = chart.Add(new LayoutManager(), new Rectangle(10, 20, 30, 40));
                element.BaseStyle.BackColor = Color.Red;
                DrawRecord background = chart.Draw().Draws.Single();
                Assert.Equal(PrimitiveType.TriangleStrip, background.PrimitiveType);
                ColoredVertex[] corners = background.Vertices<ColoredVertex>();
                // The rectangle (10, 20, 30, 40) covers pixels 10 to 39 across and 20 to 59 down:
                // right = 10 + 30 - 1 = 39, bottom = 20 + 40 - 1 = 59. The strip order is
                // top-left, bottom-left, top-right, bottom-right.
                Assert.Equal(new[] { 10f, 10f, 39f, 39f }, corners.Select(v => v.X));
                Assert.Equal(new[] { 20f, 59f, 20f, 59f }, corners.Select(v => v.Y));
                Assert.All(corners, v => Assert.Equal(Color.Red.ToArgb(), v.Color));

                element.BaseStyle.HighlightingEnabled = true;
                element.BaseStyle.BorderDrawingEnabled = true;
                element.BaseStyle.BorderColor = Color.Blue;
                DrawRecord[] draws = chart.Draw().Draws.ToArray();
                // With highlighting on, the background draw is yellow rather than the red
                // BackColor set above.
                Assert.All(draws[0].Vertices<ColoredVertex>(), v => Assert.Equal(Color.Yellow.ToArgb(), v.Color));
                Assert.Equal(PrimitiveType.LineStrip, draws[1].PrimitiveType);
                // The border's vertices begin at index 4, right after the four background
                // vertices, so both draws appear to share one vertex range.
                Assert.Equal(4, draws[1].StartVertex);
                ColoredVertex[] border = draws[1].Vertices<ColoredVertex>();
                Assert.Equal(5, border.Length);
                // Five points with the last equal to the first close the outline as a single line
                // strip.
                Assert.Equal(border[0], border[4]);
                Assert.All(border, v => Assert.Equal(Color.Blue.ToArgb(), v.Color));
            }
        }

        [Fact]
        public void ImageIsDrawnTintedAndTransparentOverTheBackground()
        {
            using (TestChart chart = new TestChart())
            {
                IconElement icon = chart.Add(new IconElement(), new Rectangle(0, 0, 20, 10));
                icon.BaseStyle.Image.ImageDrawingEnabled = true;
                icon.BaseStyle.Image.ResourceIdentifier = ImageFile(8, 4);
                // ImageSize is taken from the loaded file, 8 by 4, not from the element's 20 by 10
                // rectangle.
                Assert.Equal(new Size(8, 4), icon.BaseStyle.Image.ImageSize);

                icon.BaseStyle.Image.UseImageColor = true;
                icon.BaseStyle.Image.ImageColor = Color.Green;
                icon.BaseStyle.Image.ImageTransparency = 128;
                icon.BaseStyle.BackColor = Color.White;
                icon.BaseStyle.BorderDrawingEnabled = true;
                DrawRecord[] draws = chart.Draw().Draws.ToArray();
                // Three draws: untextured background, textured image quad, untextured border. No
                // BorderColor is set here, so the border keeps black.
                Assert.Equal(3, draws.Length);
                Assert.Null(draws[0].Texture);
                Assert.All(draws[0].Vertices<ColoredVertex>(), v => Assert.Equal(Color.White.ToArgb(), v.Color));
                Assert.Null(draws[2].Texture);
                Assert.All(draws[2].Vertices<ColoredVertex>(), v => Assert.Equal(Color.Black.ToArgb(), v.Color));
                TextureColorVertex[] quad = draws[1].Vertices<TextureColorVertex>();
                // The texture coordinates run from 0 to 1 in both directions, so the whole image
                // is stretched over the quad.
                Assert.Equal(new[] { 0f, 0f, 1f, 1f }, quad.Select(v => v.U));
                Assert.Equal(new[] { 0f, 1f, 0f, 1f }, quad.Select(v => v.V));
                Assert.All(quad, v => Assert.Equal(Color.Green.ToArgb(), v.Color));
                // ImageTransparency 128 reaches the device as the alpha of the TextureFactor
                // colour, and the alpha stage is set to Modulate.
                Assert.Equal(128, Color.FromArgb(draws[1].GetRenderState<int>(RenderState.TextureFactor)).A);
                Assert.Equal((int)TextureOperation.Modulate, chart.Device.GetTextureStageState(0, TextureStage.AlphaOperation));

                // A later image is drawn opaque, and is drawn when enabled after its file was named.
                IconElement opaque = new IconElement();
                opaque.BaseStyle.Image.ResourceIdentifier = ImageFile(8, 4);
                chart.Add(opaque, new Rectangle(30, 0, 20, 10));
                opaque.BaseStyle.Image.ImageDrawingEnabled = true;
                // The first icon fills indices 0 to 2, so index 4 lies in the second icon's draws
                // and carries its texture. Alpha 255 shows that the first icon's transparency does
                // not carry over.
                DrawRecord later = chart.Draw().Draws[4];
                Assert.NotNull(later.Texture);
                Assert.Equal(255, Color.FromArgb(later.GetRenderState<int>(RenderState.TextureFactor)).A);
            }
        }

        [Fact]
        public void AVideoTextureIsDrawnAtOnce()
        {
            using (TestChart chart = new TestChart())
            {
                IconElement icon = chart.Add(new IconElement(), new Rectangle(0, 0, 20, 10));
                icon.BaseStyle.Image.ImageDrawingEnabled = true;
                Texture frame = DXUtils.TextureFromBitmap(chart.Device, new Bitmap(4, 4));
                // Records are cleared after the texture is created, so only calls made by the
                // VideoTexture assignment remain.
                chart.Device.ClearRecords();

                ((DrawingDirectX9)icon.Drawing).VideoTexture = frame;
                // Setting VideoTexture draws right away: the frame shows up as the image draw at
                // index 1, and exactly one present follows, with no call to chart.Draw().
                Assert.Same(frame, chart.Device.Draws[1].Texture);
                Assert.Single(chart.Device.Presents);
            }
        }
    }
}
