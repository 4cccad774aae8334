/*
 * Holds the per-window Direct3D state: the view and projection matrices, the target control, its
 * swap chain and its back and depth-stencil surfaces.
 */
using SlimDX;
using SlimDX.Direct3D9;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    public class DXSwapChainInfo
    {
        public SlimDX.Matrix ViewMatrix;
        public SlimDX.Matrix ProjectionMatrix;
        public System.Windows.Forms.Control RenderWindow;
        public SwapChain WindowSwapChain;
        public Surface WindowBackBuffer;
        public Surface DepthStencilBuffer;
    }
}
