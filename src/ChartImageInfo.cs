using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Kept in a shared texture's Tag: its cache key, its reference count and the size of the image
    /// it was made from.
    /// </summary>
    public class ChartImageInfo
    {
        public string UniqueName;
        public int RefCount;
        public Size Size;
    }
}
