/*
 * Holds child elements and passes its own container's device, layout lock, resource loader and
 * client area on to them. Rectangles coming from children are shifted by ChildOrigin before they
 * go up to the container. Creating, disposing, saving and rendering drawings reach this element
 * first and then its children, except disposal, which runs the other way.
 */
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// An element that holds other elements; their positions are relative to its own, and it
    /// passes on its container's device, lock and resources.
    /// </summary>
    public class ContainerElement : BaseElement, IChartContainer
    {
        private VisualElements m_VisualElements;
        private bool m_ClippingEnabled;

        public ContainerElement()
        {
            // Passing this makes the container the ChartContainer of each child added.
            m_VisualElements = new VisualElements(this);
        }

        public VisualElements VisualElements
        {
            get { return m_VisualElements; }
        }

        /// <summary>
        /// Clips the children to the container's area.
        /// </summary>
        public bool ClippingEnabled
        {
            get { return m_ClippingEnabled; }
            set { m_ClippingEnabled = value; Invalidate(); }
        }

        public DirectXAccess DirectXAccess
        {
            get { return ChartContainer == null ? null : ChartContainer.DirectXAccess; }
        }

        public bool LayoutLocked
        {
            get { return ChartContainer.LayoutLocked; }
        }

        public ResourceCallbackDelegate ResourceCallback
        {
            get { return ChartContainer.ResourceCallback; }
        }

        public Rectangle ChartClientPosition
        {
            get { return ChartContainer.ChartClientPosition; }
        }

        /// <summary>
        /// Where the children's origin lies in the container's own container.
        /// </summary>
        protected virtual Point ChildOrigin
        {
            get { return Position.Location; }
        }

        /// <summary>
        /// Example: a container at (10,20) gives (-10,-20); if it sits in a parent at (5,5) that is
        /// not relativeTo, recursion adds that parent's offset for (-15,-25).
        /// </summary>
        public Point GetClientOffset(IChartContainer relativeTo, bool recursive)
        {
            Point offset = new Point(-ChildOrigin.X, -ChildOrigin.Y);
            if (recursive && ChartContainer != relativeTo)
            {
                Point containerOffset = ChartContainer.GetClientOffset(relativeTo, true);
                offset.Offset(containerOffset.X, containerOffset.Y);
            }
            return offset;
        }

        public void DrawImmediately(Rectangle rect, UpdateReason updateReason, bool forceDraw, bool ignoreLayoutLock)
        {
            // An empty rectangle means the whole area, so it goes up unshifted; offsetting it
            // would make it non-empty and draw only part.
            if (!rect.IsEmpty)
            {
                rect.Offset(ChildOrigin);
            }
            ChartContainer.DrawImmediately(rect, updateReason, forceDraw, ignoreLayoutLock);
        }

        public void Invalidate(Rectangle rect)
        {
            if (ChartContainer != null)
            {
                // Turns child coordinates into the container's own: (0,0,5,5) inside a container
                // at (10,20) becomes (10,20,5,5).
                rect.Offset(ChildOrigin);
                ChartContainer.Invalidate(rect);
            }
        }

        protected override Drawing NewDrawing()
        {
            return new ContainerElementDrawingDirectX9(this);
        }

        internal override void CreateDrawing()
        {
            // The container's own drawing exists before the children's; DisposeDrawing releases
            // them in reverse order.
            base.CreateDrawing();
            m_VisualElements.CreateDrawings();
        }

        internal override void DisposeDrawing()
        {
            m_VisualElements.DisposeDrawings();
            base.DisposeDrawing();
        }

        internal override void SaveResources(bool save)
        {
            base.SaveResources(save);
            m_VisualElements.SaveResources(save);
        }

        public override void Render(UpdateReason updateReason)
        {
            // Renders the container's own background first, so the children are rendered after it.
            base.Render(updateReason);
            m_VisualElements.Render(updateReason);
        }
    }
}
