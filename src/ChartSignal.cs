using System;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// A data series drawn over the plot area against an x and a y axis. Its data are four arrays
    /// (x, y, z, colour), shown all at once or appended to, the arrays being a ring.
    /// </summary>
    public class ChartSignal : BaseElement
    {
        private ChartAxis m_XAxis;
        private ChartAxis m_YAxis;
        private Color m_Color = Color.Blue;
        private SignalLineStyle m_LineStyle = SignalLineStyle.Direct;
        private int m_LineWidth = 1;
        private SignalPointStyle m_PointStyle = SignalPointStyle.None;
        private int m_PointSize = 5;
        private string m_PointImagePath;
        private SignalColor m_SignalColor = new SignalColor();
        private SignalStatistics m_Statistics = new SignalStatistics();
        private bool m_CheckExtremeValues;
        private bool m_ShowIndices;
        private double m_YConversionOffset;
        private bool m_ClippingEnabled = true;
        private bool m_MultiSamplingEnabled;
        private bool m_DrawOnlyNewPointsIfPossible;
        private bool m_DownsamplingEnabled;

        private double[] m_XBuffer;
        private double[] m_YBuffer;
        private double[] m_ZBuffer;
        private int[] m_ColorBuffer;
        private int m_VisibleItems;
        private int m_NextSourceIndex;

        public ChartAxis XAxis
        {
            get { return m_XAxis; }
            set
            {
                Follow(m_XAxis, value);
                m_XAxis = value;
            }
        }

        public ChartAxis YAxis
        {
            get { return m_YAxis; }
            set
            {
                Follow(m_YAxis, value);
                m_YAxis = value;
            }
        }

        /// <summary>
        /// The colour of the line and the points.
        /// </summary>
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; Refresh(); }
        }

        public SignalLineStyle LineStyle
        {
            get { return m_LineStyle; }
            set { m_LineStyle = value; CheckLineResources(); }
        }

        /// <summary>
        /// Width of the line in pixels; wider than 1 it is drawn as a strip of triangles.
        /// </summary>
        public int LineWidth
        {
            get { return m_LineWidth; }
            set { m_LineWidth = value; CheckLineResources(); }
        }

        public SignalPointStyle PointStyle
        {
            get { return m_PointStyle; }
            set { m_PointStyle = value; CreatePointResources(); }
        }

        /// <summary>
        /// Width and height of a point in pixels.
        /// </summary>
        public int PointSize
        {
            get { return m_PointSize; }
            set { m_PointSize = value; CreatePointResources(); }
        }

        /// <summary>
        /// The image of the points in SignalPointStyle.UserDefined.
        /// </summary>
        public string PointImagePath
        {
            get { return m_PointImagePath; }
            set { m_PointImagePath = value; CreatePointResources(); }
        }

        /// <summary>
        /// Colours the points by their value.
        /// </summary>
        public SignalColor SignalColor
        {
            get { return m_SignalColor; }
            set { m_SignalColor = value; Refresh(); }
        }

        public SignalStatistics Statistics
        {
            get { return m_Statistics; }
        }

        /// <summary>
        /// Keeps the data's extremes in Statistics and reports data beyond them.
        /// </summary>
        public bool CheckExtremeValues
        {
            get { return m_CheckExtremeValues; }
            set { m_CheckExtremeValues = value; }
        }

        /// <summary>
        /// Places the points at their index in the arrays instead of their x value.
        /// </summary>
        public bool ShowIndices
        {
            get { return m_ShowIndices; }
            set { m_ShowIndices = value; Refresh(); }
        }

        /// <summary>
        /// Added to every y value.
        /// </summary>
        public double YConversionOffset
        {
            get { return m_YConversionOffset; }
            set { m_YConversionOffset = value; Refresh(); }
        }

        /// <summary>
        /// Clips the signal to its position.
        /// </summary>
        public bool ClippingEnabled
        {
            get { return m_ClippingEnabled; }
            set { m_ClippingEnabled = value; Invalidate(); }
        }

        public bool MultiSamplingEnabled
        {
            get { return m_MultiSamplingEnabled; }
            set { m_MultiSamplingEnabled = value; Invalidate(); }
        }

        /// <summary>
        /// Appended data draw only the new points on top of the window instead of repainting it.
        /// </summary>
        public bool DrawOnlyNewPointsIfPossible
        {
            get { return m_DrawOnlyNewPointsIfPossible; }
            set { m_DrawOnlyNewPointsIfPossible = value; }
        }

        /// <summary>
        /// Draws the minimum and maximum of each interval of items instead of every item.
        /// </summary>
        public bool DownsamplingEnabled
        {
            get { return m_DownsamplingEnabled; }
            set
            {
                m_DownsamplingEnabled = value;
                if (Drawing != null)
                {
                    DisposeDrawing();
                    CreateDrawing();
                }
            }
        }

        private SignalDrawing SignalDrawing
        {
            get { return (SignalDrawing)Drawing; }
        }

        /// <summary>
        /// Shows all items of the arrays.
        /// </summary>
        public SetDataResult SetData(double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color)
        {
            m_XBuffer = xBuffer;
            m_YBuffer = yBuffer;
            m_ZBuffer = zBuffer;
            m_ColorBuffer = color;
            m_VisibleItems = xBuffer.Length;
            m_NextSourceIndex = 0;
            SetDataResult result = RefreshVisibleItems(SignalUpdateMode.NewData);
            Invalidate();
            return result;
        }

        /// <summary>
        /// Draws the numberOfNewItems items that follow the last ones shown in the arrays, which
        /// are a ring; the oldest items shown give way to them.
        /// </summary>
        public SetDataResult AppendData(double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color, int numberOfNewItems)
        {
            m_XBuffer = xBuffer;
            m_YBuffer = yBuffer;
            m_ZBuffer = zBuffer;
            m_ColorBuffer = color;
            int firstIndexSource = m_NextSourceIndex;
            m_NextSourceIndex = (m_NextSourceIndex + numberOfNewItems) % xBuffer.Length;
            m_VisibleItems = Math.Min(m_VisibleItems + numberOfNewItems, xBuffer.Length);
            if (SignalDrawing == null)
            {
                return SetDataResult.OK;
            }
            SetDataResult result = SignalDrawing.AppendItems(xBuffer, yBuffer, zBuffer, color, firstIndexSource, numberOfNewItems);
            if (m_DrawOnlyNewPointsIfPossible)
            {
                ChartContainer.DrawImmediately(Position, UpdateReason.Draw_AddOnly, false, false);
            }
            else
            {
                Invalidate();
            }
            return result;
        }

        /// <summary>
        /// Writes the items shown into the drawing again, e.g. after a new scaling or a device reset.
        /// </summary>
        public SetDataResult RefreshVisibleItems(SignalUpdateMode updateMode)
        {
            if (SignalDrawing == null || m_XBuffer == null)
            {
                return SetDataResult.OK;
            }
            int firstIndexSource = (m_NextSourceIndex - m_VisibleItems + m_XBuffer.Length) % Math.Max(1, m_XBuffer.Length);
            return SignalDrawing.ShowItems(m_XBuffer, m_YBuffer, m_ZBuffer, m_ColorBuffer, firstIndexSource, m_VisibleItems, updateMode);
        }

        public override void Render(UpdateReason updateReason)
        {
            RefreshVisibleItems(SignalUpdateMode.InternalRefresh);
        }

        protected override Drawing NewDrawing()
        {
            if (m_DownsamplingEnabled)
            {
                return new SignalDrawingDSDirectX9(this);
            }
            return new SignalDrawingDirectX9(this);
        }

        private void Follow(ChartAxis oldAxis, ChartAxis newAxis)
        {
            if (oldAxis != null)
            {
                oldAxis.ScalingChanged -= new EventHandler(Axis_ScalingChanged);
            }
            if (newAxis != null)
            {
                newAxis.ScalingChanged += new EventHandler(Axis_ScalingChanged);
            }
        }

        private void Axis_ScalingChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            RefreshVisibleItems(SignalUpdateMode.InternalRefresh);
            Invalidate();
        }

        private void CheckLineResources()
        {
            if (SignalDrawing != null)
            {
                SignalDrawing.CheckLineResources();
            }
            Refresh();
        }

        private void CreatePointResources()
        {
            if (SignalDrawing != null)
            {
                SignalDrawing.CheckLineResources();
                SignalDrawing.CreatePointResources(m_PointStyle, m_PointSize);
            }
            Refresh();
        }
    }
}
