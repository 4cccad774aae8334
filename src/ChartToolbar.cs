using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// A toolbar drawn as a snapshot of a Windows Forms control; while hidden, an arrow to open it
    /// may be shown instead.
    /// </summary>
    public class ChartToolbar : BaseElement
    {
        private Control m_ToolbarControl;
        private bool m_ToolbarVisible = true;
        private bool m_OpenIconVisible = true;
        private Rectangle m_OpenButtonPosition;

        public ChartToolbar(Control toolbarControl)
        {
            m_ToolbarControl = toolbarControl;
        }

        /// <summary>
        /// The control whose snapshot is drawn at the toolbar's position.
        /// </summary>
        public Control ToolbarControl
        {
            get { return m_ToolbarControl; }
            set { m_ToolbarControl = value; Update(); }
        }

        public bool ToolbarVisible
        {
            get { return m_ToolbarVisible; }
            set
            {
                m_ToolbarVisible = value;
                Update();
                InvalidateOpenButton();
            }
        }

        /// <summary>
        /// Shows the open arrow at OpenButtonPosition while the toolbar is hidden.
        /// </summary>
        public bool OpenIconVisible
        {
            get { return m_OpenIconVisible; }
            set
            {
                m_OpenIconVisible = value;
                Update();
                InvalidateOpenButton();
            }
        }

        /// <summary>
        /// Where the open arrow is drawn, in the container's coordinates.
        /// </summary>
        public Rectangle OpenButtonPosition
        {
            get { return m_OpenButtonPosition; }
            set
            {
                InvalidateOpenButton();
                m_OpenButtonPosition = value;
                InvalidateOpenButton();
            }
        }

        protected override Drawing NewDrawing()
        {
            return new ToolbarDrawingDirectX9(this);
        }

        private void InvalidateOpenButton()
        {
            if (ChartContainer != null)
            {
                ChartContainer.Invalidate(m_OpenButtonPosition);
            }
        }
    }
}
