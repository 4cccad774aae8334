/*
 * Checks the chart window's frame cycle against what its device records. Each frame has one clear,
 * the elements' draws and a present. Partial draws are limited to a rectangle. The back buffer and
 * projection follow the window size and settings. One device is shared between charts until the
 * last chart is disposed.
 */
using System;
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
                chart.Add(new TextElement { Text = "Title" }, new Rectangle(10, 10, 100, 20));
                chart.Add(new TextElement { Text = "Far" }, new Rectangle(300, 200, 50, 20));
                Device device = chart.Draw();

                Assert.Single(device.Clears);
                Assert.Equal(new[] { "Title", "Far" }, device.Strings.Select(s => s.Text));
                // A full draw presents with an empty source rectangle, meaning the whole window.
                Assert.Equal(Rectangle.Empty, device.Presents.Single().SourceRectangle);

                // A partial draw draws the elements meeting the rectangle and presents only it.
                device.ClearRecords();
                Rectangle part = new Rectangle(0, 0, 50, 50);
                // Title's rectangle (10, 10, 100, 20) meets the part; Far's at (300, 200) does
                // not.
                chart.Chart.DrawImmediately(part, UpdateReason.Draw_Invalide, true, false);
                Assert.Equal("Title", device.Strings.Single().Text);
                Assert.Equal(part, device.Presents.Single().SourceRectangle);
                Assert.Equal(part, device.Presents.Single().DestinationRectangle);
            }
        }

        [Fact]
        public void ResizeAndProjectionFollowTheWindow()
        {
            // Perspective at 60 degrees, set before the handle exists.
            using (TestChart chart = new TestChart(400, 300, c => { c.DirectXAccess.UseOrthogonalProjection = false; c.DirectXAccess.ProjectionAngle = 60; }))
            {
                // Resizing after creation gives the swap chain a back buffer of the new size.
                chart.Chart.Size = new Size(200, 100);
                Device device = chart.Draw();
                SwapChain swapChain = device.Presents.Single().SwapChain;
                Assert.Equal(200, swapChain.GetBackBuffer(0).Description.Width);
                Assert.Equal(100, swapChain.GetBackBuffer(0).Description.Height);
                // M34 of 1 carries depth into w for the perspective divide; M22 is the cotangent
                // of half the 60-degree angle, about 1.732.
                Assert.Equal(1f, device.GetTransform(TransformState.Projection).M34);
                Assert.Equal(1 / Math.Tan(Math.PI / 6), device.GetTransform(TransformState.Projection).M22, 4);
                // The near plane lies before the eye, so depth follows the distance.
                Assert.NotEqual(0f, device.GetTransform(TransformState.Projection).M43);

                chart.Chart.DirectXAccess.UseOrthogonalProjection = true;
                chart.Draw();
                // Orthogonal: one unit a pixel.
                Assert.Equal(2f / 200, device.GetTransform(TransformState.Projection).M11, 5);
                // Without perspective, M34 of 0 leaves depth out of w.
                Assert.Equal(0f, device.GetTransform(TransformState.Projection).M34);

                chart.Chart.DirectXAccess.MultiSampleEnabled = true;
                // The setting reaches the render state at once, without a draw.
                Assert.True(device.GetRenderState<bool>(RenderState.MultisampleAntialias));
                // A signal sets it back to the chart's setting for what is drawn after it.
                ChartAxis xAxis = chart.Add(new ChartAxis(), new Rectangle(20, 80, 180, 20));
                ChartAxis yAxis = chart.Add(new ChartAxis { Horizontal = false }, new Rectangle(0, 0, 20, 80));
                chart.Add(new ChartSignal { XAxis = xAxis, YAxis = yAxis }, new Rectangle(20, 0, 180, 80))
                    .SetData(new double[] { 1, 2 }, new double[] { 1, 2 }, new double[2], new int[2]);
                // Added after the signal, so its background is the last recorded draw.
                chart.Add(new LayoutManager(), new Rectangle(0, 0, 10, 10)).BaseStyle.BackColor = Color.Red;
                Assert.True(chart.Draw().Draws.Last().GetRenderState<bool>(RenderState.MultisampleAntialias));
                chart.Chart.DirectXAccess.MultiSampleEnabled = false;
                Assert.False(device.GetRenderState<bool>(RenderState.MultisampleAntialias));
            }
        }

        [Fact]
        public void ChartsShareTheDeviceUntilTheLastIsDisposed()
        {
            // Not in a using block, so it can be disposed by hand while second is still alive.
            TestChart first = new TestChart();
            using (TestChart second = new TestChart())
            {
                // Both charts draw through one device.
                Assert.Same(first.Device, second.Device);
                Device device = first.Device;
                first.Dispose();

                second.Add(new TextElement { Text = "Still" }, new Rectangle(0, 0, 50, 20));
                Assert.Same(device, second.Draw());
                Assert.Equal("Still", device.Strings.Single().Text);
                SwapChain swapChain = device.Presents.Single().SwapChain;
                // The using block calls Dispose on second again at its end.
                second.Dispose();
                // Disposing the last chart releases the device and its window's swap chain.
                Assert.Null(second.Chart.DirectXAccess.Device);
                Assert.True(swapChain.IsDisposed);
            }
        }
    }
}
