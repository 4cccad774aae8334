using System.Drawing;
using System.Windows.Forms;
using torneTec.Visualization.Instruments.XChart;

namespace XChartExample
{
    /// <summary>
    /// A window with one chart: a title above the plot.
    /// </summary>
    public class ExampleForm : Form
    {
        private ChartControl m_Chart = new ChartControl();
        private TextElement m_Title = new TextElement();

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
        }

        public ChartControl Chart
        {
            get { return m_Chart; }
        }
    }
}
