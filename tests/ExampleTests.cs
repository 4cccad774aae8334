/*
 * Runs the example form end to end. It shows the form, forces a full redraw, and checks that the
 * last draw is the signal's line strip and that the "Sine wave" caption is drawn. It then pumps
 * messages for a while and redraws, expecting the signal's vertex bytes to have changed.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using XChartExample;
using Xunit;

namespace XChart.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void TheExampleDrawsItsChartAndItsTimerMovesTheSignal()
        {
            using (ExampleForm form = new ExampleForm())
            {
                form.Show();
                Device device = form.Chart.DirectXAccess.Device;
                // DoEvents lets the form finish showing before records are cleared, so the later
                // checks see only the forced redraw.
                Application.DoEvents();
                device.ClearRecords();
                form.Chart.DrawImmediately(System.Drawing.Rectangle.Empty, UpdateReason.Draw_Invalide, true, false);
                DrawRecord signal = device.Draws.Last();
                Assert.Equal(PrimitiveType.LineStrip, signal.PrimitiveType);
                Assert.Contains(device.Strings, s => s.Text == "Sine wave");
                byte[] before = signal.VertexBytes;

                // Let the timer tick a few times.
                Stopwatch watch = Stopwatch.StartNew();
                // The loop pumps messages rather than sleeping, because a blocked thread would
                // hold back anything delivered through its message queue, such as a form timer.
                while (watch.ElapsedMilliseconds < 300)
                {
                    Application.DoEvents();
                }
                device.ClearRecords();
                form.Chart.DrawImmediately(System.Drawing.Rectangle.Empty, UpdateReason.Draw_Invalide, true, false);
                Assert.NotEqual(before, device.Draws.Last().VertexBytes);
            }
        }
    }
}
