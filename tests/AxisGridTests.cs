/*
 * Checks how a ChartAxis lays out its line, ticks, labels and annotation, and how a ChartGrid
 * follows two axes, using the draws and strings the chart's device records. Each test builds a
 * TestChart, adds elements at window rectangles and draws. It then compares the recorded vertices
 * and string rectangles with values recomputed from the axis's ScalingHelper.DrawingList and its
 * XFactor or YFactor. That tick list is the common source for the line, label and grid
 * expectations. The theory test checks the tick list on its own against 1-2-5 steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;

namespace XChart.Tests
{
    public class AxisGridTests
    {
        [Fact]
        public void HorizontalAxisDrawsLineTicksLabelsAndAnnotation()
        {
            using (TestChart chart = new TestChart())
            {
                ChartAxis axis = new ChartAxis { MinValue = 0, MaxValue = 10 };
                axis.AxisStyle.AnnotationText = "Time";
                axis.AxisStyle.AnnotationRectangle = new RectangleF(0, 25, 300, 15);
                axis.AxisStyle.DrawAnnotation = true;
                chart.Add(axis, new Rectangle(50, 250, 300, 40));
                Device device = chart.Draw();

                List<DrawingListItems> list = axis.ScalingHelper.DrawingList;
                // The axis draws its line and its ticks in one line list: two vertices for the
                // line first, then two per tick in DrawingList order.
                ColoredVertex[] v = device.Draws.Single(d => d.PrimitiveType == PrimitiveType.LineList).Vertices<ColoredVertex>();
                Assert.Equal(2 * list.Count + 2, v.Length);
                // The line runs the axis width from its left pixel on row 250: x 50 to 50 + 300 -
                // 1 = 349.
                AssertVertex(v[0], 50, 250, Color.Black);
                AssertVertex(v[1], 349, 250, Color.Black);
                for (int i = 0; i < list.Count; i++)
                {
                    // XFactor turns a value into pixels from the left edge; with the minimum at 0
                    // the position needs no offset.
                    float x = (float)(list[i].Position * axis.XFactor + 50);
                    AssertVertex(v[2 + 2 * i], x, 250, Color.Black);
                    // Ticks run downward from the line, 6 pixels for labelled ticks and 3 for the
                    // others.
                    AssertVertex(v[3 + 2 * i], x, 250 + (list[i].HasLabel ? 6 : 3), Color.Black);
                }

                // Labels centred under their ticks, below the tick and the label offset.
                DrawingListItems[] majors = list.Where(i => i.HasLabel).ToArray();
                float width = axis.AxisStyle.BufferedMaxLabelWidth;
                int height = axis.AxisStyle.BufferedLabelHeight;
                // One string per labelled tick, in tick order, with the annotation drawn last.
                Assert.Equal(majors.Length + 1, device.Strings.Count);
                for (int i = 0; i < majors.Length; i++)
                {
                    StringRecord s = device.Strings[i];
                    Assert.Equal(majors[i].Label, s.Text);
                    // The box is BufferedMaxLabelWidth wide and centred on the tick x. It starts
                    // at y 258: the line at 250, a 6-pixel tick and a 2-pixel gap. Its left edge
                    // and width are truncated to int.
                    Assert.Equal(new Rectangle((int)(majors[i].Position * axis.XFactor + 50 - width / 2), 258, (int)width, height), s.Rectangle);
                    Assert.Equal(DrawTextFormat.Center, s.Format);
                    // Each label text was preloaded into the font that draws it.
                    Assert.Contains(s.Text, s.Font.PreloadedTexts);
                }
                StringRecord annotation = device.Strings.Last();
                Assert.Equal("Time", annotation.Text);
                // The annotation rectangle is relative to the axis, so (0, 25) lands at (50, 275);
                // on a horizontal axis it is not turned.
                Assert.Equal(new Rectangle(50, 275, 300, 15), annotation.Rectangle);
                Assert.Equal(Matrix.Identity, annotation.World);

                // The caption is drawn without the labels too.
                axis.AxisStyle.DrawLabels = false;
                Assert.Equal("Time", chart.Draw().Strings.Single().Text);
            }
        }

        [Fact]
        public void VerticalAxisTicksPointLeftAndItsParallelAnnotationIsTurned()
        {
            using (TestChart chart = new TestChart())
            {
                ChartAxis axis = new ChartAxis { Horizontal = false, MinValue = -1, MaxValue = 1 };
                axis.AxisStyle.AnnotationText = "Volt";
                axis.AxisStyle.AnnotationRectangle = new RectangleF(0, 0, 15, 200);
                axis.AxisStyle.DrawAnnotation = true;
                chart.Add(axis, new Rectangle(0, 20, 50, 200));
                Device device = chart.Draw();

                List<DrawingListItems> list = axis.ScalingHelper.DrawingList;
                ColoredVertex[] v = device.Draws.Single(d => d.PrimitiveType == PrimitiveType.LineList).Vertices<ColoredVertex>();
                // A vertical axis draws its line along its right edge x 49, from the bottom row
                // 219 (20 + 200 - 1) up to row 20.
                AssertVertex(v[0], 49, 219, Color.Black);
                AssertVertex(v[1], 49, 20, Color.Black);
                DrawingListItems major = list.First(i => i.HasLabel);
                int index = list.IndexOf(major);
                // Values are measured from the minimum, hence Position + 1; YFactor's sign moves
                // higher values up from row 219.
                float y = (float)((major.Position + 1) * axis.YFactor + 219);
                AssertVertex(v[2 + 2 * index], 49, y, Color.Black);
                // The labelled tick runs 6 pixels left, to x 43.
                AssertVertex(v[3 + 2 * index], 43, y, Color.Black);

                // Right-aligned left of the ticks, centred on the tick's row.
                int width = (int)axis.AxisStyle.BufferedMaxLabelWidth;
                int height = axis.AxisStyle.BufferedLabelHeight;
                StringRecord label = device.Strings.First();
                Assert.Equal(major.Label, label.Text);
                // The right edge at 41 is the tick end 43 less a 2-pixel gap; height / 2 is
                // integer division, done before subtracting from the float row.
                Assert.Equal(new Rectangle(49 - 8 - width, (int)(y - height / 2), width, height), label.Rectangle);
                Assert.Equal(DrawTextFormat.Right, label.Format);

                // Turned a quarter about the box centre (7, 120) so it reads upwards, then restored.
                StringRecord annotation = device.Strings.Last();
                // Width and height swap about the centre: x -93 = 7 - 200 / 2 and y 113 = 120 - 15
                // / 2 in integer division.
                Assert.Equal(new Rectangle(-93, 113, 200, 15), annotation.Rectangle);
                Assert.Equal(new PointF(7, 120), Apply(annotation.World, 7, 120));
                // One pixel right maps to one pixel up, the quarter turn that makes text read
                // bottom to top.
                Assert.Equal(new PointF(7, 119), Apply(annotation.World, 8, 120));
                Assert.Equal(Matrix.Identity, device.GetTransform(TransformState.World));
            }
        }

        [Theory]
        [InlineData(true, 0, 10)]
        [InlineData(false, -3.7, 12.3)]
        [InlineData(true, 0.0013, 0.0042)]
        [InlineData(false, -2500, 100000)]
        public void TicksLieOnOneTwoFiveStepsInsideTheRange(bool horizontal, double min, double max)
        {
            ChartAxis axis = new ChartAxis { Horizontal = horizontal, MinValue = min, MaxValue = max };
            // Setting Position alone, without a chart, is enough for the axis to build its tick
            // list.
            axis.Position = new Rectangle(0, 0, 300, 300);
            List<DrawingListItems> list = axis.ScalingHelper.DrawingList;
            DrawingListItems[] majors = list.Where(i => i.HasLabel).ToArray();
            // The major step is the gap between the first two labelled ticks, so every range here
            // must yield at least two.
            double step = majors[1].Position - majors[0].Position;
            // The 1e-9 keeps Log10 of an exact power of ten from landing just below its integer
            // and losing a factor of ten.
            double power = Math.Pow(10, Math.Floor(Math.Log10(step) + 1e-9));
            int mantissa = (int)Math.Round(step / power);
            // A step of 0.002 gives power 0.001 and mantissa 2: 4 subdivisions, a minor step of
            // 0.0005 and 3 decimals. A step of 50 gives 5 subdivisions of 10 and 0 decimals.
            int subdivisions = mantissa == 2 ? 4 : 5;
            double minor = step / subdivisions;
            int decimals = Math.Max(0, -(int)Math.Round(Math.Log10(power)));

            Assert.Contains(mantissa, new[] { 1, 2, 5 });
            // The outermost ticks lie inside the range, each less than one minor step from its
            // end.
            Assert.True(list.First().Position >= min && list.First().Position - min < minor);
            Assert.True(list.Last().Position <= max && max - list.Last().Position < minor);
            for (int i = 0; i < list.Count; i++)
            {
                // Every tick sits a whole number of minor steps from the first, to 9 decimals.
                Assert.Equal(list[0].Position + i * minor, list[i].Position, 9);
                double ticks = list[i].Position / step;
                // A tick is labelled exactly when its value is a whole multiple of the major step,
                // and unlabelled ticks carry a null label.
                Assert.Equal(Math.Abs(ticks - Math.Round(ticks)) < 1e-6, list[i].HasLabel);
                Assert.Equal(list[i].HasLabel ? list[i].Position.ToString("F" + decimals) : null, list[i].Label);
            }

            // Labels do not crowd the axis.
            double spacing = step / (max - min) * 299;
            Assert.True(spacing >= (horizontal ? axis.AxisStyle.BufferedMaxLabelWidth : 2 * axis.AxisStyle.BufferedLabelHeight));
        }

        [Fact]
        public void ReversedRangeKeepsTheTicksAndZeroRangeHasNone()
        {
            using (TestChart chart = new TestChart())
            {
                ChartAxis axis = chart.Add(new ChartAxis { MinValue = 0, MaxValue = 10 }, new Rectangle(50, 250, 300, 40));
                // Positions and labels are joined as text so the two sequences compare item by
                // item.
                string[] ticks = axis.ScalingHelper.DrawingList.Select(i => i.Position + ":" + i.Label).ToArray();

                axis.MinValue = 10;
                axis.MaxValue = 0;
                Assert.Equal(ticks, axis.ScalingHelper.DrawingList.Select(i => i.Position + ":" + i.Label));
                // The factor turns negative, so values now grow towards the left.
                Assert.Equal(-299.0 / 10, axis.XFactor);

                // No ticks: only the axis line is drawn, and no labels.
                axis.MinValue = 0;
                Device device = chart.Draw();
                Assert.Empty(axis.ScalingHelper.DrawingList);
                // A single primitive: the axis line alone.
                Assert.Equal(1, device.Draws.Single(d => d.PrimitiveType == PrimitiveType.LineList).PrimitiveCount);
                Assert.Empty(device.Strings);
            }
        }

        [Fact]
        public void LabelClippingSetsTheScissorToTheAxisAndClearsIt()
        {
            using (TestChart chart = new TestChart())
            {
                // The axis starts 10 pixels left of the window.
                ChartAxis axis = chart.Add(new ChartAxis(), new Rectangle(-10, 250, 300, 40));
                // The expected scissor moves x to 0 but keeps the width of 300.
                Rectangle clamped = new Rectangle(0, 250, 300, 40);
                Assert.NotEqual(clamped, chart.Draw().ScissorRect);

                ((AxisDrawingDirectX9)axis.Drawing).LabelClippingEnabled = true;
                Device device = chart.Draw();
                Assert.Equal(clamped, device.ScissorRect);
                // Scissoring is off again once the axis is drawn.
                Assert.False(device.GetRenderState<bool>(RenderState.ScissorTestEnable));
            }
        }

        [Fact]
        public void GridDrawsLinesAtBothAxesTicksAndFollowsARangeChange()
        {
            using (TestChart chart = new TestChart())
            {
                ChartAxis x = chart.Add(new ChartAxis { MinValue = 0, MaxValue = 10 }, new Rectangle(60, 250, 300, 30));
                ChartAxis y = chart.Add(new ChartAxis { Horizontal = false, MinValue = -1, MaxValue = 1 }, new Rectangle(0, 20, 60, 230));
                // Lines at labelled ticks are red and the others blue, so AssertGrid can tell them
                // apart.
                ChartGrid grid = new ChartGrid { XAxis = x, YAxis = y, MajorLineColor = Color.Red, MinorLineColor = Color.Blue };
                chart.Add(grid, new Rectangle(60, 20, 300, 230));

                AssertGrid(chart.Draw(), x, y);
                // Widening the range rebuilds the tick lists that the grid reads.
                x.MaxValue = 1000;
                Assert.Contains("1000", x.ScalingHelper.DrawingList.Select(i => i.Label));
                AssertGrid(chart.Draw(), x, y);

                // Ranges without ticks leave no grid lines: only the two axis lines are drawn.
                x.MaxValue = 0;
                // y's minimum is -1, so this empties its range as well.
                y.MaxValue = -1;
                Assert.Equal(2, chart.Draw().Draws.Count(d => d.PrimitiveType == PrimitiveType.LineList));
            }
        }

        [Fact]
        public void LabelFontChangeAndRemovalReleaseTheAxisFonts()
        {
            using (TestChart chart = new TestChart())
            {
                ChartAxis axis = chart.Add(new ChartAxis(), new Rectangle(50, 250, 300, 40));
                // This is the font of the first label string.
                SlimDX.Direct3D9.Font small = chart.Draw().Strings.First().Font;
                int smallHeight = axis.AxisStyle.BufferedLabelHeight;

                axis.AxisStyle.LabelFont = new System.Drawing.Font(FontFamily.GenericSansSerif, 20f);
                SlimDX.Direct3D9.Font large = chart.Draw().Strings.First().Font;
                Assert.True(large.Description.Height > small.Description.Height);
                Assert.True(axis.AxisStyle.BufferedLabelHeight > smallHeight);

                // Removing the axis disposes both of its device fonts, the replaced one included.
                chart.Chart.VisualElements.Remove(axis);
                Assert.True(large.IsDisposed && small.IsDisposed);
                // Runs with the axis removed; the test fails if this throws.
                chart.Chart.DirectXAccess.FontQuality = FontQuality.Antialiased;
            }
        }

        /// <summary>
        /// Reads the last draw, the grid's line list: two vertices per row line first, then per
        /// column line, both in tick order.
        /// </summary>
        private static void AssertGrid(Device device, ChartAxis x, ChartAxis y)
        {
            List<DrawingListItems> rows = y.ScalingHelper.DrawingList;
            List<DrawingListItems> columns = x.ScalingHelper.DrawingList;
            ColoredVertex[] v = device.Draws.Last().Vertices<ColoredVertex>();
            Assert.Equal(2 * (rows.Count + columns.Count), v.Length);
            for (int i = 0; i < rows.Count; i++)
            {
                // Rows map y's range -1..1 onto 229 pixels up from row 249 (20 + 230 - 1); value 0
                // gives 249 - 114.5 = 134.5.
                float row = (float)(249 - (rows[i].Position + 1) * 229 / 2);
                Color color = rows[i].HasLabel ? Color.Red : Color.Blue;
                AssertVertex(v[2 * i], 60, row, color);
                // Row lines span the grid's columns, x 60 to 359.
                AssertVertex(v[2 * i + 1], 359, row, color);
            }
            for (int i = 0; i < columns.Count; i++)
            {
                // This assumes x's minimum is 0: value 5 of 0..10 lands at 60 + 5 * 29.9 = 209.5.
                float column = (float)(60 + columns[i].Position * 299 / x.MaxValue);
                Color color = columns[i].HasLabel ? Color.Red : Color.Blue;
                AssertVertex(v[2 * (rows.Count + i)], column, 249, color);
                AssertVertex(v[2 * (rows.Count + i) + 1], column, 20, color);
            }
        }

        private static void AssertVertex(ColoredVertex vertex, float x, float y, Color color)
        {
            // Coordinates match to 3 decimals; the colour is compared as an ARGB integer.
            Assert.Equal(x, vertex.X, 3);
            Assert.Equal(y, vertex.Y, 3);
            Assert.Equal(color.ToArgb(), vertex.Color);
        }

        /// <summary>
        /// Applies the matrix to (x, y, 0, 1) as a row vector, as Direct3D does, rounding to 3
        /// decimals to absorb the rotation's float error.
        /// </summary>
        private static PointF Apply(Matrix m, float x, float y)
        {
            return new PointF((float)Math.Round(x * m.M11 + y * m.M21 + m.M41, 3), (float)Math.Round(x * m.M12 + y * m.M22 + m.M42, 3));
        }
    }
}
