/*
 * Builds a form whose chart control fills it, and adds a title, two axes, a grid and a signal to
 * the chart's visual elements. The grid and the signal are given both axes, so they share one
 * value-to-pixel mapping. A Windows Forms timer asks the value store to refresh every 50 ms, and
 * the store's change event hands its four buffers to the signal. The constructor calls that
 * handler once itself, so the signal has data before the first tick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Visualization.Instruments.XChart;

namespace XChartExample
{
    /// <summary>
    /// A window with one chart: a title above the plot, an x axis below it, a y axis left of it, a
    /// grid over it and a sine signal that a timer moves.
    /// </summary>
    public class ExampleForm : Form
    {
        private ChartControl m_Chart = new ChartControl();
        private TextElement m_Title = new TextElement();
        private ChartAxis m_XAxis = new ChartAxis();
        private ChartAxis m_YAxis = new ChartAxis();
        private ChartGrid m_Grid = new ChartGrid();
        private ChartSignal m_Signal = new ChartSignal();
        private ValueStore m_ValueStore = new ValueStore();
        private Timer m_Timer = new Timer();

        public ExampleForm()
        {
            Text = "XChart example";
            ClientSize = new Size(640, 480);
            m_Chart.Dock = DockStyle.Fill;
            m_Chart.BackColor = Color.White;
            Controls.Add(m_Chart);

            m_Title.Position = new Rectangle(60, 5, 560, 30);
            m_Title.Text = "Sine wave";
            m_Chart.VisualElements.Add(m_Title);

            // The plot area is (60, 40, 560, 390); the axes lie along its bottom and left edges.
            Rectangle plot = new Rectangle(60, 40, 560, 390);
            // The x axis strip lies just under the plot. plot.Bottom is 40 + 390 = 430, so the
            // strip spans (60, 430, 560, 45). Its caption box, at 25 to 43 inside the strip, ends
            // at y 473, inside the 480-pixel client area.
            m_XAxis.Position = new Rectangle(plot.Left, plot.Bottom, plot.Width, 45);
            m_XAxis.MinValue = 0;
            // With this range over 560 pixels, XFactor is (560 - 1) / 10 = 55.9 pixels per second
            // and XOffset is 60, so 5 s maps to x = 339.5.
            m_XAxis.MaxValue = 10;
            m_XAxis.AxisStyle.AnnotationText = "Time [s]";
            m_XAxis.AxisStyle.AnnotationRectangle = new RectangleF(0, 25, plot.Width, 18);
            m_XAxis.AxisStyle.DrawAnnotation = true;
            m_Chart.VisualElements.Add(m_XAxis);

            m_YAxis.Horizontal = false;
            m_YAxis.Position = new Rectangle(0, plot.Top, plot.Left, plot.Height);
            // The range of ±1.5 is wider than the store's MinY/MaxY of ±1. YFactor is -(390 - 1) /
            // 3 ≈ -129.7 and YOffset is 430 - 1 = 429.
            m_YAxis.MinValue = -1.5;
            m_YAxis.MaxValue = 1.5;
            m_YAxis.AxisStyle.AnnotationText = "Value";
            m_YAxis.AxisStyle.AnnotationRectangle = new RectangleF(0, 0, 18, plot.Height);
            m_YAxis.AxisStyle.DrawAnnotation = true;
            m_Chart.VisualElements.Add(m_YAxis);

            m_Grid.Position = plot;
            m_Grid.XAxis = m_XAxis;
            m_Grid.YAxis = m_YAxis;
            m_Chart.VisualElements.Add(m_Grid);

            m_Signal.Position = plot;
            m_Signal.XAxis = m_XAxis;
            m_Signal.YAxis = m_YAxis;
            m_Chart.VisualElements.Add(m_Signal);

            m_ValueStore.BufferSize = 2000;
            m_ValueStore.MinY = -1;
            m_ValueStore.MaxY = 1;
            m_ValueStore.InitializeBuffer();
            m_ValueStore.ValueStoreChanged += new ValueStoreChangedDelegate(ValueStore_ValueStoreChanged);
            ValueStore_ValueStoreChanged(false);

            m_Timer.Interval = 50;
            m_Timer.Tick += new EventHandler(Timer_Tick);
            m_Timer.Start();
        }

        /// <summary>
        /// This runs on the UI thread, since it is a Windows Forms timer.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            m_ValueStore.RefreshData();
        }

        private void ValueStore_ValueStoreChanged(bool forceUpdate)
        {
            m_Signal.SetData(m_ValueStore.DataBufferX, m_ValueStore.DataBufferY, m_ValueStore.DataBufferZ, m_ValueStore.DataBufferColor);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This stops the ticks. The chart is in Controls, so base.Dispose disposes it.
                m_Timer.Dispose();
            }
            base.Dispose(disposing);
        }

        public ChartControl Chart
        {
            get { return m_Chart; }
        }
    }
}
