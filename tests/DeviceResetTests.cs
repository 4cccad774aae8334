/*
 * Checks that a chart survives losing its device, being hidden and shown, and drawing with
 * advanced invalidation. AddOneOfEach fills a chart with one element of each kind. Record turns a
 * frame into strings, so two frames compare by array equality. With advanced invalidation, the
 * rectangles listed in DirectXAccess.InvalidateList are redrawn over a whole-window snapshot held
 * on its own surface. That snapshot is copied into the window's back buffer and marked in the
 * stencil, and it is taken again after a reset or a whole-window paint.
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
    public class DeviceResetTests
    {
        /// <summary>
        /// One element of each kind the chart has, each with what it can draw; a new kind is one
        /// more line here.
        /// </summary>
        static void AddOneOfEach(TestChart chart)
        {
            chart.Add(new LayoutManager(), new Rectangle(5, 5, 40, 30)).BaseStyle.BorderDrawingEnabled = true;
            IconElement icon = chart.Add(new IconElement(), new Rectangle(50, 5, 20, 20));
            icon.BaseStyle.Image.ImageDrawingEnabled = true;
            icon.BaseStyle.Image.ResourceIdentifier = ElementLookTests.ImageFile(8, 4);
            chart.Add(new ZoomRectangle(), new Rectangle(75, 5, 30, 30));
            chart.Add(new XAxisLine { DrawInvertedBackground = true }, new Rectangle(110, 5, 1, 60));
            chart.Add(new YAxisLine(), new Rectangle(5, 70, 100, 1));
            chart.Add(new TextElement { Text = "Title" }, new Rectangle(120, 5, 80, 20));
            chart.Add(new IconTextElement { Text = "Label", IconSize = 16, IconPath = ElementLookTests.ImageFile(16, 16) },
                new Rectangle(210, 5, 120, 24));
            ContainerElement box = chart.Add(new ContainerElement { ClippingEnabled = true }, new Rectangle(5, 80, 150, 60));
            box.VisualElements.Add(new TextElement { Text = "Inner", Position = new Rectangle(5, 5, 60, 20) });
            ScrollContainer scroll = chart.Add(new ScrollContainer { ViewRectangle = new Rectangle(10, 0, 100, 60) }, new Rectangle(160, 80, 100, 60));
            scroll.VisualElements.Add(new LayoutManager { Position = new Rectangle(20, 5, 40, 20) });
            chart.Add(new ChartToolbar(new ToolStrip()), new Rectangle(5, 150, 120, 24));
            ContainerElement bar = chart.Add(new Navigationbar { SelectionStart = 20, SelectionEnd = 60 }, new Rectangle(5, 180, 200, 21));
            bar.VisualElements.Add(new LayoutManager { Position = new Rectangle(0, 0, 200, 21) });
            ChartAxis xAxis = chart.Add(new ChartAxis(), new Rectangle(220, 260, 150, 30));
            ChartAxis yAxis = chart.Add(new ChartAxis { Horizontal = false }, new Rectangle(180, 180, 40, 80));
            chart.Add(new ChartGrid { XAxis = xAxis, YAxis = yAxis }, new Rectangle(220, 180, 150, 80));
            ChartSignal signal = chart.Add(new ChartSignal { XAxis = xAxis, YAxis = yAxis, LineWidth = 3, PointStyle = SignalPointStyle.Point }, new Rectangle(220, 180, 150, 80));
            signal.SetData(new double[] { 1, 2, 3 }, new double[] { 4, 6, 5 }, new double[3], new int[3]);
        }

        /// <summary>
        /// What one draw recorded: each draw with its vertices, texture size, translation and blend
        /// states, and each string.
        /// </summary>
        static string[] Record(Device device)
        {
            // Vertex bytes are written as hex so any change in vertex data shows; a draw without a
            // texture records an empty width.
            return device.Draws.Select(d => string.Join(" ", d.PrimitiveType, d.StartVertex, d.PrimitiveCount,
                    BitConverter.ToString(d.VertexBytes), d.Texture == null ? "" : d.Texture.GetSurfaceLevel(0).Description.Width.ToString(),
                    d.World.M41, d.World.M42, d.GetRenderState<bool>(RenderState.AlphaBlendEnable),
                    d.GetRenderState<Blend>(RenderState.SourceBlend), d.GetRenderState<Blend>(RenderState.DestinationBlend)))
                .Concat(device.Strings.Select(s => string.Join(" ", s.Text, s.Rectangle, s.Format, s.Color)))
                .ToArray();
        }

        [Fact]
        public void AfterALostDeviceTheChartResetsAndDrawsTheSameAgain()
        {
            using (TestChart chart = new TestChart())
            {
                AddOneOfEach(chart);
                string[] before = Record(chart.Draw());
                // Kept to check that the reset disposes the old swap chain.
                SwapChain swapChain = chart.Device.Presents.Single().SwapChain;
                int resets = chart.Device.ResetCount;

                chart.Device.LoseDevice();
                // The draw that meets the lost device presents nothing.
                Assert.Empty(chart.Draw().Presents);
                // The draw after it resets the device exactly once.
                Device device = chart.Draw();
                Assert.Equal(resets + 1, device.ResetCount);
                Assert.True(swapChain.IsDisposed);
                // The frame that resets clears the window's new back buffer and presents it.
                Assert.Same(device.Presents.Single().SwapChain.GetBackBuffer(0), device.Clears.Single().RenderTarget);
                // After the reset every element draws exactly as before.
                Assert.Equal(before, Record(device));
            }
        }

        [Fact]
        public void HidingReleasesTheDrawingsAndShowingBuildsThemAgain()
        {
            using (TestChart chart = new TestChart())
            {
                AddOneOfEach(chart);
                // Under Mono a control in a form never shown stays invisible, so the form is shown.
                chart.Form.Show();
                string[] shown = Record(chart.Draw());

                chart.Chart.Visible = false;
                // Drawn anyway: the released drawings draw nothing of their buffers.
                Assert.DoesNotContain(chart.Draw().Draws, d => d.PrimitiveType == PrimitiveType.TriangleStrip && d.Texture == null);

                chart.Chart.Visible = true;
                // Showing the chart again rebuilds the same draws as before hiding.
                Assert.Equal(shown, Record(chart.Draw()));
            }
        }

        [Fact]
        public void AdvancedInvalidationRedrawsTheListedRectanglesInsideTheStencilOverTheSnapshot()
        {
            using (TestChart chart = new TestChart())
            {
                DirectXAccess dx = chart.Chart.DirectXAccess;
                LayoutManager element = chart.Add(new LayoutManager(), new Rectangle(10, 10, 40, 20));
                ContainerElement box = chart.Add(new ContainerElement(), new Rectangle(100, 50, 200, 100));
                LayoutManager child = new LayoutManager { Position = new Rectangle(5, 5, 30, 20) };
                box.VisualElements.Add(child);
                // Turned on with nothing listed, so the next draw presents nothing.
                dx.UseAdvancedInvalidation = true;
                Assert.Empty(chart.Draw().Presents);

                element.BaseStyle.BackColor = Color.Red;
                child.BaseStyle.BackColor = Color.Blue;
                // The child is listed in window coordinates: the box origin (100, 50) plus (5, 5).
                Rectangle[] listed = { element.Position, new Rectangle(105, 55, 30, 20) };
                // Changing a back colour lists the element's rectangle at once, before any draw.
                Assert.Equal(listed, dx.InvalidateList);
                Device device = chart.Draw();

                // The first draw takes the snapshot in its own surface of the window's size, then
                // copies it into the window's back buffer and presents the window.
                ClearRecord snapshot = device.Clears[0];
                // No rectangles, so the snapshot clear covers its whole surface.
                Assert.Empty(snapshot.Rectangles);
                Assert.Equal(new[] { 400, 300 }, new[] { snapshot.RenderTarget.Description.Width, snapshot.RenderTarget.Description.Height });
                Surface window = device.Presents.Single().SwapChain.GetBackBuffer(0);
                Assert.Same(snapshot.RenderTarget, device.Stretches.Single().Source);
                Assert.Same(window, device.Stretches.Single().Destination);
                // The back buffer clear is limited to the listed rectangles.
                Assert.Equal(listed, device.Clears[1].Rectangles);
                // The stencil is marked over the listed rectangles only, colour writes off.
                Rectangle[] marked = device.Draws.Where(d => d.GetRenderState<ColorWriteEnable>(RenderState.ColorWriteEnable) == ColorWriteEnable.Alpha)
                    .Select(d => d.Vertices<ColoredVertex>())
                    .Select(v => Rectangle.FromLTRB((int)v.Min(p => p.X), (int)v.Min(p => p.Y), (int)v.Max(p => p.X), (int)v.Max(p => p.Y)))
                    .ToArray();
                // The vertex extents, truncated to int, sit one pixel up and left of each listed
                // rectangle, with the same size.
                Assert.Equal(listed.Select(r => new Rectangle(r.X - 1, r.Y - 1, r.Width, r.Height)), marked);
                // Skips to the first stencil-tested draw, then past the marking draws.
                DrawRecord[] redrawn = device.Draws.SkipWhile(d => !d.GetRenderState<bool>(RenderState.StencilEnable)).Skip(marked.Length).ToArray();
                Assert.Equal(3, redrawn.Length);
                Assert.All(redrawn, d => Assert.Equal(Compare.Equal, d.GetRenderState<Compare>(RenderState.StencilFunc)));
                // The redraws pass only where the stencil holds 7.
                Assert.All(redrawn, d => Assert.Equal(7, d.GetRenderState<int>(RenderState.StencilRef)));
                Assert.False(device.GetRenderState<bool>(RenderState.StencilEnable));
                // The draw empties the list.
                Assert.Empty(dx.InvalidateList);

                // Later draws keep the snapshot; the reference copy goes on top when asked for.
                dx.ShowReferenceBackgroundImage = true;
                element.BaseStyle.BackColor = Color.Green;
                device = chart.Draw();
                // Only the new rectangle is cleared, and no new snapshot is taken.
                Assert.Equal(element.Position, device.Clears.Single().Rectangles.Single());
                // The snapshot is copied to the window unfiltered, then point-filtered for the
                // reference copy.
                Assert.Equal(new[] { TextureFilter.None, TextureFilter.Point }, device.Stretches.Select(s => s.Filter).ToArray());
                Assert.All(device.Stretches, s => Assert.Same(snapshot.RenderTarget, s.Source));
                // The reference copy is half size, in the top-right quarter of the 400 by 300
                // window.
                Assert.Equal(new Rectangle(200, 0, 200, 150), device.Stretches[1].DestinationRectangle);

                // A lost device is reset on the next draw, which takes a new snapshot.
                int resets = device.ResetCount;
                device.LoseDevice();
                // The element is listed again before each of the two draws, so each has a
                // rectangle to redraw.
                element.Invalidate();
                chart.Draw();
                element.Invalidate();
                device = chart.Draw();
                Assert.Equal(resets + 1, device.ResetCount);
                // A new whole-surface snapshot, then the listed clear on the window's new back
                // buffer.
                Assert.Empty(device.Clears[0].Rectangles);
                Assert.Same(device.Presents.Single().SwapChain.GetBackBuffer(0), device.Clears[1].RenderTarget);

                // A whole-window paint, here after a resize, redraws the window over a new snapshot.
                chart.Form.Show();
                device.ClearRecords();
                chart.Chart.Size = new Size(200, 100);
                // Update makes the pending paint happen now, not later from the message loop.
                chart.Chart.Update();
                // The new snapshot has the new width.
                Assert.Equal(200, device.Clears[0].RenderTarget.Description.Width);
                Assert.Equal(chart.Chart.ClientRectangle, device.Clears[1].Rectangles.Single());
                Assert.Same(device.Presents.Single().SwapChain.GetBackBuffer(0), device.Stretches[0].Destination);
            }
        }

        [Fact]
        public void WindowsWithAdvancedInvalidationRedrawOverTheirOwnSnapshots()
        {
            using (TestChart first = new TestChart())
            using (TestChart second = new TestChart(200, 100))
            {
                TestChart[] charts = { first, second };
                LayoutManager[] elements = charts.Select(c => c.Add(new LayoutManager(), new Rectangle(10, 10, 40, 20))).ToArray();
                // Lists the element's rectangle and draws; answers the width of the surface copied
                // under the redraw, negative when the draw did not take it as a new snapshot.
                Func<int, int> draw = i =>
                {
                    charts[i].Chart.DirectXAccess.UseAdvancedInvalidation = true;
                    elements[i].Invalidate();
                    Device device = charts[i].Draw();
                    Surface copied = device.Stretches.Single().Source;
                    // A snapshot counts as new when the first clear targets the very surface that
                    // was copied to the window.
                    return (device.Clears[0].RenderTarget == copied ? 1 : -1) * copied.Description.Width;
                };
                // Each window takes a snapshot of its own size on its first draw; window 0's
                // second draw reuses its 400-wide one.
                Assert.Equal(new[] { 400, 200, -400 }, new[] { draw(0), draw(1), draw(0) });

                // A reset by one window makes every window take its snapshot again.
                first.Device.LoseDevice();
                draw(0);
                Assert.Equal(new[] { 400, 200 }, new[] { draw(0), draw(1) });
            }
        }
    }
}
