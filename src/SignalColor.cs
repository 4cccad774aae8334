using System;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Colours a signal's points by their value: from MinColor at MinValue to MaxColor at MaxValue,
    /// blended in between. The plain instance leaves the signal's own colour.
    /// </summary>
    public class SignalColor
    {
        private bool m_NeedsCalculatedColor;
        private double m_MinValue;
        private Color m_MinColor;
        private double m_MaxValue;
        private Color m_MaxColor;

        public SignalColor()
        {
        }

        public SignalColor(double minValue, Color minColor, double maxValue, Color maxColor)
        {
            m_NeedsCalculatedColor = true;
            m_MinValue = minValue;
            m_MinColor = minColor;
            m_MaxValue = maxValue;
            m_MaxColor = maxColor;
        }

        /// <summary>
        /// True when the points take their colour from GetColor.
        /// </summary>
        public bool NeedsCalculatedColor
        {
            get { return m_NeedsCalculatedColor; }
        }

        public Color GetColor(double value)
        {
            double part = Math.Max(0, Math.Min(1, (value - m_MinValue) / (m_MaxValue - m_MinValue)));
            return Color.FromArgb(Blend(m_MinColor.A, m_MaxColor.A, part), Blend(m_MinColor.R, m_MaxColor.R, part),
                Blend(m_MinColor.G, m_MaxColor.G, part), Blend(m_MinColor.B, m_MaxColor.B, part));
        }

        private static int Blend(int from, int to, double part)
        {
            return (int)Math.Round(from + (to - from) * part);
        }
    }
}
