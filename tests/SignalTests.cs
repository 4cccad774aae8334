/*
 * Tests for ChartSignal drawn on a TestChart. Each test builds a SignalChart, feeds it with
 * SetData or AppendData, draws, and checks the recorded DrawRecords: primitive type, start vertex,
 * and the mapped positions and colours of the vertices. The X and Y arrays work as a source ring:
 * an append reads count items on from where the previous SetData or append stopped and wraps past
 * the end, so tests overwrite early entries before appending. The signal's own vertex buffer is a
 * ring of one slot per item (two vertices per slot for strips), so a wrapped signal draws as a
 * tail from the oldest slot plus a head from slot 0.
 */
using System;
using System.Drawing;
using System.Linq;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;

namespace XChart.Tests
{
    public class SignalTests
    {
        /// <summary>
        /// A signal on a plot of 300 x 200 pixels at (50, 50) whose axes run from 0 to 10: x maps to
        /// 50 + x * 29.9, y to 249 - y * 19.9. The axes only scale, so the chart draws the signal alone.
        /// </summary>
        sealed class SignalChart : IDisposable
        {
            /// <summary>
            /// The 400 by 300 chart holds the 300 by 200 plot at (50, 50) that the mapping in
            /// AssertAt assumes.
            /// </summary>
            public readonly TestChart Chart = new TestChart(400, 300);
            public readonly ChartSignal Signal = new ChartSignal();
            /// <summary>
            /// Public and writable so tests can edit single entries or swap whole arrays before the
            /// next SetData or Append.
            /// </summary>
            public double[] X = { 0, 1, 2, 3, 4 };
            public double[] Y = { 5, 6, 4, 8, 2 };

            public SignalChart(Action<ChartSignal> setUp = null)
            {
                // The x axis spans the plot's 300 pixels below it and the y axis its 200 pixels at
                // its left, which gives the per-unit factors 29.9 and 19.9 for the range 0 to 10.
                Signal.XAxis = new ChartAxis { Position = new Rectangle(50, 250, 300, 30) };
                Signal.YAxis = new ChartAxis { Horizontal = false, Position = new Rectangle(20, 50, 30, 200) };
                // The callback runs before Chart.Add, so styles such as LineWidth or LineStyle are
                // already set when the signal joins the chart.
                if (setUp != null)
                {
                    setUp(Signal);
                }
                Chart.Add(Signal, new Rectangle(50, 50, 300, 200));
            }

            public SetDataResult SetData()
            {
                // The last two arguments are zero-filled arrays of the same length as X.
                return Signal.SetData(X, Y, new double[X.Length], new int[X.Length]);
            }

            public SetDataResult Append(int count)
            {
                // Reads count items from the X and Y source ring, on from where the previous call
                // stopped; for example, after SetData of all five, Append(2) reads indices 0 and
                // 1.
                return Signal.AppendData(X, Y, new double[X.Length], new int[X.Length], count);
            }

            /// <summary>
            /// Two new items, (5, 1) and (6, 9), take the places of the two oldest in the source ring.
            /// </summary>
            public void AppendTwo()
            {
                X[0] = 5;
                Y[0] = 1;
                X[1] = 6;
                Y[1] = 9;
                // With count 2 only indices 0 and 1 are read, so the other three entries keep
                // their old values for later appends.
                Append(2);
            }

            public DrawRecord[] Draw(UpdateReason updateReason = UpdateReason.Draw_Invalide)
            {
                // TestChart.Draw clears the device's records first, so this holds only this draw's
                // records.
                return Chart.Draw(updateReason).Draws.ToArray();
            }

            public void Dispose()
            {
                Chart.Dispose();
            }
        }

        /// <summary>
        /// Compares to three decimals. For the item (3, 8): x = 50 + 3 * 29.9 = 139.7 and y = 249 -
        /// 8 * 19.9 = 89.8.
        /// </summary>
        static void AssertAt(ColoredVertex vertex, double x, double y)
        {
            Assert.Equal(50 + x * 29.9, vertex.X, 3);
            Assert.Equal(249 - y * 19.9, vertex.Y, 3);
        }

