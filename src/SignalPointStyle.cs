namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The marker drawn at each point of a signal.
    /// </summary>
    public enum SignalPointStyle
    {
        None,
        Point,
        OpenPoint,
        Square,
        OpenSquare,
        Diamond,
        OpenDiamond,
        Triangle,
        OpenTriangle,
        Letter,
        UserDefined
    }
}
