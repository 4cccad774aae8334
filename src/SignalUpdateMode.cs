namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// How the items a signal shows were last changed.
    /// </summary>
    public enum SignalUpdateMode
    {
        NewData,
        AppendData,
        InternalRefresh
    }
}
