using System;

using System.Drawing;

using torneTec.Visualization.Instruments.XChart.Properties;
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
    public class ToolbarDrawingDirectX9 : ToolbarDrawing
    {
        private ChartToolbar m_Toolbar = null;

        private Texture m_Texture = null;

        /// <summary>
        /// Construktor
        /// </summary>
        public ToolbarDrawingDirectX9(ChartToolbar toolbar)
        {
            m_Toolbar = toolbar;
        }

        /// <summary>
        /// Rebuilds the cached toolbar texture from a snapshot of the toolbar control; Draw only
        /// shows this cached texture.
        /// </summary>
        public override void Render(Rectangle rect, UpdateReason updateReason)
        {
            // dispose the last texture
            if (m_Texture != null)
            {
                // The old texture must be released before it is replaced, or each render leaks a
                // device texture.
                m_Texture.Dispose();
                m_Texture = null;
            }

            // The snapshot is sized to Position: nothing to draw until the toolbar has a size.
            if (m_Toolbar.Position.Width <= 0 || m_Toolbar.Position.Height <= 0)
            {
                return;
            }

            Bitmap bmp = new Bitmap(m_Toolbar.Position.Width, m_Toolbar.Position.Height);
            try
            {
                m_Toolbar.ToolbarControl.DrawToBitmap(bmp, new Rectangle(0, 0, m_Toolbar.Position.Width, m_Toolbar.Position.Height));

                // create new texture from new bmp...
                m_Texture = DXUtils.TextureFromBitmap(m_Toolbar.ChartContainer.DirectXAccess.Device, bmp);
            }
            finally
            {
                // The texture has its own copy of the pixels, so the bitmap is freed, also when
                // the snapshot or the texture fails.
                bmp.Dispose();
            }
        }

        public override void Draw(Rectangle rect, UpdateReason updateReason)
        {
            DirectXAccess dxAccess = m_Toolbar.ChartContainer.DirectXAccess;

            if (dxAccess != null)
                if (m_Toolbar.ToolbarVisible)
                {
                    if (m_Texture != null)
                        DXPrimitiveDrawing.DrawTexture(dxAccess, m_Texture, m_Toolbar.Position, Color.White);
                }
                else if (m_Toolbar.OpenIconVisible)
                {
                    // Converts the resource bitmap into a new texture on every draw.
                    DXPrimitiveDrawing.DrawBitmap(dxAccess, Resources.open_arrow, m_Toolbar.OpenButtonPosition, Color.White);
                }
        }

        #region IDisposable Members

        public override void Dispose()
        {
            if (m_Texture != null)
            {
                m_Texture.Dispose();
            }
        }

        #endregion
    }
}
