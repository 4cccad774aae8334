using System;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The chart window: owns the Direct3D access and draws its elements with it.
    /// </summary>
    public class ChartControl : UserControl, IChartContainer
    {
        private DirectXAccess m_DirectXAccess = new DirectXAccess();
        private bool m_DirectXInitialized;
        private VisualElements m_VisualElements;
        private bool m_LayoutLocked;
        private bool m_ResourcesSaved;
        private ResourceCallbackDelegate m_ResourceCallback = new ResourceCallbackDelegate(LoadImageFile);

        public ChartControl()
        {
            m_VisualElements = new VisualElements(this);
        }

        public DirectXAccess DirectXAccess
        {
            get { return m_DirectXAccess; }
        }

        public VisualElements VisualElements
        {
            get { return m_VisualElements; }
        }

        /// <summary>
        /// While true the drawings fill no vertex buffers; unlocking renders every drawing again.
        /// </summary>
        public bool LayoutLocked
        {
            get { return m_LayoutLocked; }
            set
            {
                if (m_LayoutLocked != value)
                {
                    m_LayoutLocked = value;
                    if (!m_LayoutLocked)
                    {
                        m_VisualElements.Render(UpdateReason.Action_AxisScalingChanged);
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Loads the images the elements name; by default the identifier is an image file.
        /// </summary>
        public ResourceCallbackDelegate ResourceCallback
        {
            get { return m_ResourceCallback; }
            set { m_ResourceCallback = value; }
        }

        public Rectangle ChartClientPosition
        {
            get { return ClientRectangle; }
        }

        public Point GetClientOffset(IChartContainer relativeTo, bool recursive)
        {
            return Point.Empty;
        }

        public void DrawImmediately(Rectangle rect, UpdateReason updateReason, bool forceDraw, bool ignoreLayoutLock)
        {
            if (!m_DirectXInitialized || (!forceDraw && !Visible) || (m_LayoutLocked && !ignoreLayoutLock))
            {
                return;
            }
            m_DirectXAccess.Render(m_VisualElements, BackColor, rect, updateReason);
        }

        /// <summary>
        /// Also lists the rectangle for Render's redraw when advanced invalidation is used.
        /// </summary>
        void IChartContainer.Invalidate(Rectangle rect)
        {
            if (m_DirectXAccess.UseAdvancedInvalidation)
            {
                m_DirectXAccess.InvalidateList.Add(rect);
            }
            Invalidate(rect);
        }

        private static Bitmap LoadImageFile(ref string identifier)
        {
            Bitmap bitmap = new Bitmap(identifier);
            bitmap.Tag = "File";
            return bitmap;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!m_DirectXInitialized)
            {
                if (!m_DirectXAccess.InitializeDirectX9(this))
                {
                    throw new DirectX9NotSupportedException();
                }
                m_DirectXInitialized = true;
                m_VisualElements.CreateDrawings();
            }
        }

        /// <summary>
        /// Releases the drawings' device resources when the chart is hidden and builds them again
        /// when it is shown after that.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (m_DirectXInitialized && Visible == m_ResourcesSaved)
            {
                m_ResourcesSaved = !Visible;
                m_VisualElements.SaveResources(m_ResourcesSaved);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The device clears the background itself.
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_DirectXInitialized)
            {
                // With advanced invalidation a whole-window paint (Invalidate(), a resize) and a
                // paint no element listed a rectangle for (the first one, the system's) redraw the
                // window; an empty list draws nothing.
                if (m_DirectXAccess.UseAdvancedInvalidation && (e.ClipRectangle == ClientRectangle || m_DirectXAccess.InvalidateList.Count == 0))
                {
                    m_DirectXAccess.InvalidateList.Add(ClientRectangle);
                }
                m_DirectXAccess.Render(m_VisualElements, BackColor, e.ClipRectangle, UpdateReason.Draw_Invalide);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (m_DirectXInitialized)
            {
                m_DirectXAccess.ResizeRenderWindow(this);
                Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_DirectXInitialized)
            {
                m_VisualElements.DisposeDrawings();
                m_DirectXAccess.Dispose();
                m_DirectXInitialized = false;
            }
            base.Dispose(disposing);
        }
    }
}
