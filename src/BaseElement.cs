using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Base of every chart element: its place in its container, its style and its drawing.
    /// </summary>
    public abstract class BaseElement
    {
        private IChartContainer m_ChartContainer;
        private Rectangle m_Position;
        private BaseStyle m_BaseStyle;
        private Drawing m_Drawing;

        protected BaseElement()
        {
            m_BaseStyle = new BaseStyle(this);
        }

        /// <summary>
        /// The container the element was added to.
        /// </summary>
        public IChartContainer ChartContainer
        {
            get { return m_ChartContainer; }
            internal set { m_ChartContainer = value; }
        }

        /// <summary>
        /// The element's rectangle in its container's coordinates.
        /// </summary>
        public Rectangle Position
        {
            get { return m_Position; }
            set
            {
                if (m_Position != value)
                {
                    // The old area is painted again too, so nothing is left behind.
                    Invalidate();
                    m_Position = value;
                    OnPositionChanged();
                }
            }
        }

        public BaseStyle BaseStyle
        {
            get { return m_BaseStyle; }
        }

        /// <summary>
        /// The drawing, once the element's container has a device.
        /// </summary>
        public Drawing Drawing
        {
            get { return m_Drawing; }
        }

        /// <summary>
        /// Creates the element's own drawing.
        /// </summary>
        protected abstract Drawing NewDrawing();

        internal virtual void CreateDrawing()
        {
            if (m_Drawing == null)
            {
                m_Drawing = NewDrawing();
                // A new drawing has every resource to fill, as after a new scaling.
                Render(UpdateReason.Action_AxisScalingChanged);
            }
        }

        internal virtual void DisposeDrawing()
        {
            if (m_Drawing != null)
            {
                m_Drawing.Dispose();
                m_Drawing = null;
            }
        }

        /// <summary>
        /// Releases the drawing's device resources (save) or builds them again.
        /// </summary>
        internal virtual void SaveResources(bool save)
        {
            if (m_Drawing != null)
            {
                if (save)
                {
                    m_Drawing.SaveResources();
                }
                else
                {
                    m_Drawing.RestoreResources();
                }
            }
        }

        /// <summary>
        /// Fills the drawing's resources for the element's position.
        /// </summary>
        public virtual void Render(UpdateReason updateReason)
        {
            if (m_Drawing != null)
            {
                m_Drawing.Render(m_Position, updateReason);
            }
        }

        public virtual void Draw(Rectangle rect, UpdateReason updateReason)
        {
            m_Drawing.Draw(rect, updateReason);
        }

        /// <summary>
        /// Asks the container to paint the element's position again.
        /// </summary>
        public void Invalidate()
        {
            if (m_ChartContainer != null)
            {
                m_ChartContainer.Invalidate(m_Position);
            }
        }

        /// <summary>
        /// Renders the drawing again after a change of the element and paints it.
        /// </summary>
        protected internal void Update()
        {
            Render(UpdateReason.Draw_Invalide);
            Invalidate();
        }

        protected virtual void OnPositionChanged()
        {
            Update();
        }
    }
}
