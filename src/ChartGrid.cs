using System;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Lines across the plot area at the ticks of an x and a y axis; it follows their scaling.
    /// </summary>
    public class ChartGrid : BaseElement
    {
        private ChartAxis m_XAxis;
        private ChartAxis m_YAxis;
        private Color m_MajorLineColor = Color.Gray;
        private Color m_MinorLineColor = Color.LightGray;

        /// <summary>
        /// The axis whose ticks give the vertical lines.
        /// </summary>
        public ChartAxis XAxis
        {
            get { return m_XAxis; }
            set
            {
                Leave(m_XAxis);
                m_XAxis = value;
                Follow(m_XAxis);
            }
        }

        /// <summary>
        /// The axis whose ticks give the horizontal lines.
        /// </summary>
        public ChartAxis YAxis
        {
            get { return m_YAxis; }
            set
            {
                Leave(m_YAxis);
                m_YAxis = value;
                Follow(m_YAxis);
            }
        }

        /// <summary>
        /// Colour of the lines at labelled ticks.
        /// </summary>
        public Color MajorLineColor
        {
            get { return m_MajorLineColor; }
            set { m_MajorLineColor = value; RenderLines(); }
        }

        public Color MinorLineColor
        {
            get { return m_MinorLineColor; }
            set { m_MinorLineColor = value; RenderLines(); }
        }

        /// <summary>
        /// The number of lines the axes' ticks give (an axis not set gives none).
        /// </summary>
        public int NumberOfGridLines
        {
            get
            {
                int count = 0;
                if (m_XAxis != null)
                {
                    count += m_XAxis.ScalingHelper.DrawingList.Count;
                }
                if (m_YAxis != null)
                {
                    count += m_YAxis.ScalingHelper.DrawingList.Count;
                }
                return count;
            }
        }

        protected override Drawing NewDrawing()
        {
            return new GridDrawingDirectX9(this);
        }

        private void Leave(ChartAxis axis)
        {
            if (axis != null)
            {
                axis.ScalingChanged -= Axis_ScalingChanged;
            }
        }

        private void Follow(ChartAxis axis)
        {
            if (axis != null)
            {
                axis.ScalingChanged += Axis_ScalingChanged;
            }
            RenderLines();
        }

        private void Axis_ScalingChanged(object sender, EventArgs e)
        {
            RenderLines();
        }

        /// <summary>
        /// The drawing fills its lines only for a new scaling.
        /// </summary>
        private void RenderLines()
        {
            Render(UpdateReason.Action_AxisScalingChanged);
            Invalidate();
        }
    }
}
