using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Hosts chart elements: the chart control itself and the container elements inside it.
    /// </summary>
    public interface IChartContainer
    {
        /// <summary>
        /// The Direct3D access of the chart window the elements are drawn into.
        /// </summary>
        DirectXAccess DirectXAccess { get; }

        /// <summary>
        /// While true the drawings fill no vertex buffers; unlocking renders them all again.
        /// </summary>
        bool LayoutLocked { get; }

        /// <summary>
        /// Loads the images that elements name by an identifier.
        /// </summary>
        ResourceCallbackDelegate ResourceCallback { get; }

        /// <summary>
        /// The client area of the chart window, in window coordinates.
        /// </summary>
        Rectangle ChartClientPosition { get; }

        /// <summary>
        /// The elements of this container.
        /// </summary>
        VisualElements VisualElements { get; }

        /// <summary>
        /// The offset that turns window coordinates into this container's coordinates (the negative
        /// of its origin), up to relativeTo (null: the window); recursive adds the offsets of the
        /// containers above.
        /// </summary>
        Point GetClientOffset(IChartContainer relativeTo, bool recursive);

        /// <summary>
        /// Draws and presents the rectangle (empty: all) at once instead of waiting for a paint.
        /// forceDraw draws even while the chart window is hidden, ignoreLayoutLock even while the
        /// layout is locked.
        /// </summary>
        void DrawImmediately(Rectangle rect, UpdateReason updateReason, bool forceDraw, bool ignoreLayoutLock);

        /// <summary>
        /// Asks for the rectangle, in this container's coordinates, to be painted again.
        /// </summary>
        void Invalidate(Rectangle rect);
    }
}
