namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// How the points of a signal are joined.
    /// </summary>
    public enum SignalLineStyle
    {
        None,
        Direct,
        Fill
    }
}
