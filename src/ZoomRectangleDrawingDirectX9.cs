/*
 * DirectX9 drawing class for the zoom rectangle that adds no behaviour of its own: construction
 * and Draw both pass straight to DrawingDirectX9.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

	#pragma warning disable 67
namespace torneTec.Visualization.Instruments.XChart
{
    public class ZoomRectangleDrawingDirectX9 : DrawingDirectX9
    {

        #region constructor

        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="baseElement">element in focus</param>

        public ZoomRectangleDrawingDirectX9(BaseElement baseElement) : base(baseElement)
        {
        }

        #endregion


        #region IDrawble overrides

        /// <summary>
        /// Draws the ZoomRectangle
        /// </summary>
        public override void Draw(Rectangle rect, UpdateReason updateReason)
        {
            // Everything drawn comes from the base implementation, which receives the same
            // rectangle and update reason.
            base.Draw(rect, updateReason);
            
        }

        #endregion
    }
}
