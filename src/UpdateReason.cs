namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Why an element is rendered or drawn.
    /// </summary>
    [System.Flags]
    public enum UpdateReason
    {
        None = 0,
        Draw_Invalide = 1,
        Draw_AddOnly = 2,
        Action_AxisScalingChanged = 4,
        System_AdvancedInvalidation = 8
    }
}
