using System.Drawing;
using System.Linq;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;

namespace XChart.Tests
{
    public class ChartWindowTests
    {
        [Fact]
        public void DrawingClearsDrawsTheElementsAndPresentsTheWindow()
        {
            using (TestChart chart = new TestChart())
            {
                TextElement title = chart.Add(new TextElement { Text = "Title" }, new Rectangle(10, 10, 100, 20));
                Device device = chart.Draw();

                Assert.Single(device.Clears);
                Assert.Equal("Title", device.Strings.Single().Text);
                Assert.Equal(Rectangle.Empty, device.Presents.Single().SourceRectangle);
            }
        }
    }
}
