using System;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Base of every element drawing: Render fills the device resources from the element, Draw
    /// issues the draw calls. An element holds its drawing through this type.
    /// </summary>
    public abstract class Drawing : IDisposable
    {
        private BaseElement m_BaseElement;

        /// <summary>
        /// For drawings that take their element in their own constructor.
        /// </summary>
        protected Drawing()
        {
        }

        protected Drawing(BaseElement owner)
        {
            m_BaseElement = owner;
        }

        public BaseElement BaseElement
        {
            get { return m_BaseElement; }
        }

        public BaseStyle BaseStyle
        {
            get { return m_BaseElement.BaseStyle; }
        }

        /// <summary>
        /// True when the drawing needs the textured vertex buffer for more than the style image.
        /// </summary>
        protected virtual bool AdditionalImageDrawingEnabled
        {
            get { return false; }
        }

        public virtual void Render(Rectangle rect, UpdateReason updateReason)
        {
        }

        public virtual void Draw(Rectangle rect, UpdateReason updateReason)
        {
        }

        /// <summary>
        /// Releases the device resources while the chart is hidden.
        /// </summary>
        public virtual void SaveResources()
        {
        }

        /// <summary>
        /// Builds the resources released by SaveResources again.
        /// </summary>
        public virtual void RestoreResources()
        {
        }

        /// <summary>
        /// The style image has changed.
        /// </summary>
        public virtual void UpdateImage()
        {
        }

        public virtual void FontChanged(ChartFontType fontType)
        {
        }

        /// <summary>
        /// Loads the icon file and returns the size of its image (empty when nothing was loaded).
        /// </summary>
        public virtual Size UpdateIconResources(string iconPath)
        {
            return Size.Empty;
        }

        public virtual void Dispose()
        {
        }
    }
}
