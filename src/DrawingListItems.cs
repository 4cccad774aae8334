namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// One tick of an axis: its value and, for a major tick, its label.
    /// </summary>
    public class DrawingListItems
    {
        private double m_Position;
        private bool m_HasLabel;
        private string m_Label;

        public DrawingListItems(double position, bool hasLabel, string label)
        {
            m_Position = position;
            m_HasLabel = hasLabel;
            m_Label = label;
        }

        /// <summary>
        /// The axis value of the tick.
        /// </summary>
        public double Position
        {
            get { return m_Position; }
        }

        /// <summary>
        /// True for a major tick, drawn longer and labelled.
        /// </summary>
        public bool HasLabel
        {
            get { return m_HasLabel; }
        }

        /// <summary>
        /// The text of a major tick; null for a minor one.
        /// </summary>
        public string Label
        {
            get { return m_Label; }
        }
    }
}