        [Fact]
        public void AThinLineIsAStripOverTheMappedPoints()
        {
            using (SignalChart chart = new SignalChart(s => s.Color = Color.Red))
            {
                Assert.Equal(SetDataResult.OK, chart.SetData());
                // A single draw means the line needs no wrap: all five items sit in order in slots
                // 1 to 5.
                DrawRecord line = chart.Draw().Single();
                Assert.Equal(PrimitiveType.LineStrip, line.PrimitiveType);
                // Slot 0 is kept for the joint, so an unwrapped strip starts at vertex 1.
                Assert.Equal(1, line.StartVertex);
                ColoredVertex[] points = line.Vertices<ColoredVertex>();
                for (int i = 0; i < 5; i++)
                {
                    AssertAt(points[i], chart.X[i], chart.Y[i]);
                }
                Assert.All(points, v => Assert.Equal(Color.Red.ToArgb(), v.Color));

                // Indices as x, and a colour by value.
                chart.Signal.ShowIndices = true;
                // With ShowIndices the item's index is used as x, so these x values of 10 to 50
                // are not drawn: item 3 still lands at x 3.
                chart.X = new double[] { 10, 20, 30, 40, 50 };
                // The colour runs from black at 0 to white at 10, so item 3 with y 8 is 8/10 of
                // the way: 0.8 * 255 = 204 in each channel.
                chart.Signal.SignalColor = new SignalColor(0, Color.Black, 10, Color.White);
                chart.SetData();
                points = chart.Draw().Single().Vertices<ColoredVertex>();
                AssertAt(points[3], 3, 8);
                Assert.Equal(Color.FromArgb(204, 204, 204).ToArgb(), points[3].Color);
            }
        }

        [Fact]
        public void AThickLineIsATriangleStripOfItsWidth()
        {
            using (SignalChart chart = new SignalChart(s => s.LineWidth = 4))
            {
                // A flat line at y 5 makes the strip's width show purely in y.
                chart.Y = new double[] { 5, 5, 5, 5, 5 };
                chart.SetData();
                DrawRecord strip = chart.Draw().Single();
                Assert.Equal(PrimitiveType.TriangleStrip, strip.PrimitiveType);
                // Two vertices per slot, so slot 1 starts at vertex 2.
                Assert.Equal(2, strip.StartVertex);
                ColoredVertex[] pairs = strip.Vertices<ColoredVertex>();
                Assert.Equal(10, pairs.Length);
                for (int i = 0; i < 5; i++)
                {
                    // Each pair lies 4 pixels apart, the LineWidth, and is centred on the line at
                    // 249 - 5 * 19.9 = 149.5.
                    Assert.Equal(4f, Math.Abs(pairs[2 * i].Y - pairs[2 * i + 1].Y), 3);
                    Assert.Equal(249 - 5 * 19.9, (pairs[2 * i].Y + pairs[2 * i + 1].Y) / 2, 3);
                }

                // Shown again (here for a new colour), the first pair stays square to its segment.
                chart.Y[4] = 9;
                chart.SetData();
                // Changing the colour makes the next draw build the strip again; the first pair
                // must still stand upright on the flat first segment, same x and 4 pixels apart.
                chart.Signal.Color = Color.Red;
                pairs = chart.Draw().Single().Vertices<ColoredVertex>();
                Assert.Equal(pairs[0].X, pairs[1].X, 3);
                Assert.Equal(4f, Math.Abs(pairs[0].Y - pairs[1].Y), 3);
            }
        }

        [Fact]
        public void AFillLineDrawsPairsDownToTheAxis()
        {
            using (SignalChart chart = new SignalChart(s => s.LineStyle = SignalLineStyle.Fill))
            {
                chart.SetData();
                DrawRecord strip = chart.Draw().Single();
                Assert.Equal(PrimitiveType.TriangleStrip, strip.PrimitiveType);
                ColoredVertex[] pairs = strip.Vertices<ColoredVertex>();
                for (int i = 0; i < 5; i++)
                {
                    // Each pair is the item itself, followed by the same x at value 0, which maps
                    // to y 249 on the axis.
                    AssertAt(pairs[2 * i], chart.X[i], chart.Y[i]);
                    AssertAt(pairs[2 * i + 1], chart.X[i], 0);
                }
                // No colour was set, so every vertex carries the signal's default, blue.
                Assert.All(pairs, v => Assert.Equal(Color.Blue.ToArgb(), v.Color));
            }
        }

