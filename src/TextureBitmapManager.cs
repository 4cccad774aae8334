using System;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Base of the managers that share images between the chart elements.
    /// </summary>
    public abstract class TextureBitmapManager : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}
