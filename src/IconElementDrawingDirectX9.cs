/*
 * Direct3D 9 drawing class for icon elements. It adds only a typed IconElement accessor, which is
 * null for other elements.
 */
using System.Drawing.Drawing2D;

using SlimDX;
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart {
    public class IconElementDrawingDirectX9 : DrawingDirectX9 {
        public IconElementDrawingDirectX9(BaseElement baseElement)
            : base(baseElement) {
        }

        private IconElement IconElement {
            get { return BaseElement as IconElement; }
        }
    }
}
