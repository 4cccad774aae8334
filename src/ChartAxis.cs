using System;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// A value axis: horizontal below the plot or vertical left of it, with its line, ticks,
    /// labels and caption. It maps values to pixels for the grids and signals on it.
    /// </summary>
    public partial class ChartAxis : BaseElement
    {
        private bool m_Horizontal = true;
        private double m_MinValue;
        private double m_MaxValue = 10;
        private AxisStyles m_AxisStyle;
        private ScalingHelper m_ScalingHelper;

        /// <summary>
        /// A new range, position, direction or label font has set new ticks and a new pixel mapping.
        /// </summary>
        public event EventHandler ScalingChanged;

        public ChartAxis()
        {
            m_AxisStyle = new AxisStyles(this);
            m_ScalingHelper = new ScalingHelper(this);
        }

        /// <summary>
        /// True for an axis below the plot, false for one left of it.
        /// </summary>
        public bool Horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; OnScalingChanged(); }
        }

        /// <summary>
        /// The value at the start of the axis (left or bottom).
        /// </summary>
        public double MinValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; OnScalingChanged(); }
        }

        /// <summary>
        /// The value at the end of the axis (right or top).
        /// </summary>
        public double MaxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; OnScalingChanged(); }
        }

        public AxisStyles AxisStyle
        {
            get { return m_AxisStyle; }
        }

        public ScalingHelper ScalingHelper
        {
            get { return m_ScalingHelper; }
        }

        /// <summary>
        /// Pixels per value along x: x = (value - MinValue) * XFactor + XOffset; 0 on a vertical axis.
        /// </summary>
        public double XFactor
        {
            get { return m_Horizontal ? (Position.Width - 1) / (m_MaxValue - m_MinValue) : 0; }
        }

        public double XOffset
        {
            get { return m_Horizontal ? Position.Left : Position.Right - 1; }
        }

        /// <summary>
        /// Pixels per value along y (negative: values grow upwards); 0 on a horizontal axis.
        /// </summary>
        public double YFactor
        {
            get { return m_Horizontal ? 0 : -(Position.Height - 1) / (m_MaxValue - m_MinValue); }
        }

        public double YOffset
        {
            get { return m_Horizontal ? Position.Top : Position.Bottom - 1; }
        }

        /// <summary>
        /// The pixel where the axis line starts: its left end, or its bottom end.
        /// </summary>
        public float GetStartScaleValue()
        {
            return m_Horizontal ? Position.Left : Position.Bottom - 1;
        }

        /// <summary>
        /// The pixel where the axis line ends: its right end, or its top end.
        /// </summary>
        public float GetEndScaleValue()
        {
            return m_Horizontal ? Position.Right - 1 : Position.Top;
        }

        protected override Drawing NewDrawing()
        {
            return new AxisDrawingDirectX9(this);
        }

        protected override void OnPositionChanged()
        {
            OnScalingChanged();
        }

        /// <summary>
        /// Builds the ticks again, renders the axis for its new scaling and lets the elements on it
        /// follow.
        /// </summary>
        internal void OnScalingChanged()
        {
            m_ScalingHelper.Calculate();
            Render(UpdateReason.Action_AxisScalingChanged);
            Invalidate();
            if (ScalingChanged != null)
            {
                ScalingChanged(this, EventArgs.Empty);
            }
        }
    }
}