        [Fact]
        public void PointsAreSpritesOfTheirStyleOrImage()
        {
            // No line, only diamond points of size 6.
            using (SignalChart chart = new SignalChart(s => { s.LineStyle = SignalLineStyle.None; s.PointStyle = SignalPointStyle.Diamond; s.PointSize = 6; }))
            {
                chart.SetData();
                DrawRecord points = chart.Draw().Single();
                Assert.Equal(PrimitiveType.PointList, points.PrimitiveType);
                // One sprite per item, five in all.
                Assert.Equal(5, points.PrimitiveCount);
                Assert.True(points.GetRenderState<bool>(RenderState.PointSpriteEnable));
                // A point size of 6 gives sprites and a diamond texture of 9 pixels.
                Assert.Equal(9f, points.GetRenderState<float>(RenderState.PointSize));
                Assert.Equal(9, points.Texture.GetSurfaceLevel(0).Description.Width);
                // The min filter is read back from the device's sampler 0, not from the draw
                // record.
                Assert.Equal(TextureFilter.Anisotropic, chart.Chart.Device.GetSamplerState(0, SamplerState.MinFilter));

                // The texture is shared: points switched off and on again release only their own hold.
                Texture shared = chart.Chart.Chart.DirectXAccess.TextureManager.RegisterPointTexture(SignalPointStyle.Diamond, 9);
                chart.Signal.PointStyle = SignalPointStyle.None;
                chart.Signal.PointStyle = SignalPointStyle.Diamond;
                // Two holds remain, the test's and the signal's: switching to None released only
                // the signal's hold and switching back took it again.
                Assert.Equal(2, ((ChartImageInfo)shared.Tag).RefCount);

                chart.Signal.PointImagePath = ElementLookTests.ImageFile(12, 12);
                // A user-defined image drops the 9-pixel diamond: the sprite takes the PointSize
                // of 6 and the texture keeps the image's 12-pixel width.
                chart.Signal.PointStyle = SignalPointStyle.UserDefined;
                points = chart.Draw().Single();
                Assert.Equal(6f, points.GetRenderState<float>(RenderState.PointSize));
                Assert.Equal(12, points.Texture.GetSurfaceLevel(0).Description.Width);
            }
        }

        [Fact]
        public void AppendedItemsWrapTheRingAndAddOnlyDrawsTheNewOnes()
        {
            using (SignalChart chart = new SignalChart())
            {
                // Empty data show nothing; appending to them fills a ring as long as the arrays.
                chart.Signal.SetData(new double[0], new double[0], new double[0], new int[0]);
                // With no items there is no draw record at all.
                Assert.Empty(chart.Draw());
                // Five items fill the five-slot ring and bring the source ring's read position
                // back to index 0.
                chart.Append(5);
                chart.AppendTwo();

                DrawRecord[] draws = chart.Draw();
                // The tail starts at slot 3, the oldest item left; the head starts at the joint in
                // slot 0.
                Assert.Equal(new[] { 3, 0 }, draws.Select(d => d.StartVertex));
                ColoredVertex[] tail = draws[0].Vertices<ColoredVertex>();
                ColoredVertex[] head = draws[1].Vertices<ColoredVertex>();
                // The tail holds items 2 to 4, x 2 to 4, in slots 3 to 5.
                Assert.Equal(3, tail.Length);
                AssertAt(tail[0], 2, 4);
                AssertAt(tail[2], 4, 2);
                // Slot 0 is the joint: the last point before the wrap.
                Assert.Equal(tail[2], head[0]);
                // Items 5 and 6 took slots 1 and 2 from items 0 and 1.
                AssertAt(head[1], 5, 1);
                AssertAt(head[2], 6, 9);

                chart.Signal.DrawOnlyNewPointsIfPossible = true;
                // Source index 2 is the next one read, after the five and the two appended before.
                chart.X[2] = 7;
                chart.Y[2] = 3;
                // Showing the form draws the chart; clearing before and after leaves only what the
                // append itself draws.
                chart.Chart.Device.ClearRecords();
                chart.Chart.Form.Show();
                chart.Chart.Device.ClearRecords();
                chart.Append(1);
                DrawRecord added = chart.Chart.Device.Draws.Single();
                // Add-only drawing starts at slot 2, the previous item (6, 9), so vertex 1 is the
                // new item in slot 3.
                Assert.Equal(2, added.StartVertex);
                // No clear: the new segment is drawn over what is already on screen.
                Assert.Empty(chart.Chart.Device.Clears);
                AssertAt(added.Vertices<ColoredVertex>()[1], 7, 3);

                // A new scaling shows every item appended so far, at most the arrays' length.
                chart.Signal.XAxis.MaxValue = 20;
                ColoredVertex[] shown = chart.Draw().Single().Vertices<ColoredVertex>();
                // Eight items were appended, but the ring keeps only the last five, x 3 to 7,
                // drawn as one strip.
                Assert.Equal(5, shown.Length);
                for (int i = 0; i < shown.Length; i++)
                {
                    Assert.Equal(50 + (i + 3) * 14.95, shown[i].X, 3);
                }
            }
        }

