namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Horizontal alignment of a text in its box.
    /// </summary>
    public enum AlignmentHorizontal
    {
        Left,
        Center,
        Right
    }
}
