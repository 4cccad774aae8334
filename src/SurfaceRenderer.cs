/*
 * Renders into an off-screen render target and then copies the result to the current render
 * target. The first constructor covers the whole back buffer, and the second covers a given
 * rectangle. Calls go in the order Begin, then the caller's drawing, then End, then Draw. Begin
 * switches the device to the off-screen surface and its own pixel-aligned view and projection. End
 * restores the target and transforms saved at construction. Draw copies the surface. Device loss
 * and recovery free and rebuild the surface through events on DirectXAccess.
 */
using System;
using System.Drawing;
using SlimDX.Direct3D9;
using SlimDX;

namespace torneTec.Visualization.Instruments.XChart
{
    public class SurfaceRenderer : IDisposable
    {
        DirectXAccess m_DirectXAccess = null;
        Surface m_RenderSurface = null;
        Surface m_OriginalSurface = null;
        /// <summary>
        /// Always starts at 0,0; its size is the size of the off-screen surface.
        /// </summary>
        System.Drawing.Rectangle m_RenderRectangle;
        /// <summary>
        /// Used only by the rectangle constructor, as the destination of the copy.
        /// </summary>
        System.Drawing.Rectangle m_Position;
        /// <summary>
        /// True only for the back-buffer constructor; it chooses the whole-target copy in Draw.
        /// </summary>
        bool m_bEntireBackbuffer;
        Color m_ClearColor = Color.Black;

        /// <summary>
        /// These are the transforms in effect when the renderer was built, which End restores.
        /// </summary>
        Matrix m_ProjectionMatrixOriginal;
        Matrix m_ProjectionMatrixRenderSurface;

        Matrix m_ViewOriginal;
        Matrix m_ViewRenderSurface;

        public SurfaceRenderer(DirectXAccess directXAccess)
        {
            m_DirectXAccess = directXAccess;
            // This constructor uses the size of the window's back buffer, the render target, and
            // Draw stretches the result over the whole back buffer.
            SurfaceDescription backBuffer = m_DirectXAccess.Device.GetRenderTarget(0).Description;
            m_RenderRectangle = new System.Drawing.Rectangle(0, 0, backBuffer.Width, backBuffer.Height);

            // The handlers are on DirectXAccess itself, not on the instance passed in, and Dispose
            // removes them.
            DirectXAccess.OnDisposeDeviceResources += new OnDisposeDeviceResourcesDelegate(this.OnDisposeDeviceResources);
            DirectXAccess.OnRecreateDeviceResources += new OnRecreateDeviceResourcesDelegate(this.OnRecreateDeviceResources);

            m_bEntireBackbuffer = true;

            this.CreateRenderSurface(m_RenderRectangle.Width, m_RenderRectangle.Height);
            this.CreateTransformations();
        }

        public SurfaceRenderer(DirectXAccess directXAccess, System.Drawing.Rectangle position)
        {
            m_DirectXAccess = directXAccess;
            // The surface always starts at 0,0; Draw copies it to position.
            m_RenderRectangle = new System.Drawing.Rectangle(0, 0, position.Width, position.Height);
            m_Position = position;

            DirectXAccess.OnDisposeDeviceResources += new OnDisposeDeviceResourcesDelegate(this.OnDisposeDeviceResources);
            DirectXAccess.OnRecreateDeviceResources += new OnRecreateDeviceResourcesDelegate(this.OnRecreateDeviceResources);

            this.CreateRenderSurface(m_RenderRectangle.Width, m_RenderRectangle.Height);
            this.CreateTransformations();
        }

