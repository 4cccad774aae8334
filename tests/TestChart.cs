using System;
using System.Drawing;
using System.Windows.Forms;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;

// The device is shared by every chart, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XChart.Tests
{
    /// <summary>
    /// A chart in a form, its handle created as the program does, and the stand-in device it draws on.
    /// </summary>
    sealed class TestChart : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly ChartControl Chart = new ChartControl();

        /// <param name="beforeHandle">Settings made before the handle exists, as a form's constructor makes them.</param>
        public TestChart(int width = 400, int height = 300, Action<ChartControl> beforeHandle = null)
        {
            Chart.Size = new Size(width, height);
            beforeHandle?.Invoke(Chart);
            Form.Controls.Add(Chart);
            IntPtr handle = Chart.Handle;
        }

        public Device Device
        {
            get { return Chart.DirectXAccess.Device; }
        }

        public T Add<T>(T element, Rectangle position) where T : BaseElement
        {
            element.Position = position;
            Chart.VisualElements.Add(element);
            return element;
        }

        /// <summary>
        /// Draws the whole chart at once and returns the device with only that draw's records.
        /// </summary>
        public Device Draw(UpdateReason updateReason = UpdateReason.Draw_Invalide)
        {
            Device.ClearRecords();
            Chart.DrawImmediately(Rectangle.Empty, updateReason, true, false);
            return Device;
        }

        public void Dispose()
        {
            Chart.Dispose();
            Form.Dispose();
        }
    }
}
