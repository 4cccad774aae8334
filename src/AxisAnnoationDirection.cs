namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Direction of an axis caption relative to the axis.
    /// </summary>
    public enum AxisAnnoationDirection
    {
        Parallel,
        Orthogonal
    }
}