        private void CreateTransformations()
        {
            m_ProjectionMatrixOriginal = m_DirectXAccess.Device.GetTransform(TransformState.Projection);
            m_ViewOriginal = m_DirectXAccess.Device.GetTransform(TransformState.View);

            // Centres the camera on the surface; for a width of 200, xCenter is 99.5.
            float xCenter = (m_RenderRectangle.Width - 1f) / 2f;
            float yCenter = (m_RenderRectangle.Height - 1f) / 2f;

            SlimDX.Vector3 eye = new SlimDX.Vector3(xCenter, yCenter, 5);
            SlimDX.Vector3 lookAt = new SlimDX.Vector3(xCenter, yCenter, 0);
            // The up vector points to negative y, so y grows downward as in screen coordinates.
            SlimDX.Vector3 up = new SlimDX.Vector3(0, -1, 0);

            m_ViewRenderSurface = SlimDX.Matrix.LookAtLH(eye, lookAt, up);
            // An orthographic projection that matches the surface size maps one world unit to one
            // pixel.
            m_ProjectionMatrixRenderSurface = SlimDX.Matrix.OrthoLH(m_RenderRectangle.Width, m_RenderRectangle.Height, 0.5f, 10000f);
        }

        public void Begin()
        {
            // Begin opens its own scene, so it must not be called inside another BeginScene.
            m_DirectXAccess.Device.BeginScene();

			m_DirectXAccess.Device.SetTransform(TransformState.Projection, m_ProjectionMatrixRenderSurface);
			m_DirectXAccess.Device.SetTransform(TransformState.View, m_ViewRenderSurface);

            m_DirectXAccess.Device.SetRenderTarget(0, m_RenderSurface);
            // Only the colour target is cleared, to black; depth and stencil are left as they are.
            m_DirectXAccess.Device.Clear(ClearFlags.Target, m_ClearColor, 1.0f, 0);
        }

        public void End()
        {
            // wieder zurücksetzen
            m_DirectXAccess.Device.SetTransform(TransformState.Projection, m_ProjectionMatrixOriginal);
            m_DirectXAccess.Device.SetTransform(TransformState.View, m_ViewOriginal);

            // Switches back to the target saved when the surface was created, so Draw reads that
            // target and not the off-screen surface.
            m_DirectXAccess.Device.SetRenderTarget(0, m_OriginalSurface);
            m_DirectXAccess.Device.EndScene();
        }

        public void Draw()
        {
            // Called after End, so render target 0 is the original target again.
            Surface backBuffer = m_DirectXAccess.Device.GetRenderTarget(0);

            if (backBuffer != null)
            {
                if (m_bEntireBackbuffer)
                {
                    // No filtering is used; the copy is stretched over the whole target.
                    m_DirectXAccess.Device.StretchRectangle(m_RenderSurface, backBuffer, SlimDX.Direct3D9.TextureFilter.None);
                }
                else
                {
                    // Copies the surface rectangle into m_Position without filtering, so equal
                    // sizes give a pixel copy.
                    m_DirectXAccess.Device.StretchRectangle(m_RenderSurface, m_RenderRectangle, backBuffer, m_Position, SlimDX.Direct3D9.TextureFilter.None);
                }
            }
        }

        private void CreateRenderSurface(int width, int height)
        {
            // get old
            m_OriginalSurface = m_DirectXAccess.Device.GetRenderTarget(0);

            // create new
            m_RenderSurface = Surface.CreateRenderTarget(m_DirectXAccess.Device, width, height, Format.A8R8G8B8, m_DirectXAccess.PresentParameters.Multisample, m_DirectXAccess.PresentParameters.MultisampleQuality, false);
        }
        
        void OnRecreateDeviceResources(Device device)
        {
            // The surface is rebuilt at the same size; the saved transforms are not read again.
            this.CreateRenderSurface(m_RenderRectangle.Width, m_RenderRectangle.Height);
        }

        void OnDisposeDeviceResources()
        {
            if (m_RenderSurface != null)
            {
                m_RenderSurface.Dispose();
                m_RenderSurface = null;
            }

            if (m_OriginalSurface != null)
            {
                m_OriginalSurface.Dispose();
                m_OriginalSurface = null;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Releases both surfaces and then unsubscribes so device events no longer reach this
            // object.
            this.OnDisposeDeviceResources();
            DirectXAccess.OnDisposeDeviceResources -= new OnDisposeDeviceResourcesDelegate(this.OnDisposeDeviceResources);
            DirectXAccess.OnRecreateDeviceResources -= new OnRecreateDeviceResourcesDelegate(this.OnRecreateDeviceResources);
        }

        #endregion
    }
}
