using System.Collections.Generic;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The elements of one container, drawn in the order they were added.
    /// </summary>
    public class VisualElements
    {
        private IChartContainer m_Owner;
        private List<BaseElement> m_Elements = new List<BaseElement>();

        public VisualElements(IChartContainer owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// Adds the element to the container; its drawing is created once the container's device
        /// exists.
        /// </summary>
        public void Add(BaseElement element)
        {
            m_Elements.Add(element);
            element.ChartContainer = m_Owner;
            if (m_Owner.DirectXAccess != null && m_Owner.DirectXAccess.Device != null)
            {
                element.CreateDrawing();
            }
            element.Invalidate();
        }

        public void Remove(BaseElement element)
        {
            if (m_Elements.Remove(element))
            {
                element.Invalidate();
                element.DisposeDrawing();
                element.ChartContainer = null;
            }
        }

        /// <summary>
        /// Draws each element whose position meets rect, or all of them for an empty rect.
        /// </summary>
        public void Draw(Rectangle rect, UpdateReason updateReason)
        {
            foreach (BaseElement element in m_Elements)
            {
                if (element.Drawing != null && (rect.IsEmpty || rect.IntersectsWith(element.Position)))
                {
                    element.Draw(rect, updateReason);
                }
            }
        }

        public void Render(UpdateReason updateReason)
        {
            foreach (BaseElement element in m_Elements)
            {
                element.Render(updateReason);
            }
        }

        internal void CreateDrawings()
        {
            foreach (BaseElement element in m_Elements)
            {
                element.CreateDrawing();
            }
        }

        /// <summary>
        /// Releases the drawings' device resources (save) or builds them again.
        /// </summary>
        internal void SaveResources(bool save)
        {
            foreach (BaseElement element in m_Elements)
            {
                element.SaveResources(save);
            }
        }

        internal void DisposeDrawings()
        {
            foreach (BaseElement element in m_Elements)
            {
                element.DisposeDrawing();
            }
        }
    }
}
