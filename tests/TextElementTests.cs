/*
 * Tests for TextElement and IconTextElement drawn on a TestChart, checking the recorded string
 * draws and textured quads. The text's rectangle is the element's position shrunk by the margin,
 * its format comes from the alignments, and its font is rebuilt whenever the element's font
 * changes. An icon element draws a textured quad and a border strip left of the text, and the text
 * keeps that place whether or not the icon file can be loaded.
 */
using System.Drawing;
using System.Linq;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;
using D3DFont = SlimDX.Direct3D9.Font;

namespace XChart.Tests
{
    public class TextElementTests
    {
        [Fact]
        public void TextIsDrawnInsideTheMarginWithItsAlignment()
        {
            using (TestChart chart = new TestChart())
            {
                TextElement text = chart.Add(new TextElement { Text = "Hello", Margin = 3, TextColor = Color.Red }, new Rectangle(10, 10, 100, 30));
                StringRecord drawn = chart.Draw().Strings.Single();
                // A margin of 3 on each side shrinks (10, 10, 100, 30) to (13, 13, 94, 24).
                Assert.Equal(new Rectangle(13, 13, 94, 24), drawn.Rectangle);
                // Centred both ways is the default, and WordBreak is always added.
                Assert.Equal(DrawTextFormat.Center | DrawTextFormat.VerticalCenter | DrawTextFormat.WordBreak, drawn.Format);
                Assert.Equal(Color.Red.ToArgb(), drawn.Color);

                text.TextAlignmentHorizontal = AlignmentHorizontal.Right;
                text.TextAlignmentVertical = AlignmentVertical.Bottom;
                Assert.Equal(DrawTextFormat.Right | DrawTextFormat.Bottom | DrawTextFormat.WordBreak, chart.Draw().Strings.Single().Format);
            }
        }

        [Fact]
        public void AFontChangeDrawsWithTheNewFont()
        {
            using (TestChart chart = new TestChart())
            {
                TextElement text = chart.Add(new TextElement { Text = "Hello" }, new Rectangle(10, 10, 100, 30));
                System.Drawing.Font first = text.Font;
                D3DFont old = chart.Draw().Strings.Single().Font;
                text.Font = new System.Drawing.Font(FontFamily.GenericSansSerif, 30f, GraphicsUnit.Pixel);
                D3DFont drawn = chart.Draw().Strings.Single().Font;
                // Changing the font disposes the Direct3D font built from the old one.
                Assert.True(old.IsDisposed);
                Assert.Equal(text.Font.Height, drawn.Description.Height);

                // The element's font is not disposed under it: switching back draws with it again.
                text.Font = first;
                // The first font still works after a font change, since its height is read and
                // used again.
                Assert.Equal(first.Height, chart.Draw().Strings.Single().Font.Description.Height);
            }
        }

        [Fact]
        public void IconTextDrawsTheIconWithItsBorderLeftOfTheText()
        {
            using (TestChart chart = new TestChart())
            {
                IconTextElement element = new IconTextElement { Text = "Label", Margin = 2, IconSize = 16, IconBorderColor = Color.Blue };
                element.IconPath = ElementLookTests.ImageFile(16, 16);
                chart.Add(element, new Rectangle(10, 20, 120, 30));
                Device device = chart.Draw();

                // The icon is the only textured draw.
                DrawRecord icon = device.Draws.Single(d => d.Texture != null);
                Assert.Equal(4, icon.StartVertex);
                TextureColorVertex[] quad = icon.Vertices<TextureColorVertex>();
                // The 16-pixel icon runs from 12 to 27, the position's left plus the margin of 2;
                // its vertices go top left, bottom left, top right, bottom right.
                Assert.Equal(new[] { 12f, 12f, 27f, 27f }, quad.Select(v => v.X));
                Assert.Equal(new[] { 22f, 37f, 22f, 37f }, quad.Select(v => v.Y));
                DrawRecord border = device.Draws.Last();
                Assert.Equal(PrimitiveType.LineStrip, border.PrimitiveType);
                Assert.Equal(9, border.StartVertex);
                Assert.All(border.Vertices<ColoredVertex>(), v => Assert.Equal(Color.Blue.ToArgb(), v.Color));
                // The text starts right after the icon at 12 + 16 = 28; its width is 120 - 2 * 2 -
                // 16 = 100 and its height 30 - 2 * 2 = 26.
                Assert.Equal(new Rectangle(28, 22, 100, 26), device.Strings.Single().Rectangle);

                // Without the icon file the icon and its border go, the text keeps its place.
                element.IconPath = "missing.png";
                device = chart.Draw();
                Assert.DoesNotContain(device.Draws, d => d.Texture != null);
                Assert.Equal(new Rectangle(28, 22, 100, 26), device.Strings.Single().Rectangle);
            }
        }
    }
}
