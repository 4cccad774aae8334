using System;
using System.Collections.Generic;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The ticks of an axis: labelled major ticks 1, 2 or 5 times a power of ten apart, spaced so
    /// their labels fit, and minor ticks between them.
    /// </summary>
    public class ScalingHelper
    {
        /// <summary>
        /// Tolerance, in minor steps, for a range end that lies on a tick but for rounding.
        /// </summary>
        private const double m_cTolerance = 1e-9;

        private static readonly int[] m_cMantissas = { 1, 2, 5 };
        private ChartAxis m_Axis;
        private List<DrawingListItems> m_DrawingList = new List<DrawingListItems>();

        internal ScalingHelper(ChartAxis axis)
        {
            m_Axis = axis;
        }

        /// <summary>
        /// The ticks inside the range, in increasing value; empty for a zero range or an axis with no
        /// length. A reversed range (MinValue above MaxValue) has the ticks of its normal range.
        /// </summary>
        public List<DrawingListItems> DrawingList
        {
            get { return m_DrawingList; }
        }

        /// <summary>
        /// Builds the ticks for the axis's range and length and measures their labels.
        /// </summary>
        internal void Calculate()
        {
            List<DrawingListItems> list = new List<DrawingListItems>();
            double low = Math.Min(m_Axis.MinValue, m_Axis.MaxValue);
            double high = Math.Max(m_Axis.MinValue, m_Axis.MaxValue);
            double span = high - low;
            int length = (m_Axis.Horizontal ? m_Axis.Position.Width : m_Axis.Position.Height) - 1;

            if (span > 0 && length > 0)
            {
                // From a step of at most one pixel up to the first whose labels do not crowd.
                int exponent = (int)Math.Floor(Math.Log10(span / length));
                int mantissa = 0;
                while (Step(mantissa, exponent) / span * length < MinimumSpacing(low, high, exponent))
                {
                    mantissa++;
                    if (mantissa == m_cMantissas.Length)
                    {
                        mantissa = 0;
                        exponent++;
                    }
                }

                // A step of 2 is cut in four, the others in five.
                int subdivisions = (m_cMantissas[mantissa] == 2 ? 4 : 5);
                double minorStep = Step(mantissa, exponent) / subdivisions;
                int decimals = Math.Max(0, -exponent);
                long first = (long)Math.Ceiling(low / minorStep - m_cTolerance);
                long last = (long)Math.Floor(high / minorStep + m_cTolerance);
                for (long i = first; i <= last; i++)
                {
                    double value = Math.Min(Math.Max(i * minorStep, low), high);
                    bool major = (i % subdivisions == 0);
                    list.Add(new DrawingListItems(value, major, major ? Format(value, decimals) : null));
                }
            }

            m_DrawingList = list;
            m_Axis.AxisStyle.MeasureLabels(list);
        }

        private static double Step(int mantissa, int exponent)
        {
            return m_cMantissas[mantissa] * Math.Pow(10, exponent);
        }

        private static string Format(double value, int decimals)
        {
            return value.ToString("F" + decimals);
        }

        /// <summary>
        /// Pixels needed between major ticks: on a horizontal axis the wider label of the range ends
        /// plus a label height, on a vertical one two label heights.
        /// </summary>
        private int MinimumSpacing(double low, double high, int exponent)
        {
            int decimals = Math.Max(0, -exponent);
            Size lowSize = m_Axis.AxisStyle.MeasureLabel(Format(low, decimals));
            Size highSize = m_Axis.AxisStyle.MeasureLabel(Format(high, decimals));
            if (m_Axis.Horizontal)
            {
                return Math.Max(lowSize.Width, highSize.Width) + lowSize.Height;
            }
            return 2 * lowSize.Height;
        }
    }
}