        /// <summary>
        /// A thick direct line and a fill both draw triangle strips of two vertices per slot.
        /// </summary>
        [Theory]
        [InlineData(SignalLineStyle.Direct, 4)]
        [InlineData(SignalLineStyle.Fill, 1)]
        public void StripsWrapTheRingToo(SignalLineStyle lineStyle, int lineWidth)
        {
            using (SignalChart chart = new SignalChart(s => { s.LineStyle = lineStyle; s.LineWidth = lineWidth; }))
            {
                chart.SetData();
                chart.AppendTwo();
                DrawRecord[] draws = chart.Draw();
                // Start vertex 6 is slot 3 at two vertices per slot; the head begins at vertex 0
                // with the joint.
                Assert.Equal(new[] { 6, 0 }, draws.Select(d => d.StartVertex));
                ColoredVertex[] head = draws[1].Vertices<ColoredVertex>();
                Assert.Equal(6, head.Length);
                // The head covers slots 0 to 2; the pair in slot 2 centres on item 6 whether it
                // straddles the line or reaches down to the axis.
                Assert.Equal(50 + 6 * 29.9, (head[4].X + head[5].X) / 2, 3);

                // Add-only drawing reaches from two slots back to the new item.
                chart.Signal.DrawOnlyNewPointsIfPossible = true;
                chart.X[2] = 7;
                chart.Chart.Form.Show();
                chart.Chart.Device.ClearRecords();
                chart.Append(1);
                ColoredVertex[] added = chart.Chart.Device.Draws.Single().Vertices<ColoredVertex>();
                // Six vertices are slots 1 to 3: the two items before the new one plus the new
                // one, x 7.
                Assert.Equal(6, added.Length);
                Assert.Equal(50 + 7 * 29.9, (added[4].X + added[5].X) / 2, 3);

                // A new scaling starts the ring at item 3, so items 0 to 3 wrap from slot 3: the
                // head's first slot takes item 3.
                chart.Signal.XAxis.MaxValue = 20;
                // Reads source indices 3 and 4; the next four then read indices 0 to 3, so the
                // fourth carries x 11.
                chart.Append(2);
                chart.X[3] = 11;
                chart.Append(4);
                ColoredVertex[] wrapped = chart.Draw()[1].Vertices<ColoredVertex>();
                // Slot 1's pair holds that item, at 50 + 11 * 14.95.
                Assert.Equal(50 + 11 * 14.95, (wrapped[2].X + wrapped[3].X) / 2, 3);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(4)]
        public void ExtremeValuesAreReportedOnlyWhileChecked(int lineWidth)
        {
            using (SignalChart chart = new SignalChart(s => s.LineWidth = lineWidth))
            {
                Assert.Equal(SetDataResult.OK, chart.SetData());
                // Without checking, the statistics are not filled, so YMin stays at
                // double.MaxValue.
                Assert.Equal(double.MaxValue, chart.Signal.Statistics.YMin);

                chart.Signal.CheckExtremeValues = true;
                // While checking, the first data both set the limits and report them exceeded for
                // x and y, giving x 0 to 4 and y 2 to 8.
                Assert.Equal(SetDataResult.XDataLimitExceeded | SetDataResult.YDataLimitExceeded, chart.SetData());
                Assert.Equal(new[] { 0.0, 4, 2, 8 }, new[] { chart.Signal.Statistics.XMin, chart.Signal.Statistics.XMax, chart.Signal.Statistics.YMin, chart.Signal.Statistics.YMax });

                chart.X[0] = 3;
                chart.Y[0] = 9;
                // Source index 0 now holds (3, 9): x 3 is within 0 to 4, and y 9 goes past 8, so
                // only the y flag is raised and YMax becomes 9.
                Assert.Equal(SetDataResult.YDataLimitExceeded, chart.Append(1));
                Assert.Equal(9, chart.Signal.Statistics.YMax);

                chart.Y[1] = double.NaN;
                chart.Y[2] = double.PositiveInfinity;
                // This append reads indices 1 and 2; NaN and infinity raise only
                // DoubleLimitExceeded and leave YMax at 9.
                Assert.Equal(SetDataResult.DoubleLimitExceeded, chart.Append(2));
                Assert.Equal(9, chart.Signal.Statistics.YMax);
            }
        }

        [Fact]
        public void ClippingScissorsTheSignalToItsPosition()
        {
            using (SignalChart chart = new SignalChart())
            {
                chart.SetData();
                // The draw is recorded with the scissor test on, and the scissor rectangle is the
                // signal's position.
                Assert.True(chart.Draw().Single().GetRenderState<bool>(RenderState.ScissorTestEnable));
                Assert.Equal(new Rectangle(50, 50, 300, 200), chart.Chart.Device.ScissorRect);
                // After drawing, the device's scissor state is back off.
                Assert.False(chart.Chart.Device.GetRenderState<bool>(RenderState.ScissorTestEnable));

                chart.Signal.ClippingEnabled = false;
                Assert.False(chart.Draw().Single().GetRenderState<bool>(RenderState.ScissorTestEnable));
            }
        }

        [Fact]
        public void DownsamplingDrawsEachIntervalsMinimumAndMaximumAlsoAcrossAWrap()
        {
            using (SignalChart chart = new SignalChart(s => s.DownsamplingEnabled = true))
            {
                chart.SetData();
                DrawRecord line = chart.Draw().Single();
                Assert.Equal(1, line.StartVertex);
                ColoredVertex[] points = line.Vertices<ColoredVertex>();
                // With far more pixels than items, each item is its own interval and gives two
                // vertices, its minimum and maximum.
                Assert.Equal(10, points.Length);
                // Item 3 is alone in its interval, so both of its vertices are the same point (3,
                // 8).
                AssertAt(points[6], 3, 8);
                AssertAt(points[7], 3, 8);

                chart.X[0] = 5;
                chart.Y[0] = 1;
                // Reads source index 0, which now holds (5, 1), so the oldest item is replaced and
                // the ring wraps.
                chart.Append(1);
                DrawRecord[] draws = chart.Draw();
                Assert.Equal(new[] { 3, 0 }, draws.Select(d => d.StartVertex));
                ColoredVertex[] head = draws[1].Vertices<ColoredVertex>();
                // The head opens at the joint, the last item before the wrap (4, 2), and reaches
                // the new item at vertex 2.
                AssertAt(head[0], 4, 2);
                AssertAt(head[2], 5, 1);

                // A signal two pixels wide takes two items an interval; a fill is drawn as the line too.
                chart.Signal.LineStyle = SignalLineStyle.Fill;
                // Two pixels wide, the five items x 1 to 5 form two intervals of two items each.
                chart.Signal.Position = new Rectangle(50, 50, 2, 200);
                line = chart.Draw().Single();
                Assert.Equal(PrimitiveType.LineStrip, line.PrimitiveType);
                points = line.Vertices<ColoredVertex>();
                Assert.Equal(4, points.Length);
                // The second interval holds items x 3 and 4; its maximum 8 and minimum 2 each keep
                // their own item's x.
                AssertAt(points[2], 3, 8);
                AssertAt(points[3], 4, 2);
            }
        }

        [Fact]
        public void ValueStoreFillsASineOverTheRangeAndRefreshShiftsIt()
        {
            // With 100 entries, x rises by 0.1 per index, so index 50 is x 5.
            ValueStore store = new ValueStore { BufferSize = 100, MinY = 0, MaxY = 9 };
            int changes = 0;
            store.ValueStoreChanged += delegate { changes++; };
            store.InitializeBuffer();
            Assert.Equal(0, store.DataBufferX[0]);
            Assert.Equal(5, store.DataBufferX[50]);
            // The sine runs five periods over the buffer between 0 and 9: at index 5 the angle is
            // 5 / 100 * 2π * 5 = π/2, the peak at 4.5 + 4.5 = 9.
            Assert.Equal(9, store.DataBufferY[5], 6);
            Assert.All(store.DataBufferY, y => Assert.InRange(y, 0.0, 9.0));

            double before = store.DataBufferY[50];
            // Refreshing shifts the curve, so index 50 no longer holds its old value, and it
            // raises the change event once.
            store.RefreshData();
            Assert.Equal(1, changes);
            Assert.NotEqual(before, store.DataBufferY[50], 6);

            store.UseRandomValues = true;
            store.MaxY = 10;
            // By the time MaxY is set, one more change has been raised.
            Assert.Equal(2, changes);
            // Random factors in [0, 1) scale the sine (midline 5, amplitude 5 for 0..10).
            Assert.Contains(store.DataBufferY.Select((y, i) => y - (Math.Sin(i / 100.0 * 2 * Math.PI * 5) * 5 + 5)), d => Math.Abs(d) > 1e-9);
        }
    }
}
