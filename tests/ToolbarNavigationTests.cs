/*
 * Tests for ChartToolbar and Navigationbar drawn on a TestChart. A visible toolbar draws a
 * snapshot texture of its control as one quad at its position, while a hidden one draws only its
 * open arrow, and that only while its icon is visible. A change of size or control drops the old
 * snapshot for a new one. The navigation bar draws three thumbs as line lists, each under its own
 * world translation built from parent, bar and thumb offsets, and restores the world transform
 * afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;

namespace XChart.Tests
{
    public class ToolbarNavigationTests
    {
        static DrawRecord Quad(Device device)
        {
            // Exactly one draw is expected, a textured triangle strip.
            DrawRecord quad = device.Draws.Single();
            Assert.Equal(PrimitiveType.TriangleStrip, quad.PrimitiveType);
            Assert.NotNull(quad.Texture);
            return quad;
        }

        // The quad's corners as DrawTexture lays them: top left, then bottom right.
        static Rectangle Corners(DrawRecord quad)
        {
            TextureColorVertex[] v = quad.Vertices<TextureColorVertex>();
            // FromLTRB turns the bottom-right corner into width and height, so (19, 9) to (139,
            // 33) gives a width of 120.
            return Rectangle.FromLTRB((int)v[0].X, (int)v[0].Y, (int)v[3].X, (int)v[3].Y);
        }

        [Fact]
        public void VisibleToolbarDrawsTheControlSnapshotAtItsPosition()
        {
            using (TestChart chart = new TestChart())
            {
                // Added before it has a size, it draws nothing until it gets one.
                ChartToolbar toolbar = new ChartToolbar(new ToolStrip());
                chart.Chart.VisualElements.Add(toolbar);
                // A toolbar without a size draws nothing at all.
                Assert.Empty(chart.Draw().Draws);
                toolbar.Position = new Rectangle(20, 10, 120, 24);
                DrawRecord quad = Quad(chart.Draw());

                // DrawTexture(Rectangle) moves the quad up and left by one pixel.
                Assert.Equal(new Rectangle(19, 9, 120, 24), Corners(quad));
                // The snapshot texture is as large as the toolbar's position: 120 by 24.
                Assert.Equal(120, quad.Texture.GetSurfaceLevel(0).Description.Width);
                Assert.Equal(24, quad.Texture.GetSurfaceLevel(0).Description.Height);
            }
        }

        [Fact]
        public void HiddenToolbarDrawsTheOpenArrowOnlyWhenItsIconIsVisible()
        {
            using (TestChart chart = new TestChart())
            {
                ChartToolbar toolbar = chart.Add(new ChartToolbar(new ToolStrip()), new Rectangle(20, 10, 120, 24));
                toolbar.OpenButtonPosition = new Rectangle(150, 12, 16, 16);
                toolbar.ToolbarVisible = false;
                toolbar.OpenIconVisible = true;
                // DrawBitmap places the arrow as given, unlike DrawTexture(Rectangle).
                Assert.Equal(new Rectangle(150, 12, 16, 16), Corners(Quad(chart.Draw())));

                // With the toolbar hidden and its icon turned off, nothing is left to draw.
                toolbar.OpenIconVisible = false;
                Assert.Empty(chart.Draw().Draws);
            }
        }

        [Fact]
        public void ToolbarChangesTakeANewSnapshotAndReleaseTheOldOne()
        {
            using (TestChart chart = new TestChart())
            {
                ChartToolbar toolbar = chart.Add(new ChartToolbar(new ToolStrip()), new Rectangle(20, 10, 120, 24));
                Texture first = Quad(chart.Draw()).Texture;

                toolbar.Position = new Rectangle(20, 10, 200, 30);
                Texture resized = Quad(chart.Draw()).Texture;
                // A resize disposes the old snapshot; the new one is 200 wide, like the new
                // position.
                Assert.True(first.IsDisposed);
                Assert.Equal(200, resized.GetSurfaceLevel(0).Description.Width);

                toolbar.ToolbarControl = new Panel();
                // A new control disposes the snapshot at once, before any draw, and the next draw
                // takes a new texture.
                Assert.True(resized.IsDisposed);
                Assert.NotSame(resized, Quad(chart.Draw()).Texture);
            }
        }

        [Fact]
        public void NavigationbarDrawsItsThumbsAroundTheSelectedRange()
        {
            using (TestChart chart = new TestChart())
            {
                ContainerElement parent = chart.Add(new ContainerElement(), new Rectangle(30, 20, 300, 100));
                Navigationbar bar = new Navigationbar { RenderTransparenz = 128, SelectionStart = 50, SelectionEnd = 120 };
                bar.Position = new Rectangle(10, 40, 200, 21);
                parent.VisualElements.Add(bar);

                SlimDX.Matrix before = chart.Device.GetTransform(TransformState.World);
                Device device = chart.Draw();
                // Drawing the thumbs leaves the device's world transform as it found it.
                Assert.Equal(before, chart.Device.GetTransform(TransformState.World));

                // Each thumb is drawn in its own world translation: parent + bar + thumb offset.
                int left = 30 + 10 + 50, right = 30 + 10 + 120, top = 20 + 40;
                // Line lists are grouped by the translation in their world matrix, one group per
                // thumb.
                var thumbs = device.Draws.Where(d => d.PrimitiveType == PrimitiveType.LineList)
                    .GroupBy(d => new Point((int)d.World.M41, (int)d.World.M42))
                    .ToDictionary(g => g.Key, g => g.SelectMany(d => d.Vertices<ColoredVertex>()).ToArray());
                Assert.Equal(3, thumbs.Count);
                // The left thumb lies just before the selection and is closed on its left, the
                // right thumb after it and closed on its right; the middle thumb spans the 70
                // pixels of the selection and is closed on both sides.
                AssertThumb(thumbs[new Point(left - Navigationbar.ThumbWidth, top)], Navigationbar.ThumbWidth, true, false);
                AssertThumb(thumbs[new Point(right, top)], Navigationbar.ThumbWidth, false, true);
                AssertThumb(thumbs[new Point(left, top)], right - left, true, true);

                // A bar 8 pixels high draws its thumbs too.
                bar.Position = new Rectangle(10, 40, 200, 8);
                // Even at 8 pixels high the bar still draws its thumbs.
                Assert.NotEmpty(chart.Draw().Draws);
            }
        }

        // Lines lie within the thumb in the bar's alpha, the lower gradient darkens downwards;
        // the dark outer side edges show only where the thumb is closed.
        static void AssertThumb(ColoredVertex[] vertices, int width, bool leftEdge, bool rightEdge)
        {
            // The bar's height of 21 in the test above.
            const int height = 21;
            Assert.All(vertices, v =>
            {
                Assert.InRange(v.X, 0, width);
                Assert.InRange(v.Y, 0, height);
                // Every line takes the bar's RenderTransparenz of 128 as its alpha.
                Assert.Equal(128, Color.FromArgb(v.Color).A);
            });
            Func<int, int> row = y => Color.FromArgb(vertices.First(v => v.Y == y).Color).R;
            // The red channel at row 18 must be below that at row 10: the lower gradient gets
            // darker downwards.
            Assert.True(row(18) < row(10));
            var dark = vertices.Where(v => Color.FromArgb(v.Color).R == 35).ToArray();
            // Line-list vertices come in pairs; a dark pair spanning more than 21 / 2 = 10 pixels
            // in y is a vertical edge, and its second vertex gives the edge's x.
            var edges = Enumerable.Range(0, dark.Length / 2)
                .Where(i => Math.Abs(dark[2 * i].Y - dark[2 * i + 1].Y) > height / 2)
                .Select(i => dark[2 * i + 1].X).ToArray();
            Assert.Equal(leftEdge, edges.Contains(0));
            Assert.Equal(rightEdge, edges.Contains(width - 1));
            // No other dark vertical lines are allowed: one per closed side.
            Assert.Equal((leftEdge ? 1 : 0) + (rightEdge ? 1 : 0), edges.Length);
        }
    }
}
