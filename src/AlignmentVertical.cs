namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Vertical alignment of a text in its box.
    /// </summary>
    public enum AlignmentVertical
    {
        Top,
        Center,
        Bottom
    }
}
