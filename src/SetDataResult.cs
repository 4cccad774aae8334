namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The outcome of handing data to a signal.
    /// </summary>
    [System.Flags]
    public enum SetDataResult
    {
        OK = 0,
        XDataLimitExceeded = 1,
        YDataLimitExceeded = 2,
        DoubleLimitExceeded = 4
    }
}
