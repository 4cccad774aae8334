namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Base of the grid drawings.
    /// </summary>
    public abstract class GridDrawing : Drawing
    {
        protected GridDrawing(ChartGrid grid)
            : base(grid)
        {
        }

        public ChartGrid ChartGrid
        {
            get { return (ChartGrid)BaseElement; }
        }
    }
}
