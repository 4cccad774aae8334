/*
 * Checks the reference counting behind shared textures, point textures and fonts. Elements naming
 * the same image file share one texture. The texture's Tag (a ChartImageInfo) counts its users,
 * and the texture is disposed when the last user is removed from VisualElements. Fonts follow the
 * same pattern with an int count in Tag, and changing FontQuality disposes them, so the next draw
 * registers new ones.
 */
using System.Drawing;
using System.Linq;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;
using D3DFont = SlimDX.Direct3D9.Font;

namespace XChart.Tests
{
    public class SharedResourceTests
    {
        [Fact]
        public void ElementsShareOneTextureUntilTheLastIsRemoved()
        {
            using (TestChart chart = new TestChart())
            {
                string file = ElementLookTests.ImageFile(8, 8);
                IconElement first = chart.Add(new IconElement(), new Rectangle(0, 0, 10, 10));
                IconElement second = chart.Add(new IconElement(), new Rectangle(20, 0, 10, 10));
                first.BaseStyle.Image.ResourceIdentifier = file;
                second.BaseStyle.Image.ResourceIdentifier = file;
                // Naming the file loads the texture as soon as the identifier is set, with no
                // draw, and both elements end up with the same object.
                Texture texture = ((DrawingDirectX9)first.Drawing).Texture;
                Assert.Same(texture, ((DrawingDirectX9)second.Drawing).Texture);
                Assert.Equal(2, ((ChartImageInfo)texture.Tag).RefCount);

                chart.Chart.VisualElements.Remove(first);
                Assert.Equal(1, ((ChartImageInfo)texture.Tag).RefCount);
                chart.Chart.VisualElements.Remove(second);
                Assert.True(texture.IsDisposed);

                DirectXTextureManager manager = chart.Chart.DirectXAccess.TextureManager;
                Texture point = manager.RegisterPointTexture(SignalPointStyle.Square, 5);
                // A point texture is cached by style and size: the same pair returns the same
                // texture, and another size creates a new one.
                Assert.Same(point, manager.RegisterPointTexture(SignalPointStyle.Square, 5));
                Assert.NotSame(point, manager.RegisterPointTexture(SignalPointStyle.Square, 6));
            }
        }

        [Fact]
        public void EqualFontsAreSharedAndAQualityChangeRegistersThemAgain()
        {
            using (TestChart chart = new TestChart())
            {
                TextElement first = chart.Add(new TextElement { Text = "a" }, new Rectangle(0, 0, 50, 20));
                TextElement second = chart.Add(new TextElement { Text = "b" }, new Rectangle(0, 30, 50, 20));
                TextElement removed = chart.Add(new TextElement { Text = "c", Font = new System.Drawing.Font(FontFamily.GenericSerif, 20f) }, new Rectangle(0, 60, 50, 20));
                // The strings are drawn in the order the elements were added, so fonts[2] belongs
                // to the serif element.
                D3DFont[] fonts = chart.Draw().Strings.Select(s => s.Font).ToArray();
                Assert.Same(fonts[0], fonts[1]);
                // The two default-font elements share one font, and its Tag counts both.
                Assert.Equal(2, (int)fonts[0].Tag);

                chart.Chart.VisualElements.Remove(removed);
                // The serif font had only one user, so removing that element disposes it at once.
                Assert.True(fonts[2].IsDisposed);

                chart.Chart.DirectXAccess.FontQuality = FontQuality.Antialiased;
                D3DFont[] again = chart.Draw().Strings.Select(s => s.Font).ToArray();
                // After the quality change and a draw, the old shared font is disposed, and the
                // two remaining elements again share one new font with the new quality.
                Assert.True(fonts[0].IsDisposed);
                Assert.Same(again[0], again[1]);
                Assert.Equal(FontQuality.Antialiased, again[0].Description.Quality);
            }
        }
    }
}
