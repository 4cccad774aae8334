namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Which font of an element has changed.
    /// </summary>
    public enum ChartFontType
    {
        TextFont,
        AxisLabel,
        AxisAnnotation
    }
}
