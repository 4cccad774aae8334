using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart.Properties
{
    /// <summary>
    /// Images embedded in the assembly.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The arrow that opens a hidden toolbar; a new bitmap on every call.
        /// </summary>
        internal static Bitmap open_arrow
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("open_arrow.png")); }
        }
    }
}
