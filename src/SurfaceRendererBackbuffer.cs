using System;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
  /// <summary>
  /// Draws the chart area into a render surface and copies it to the back buffer,
  /// either in full size or scaled down as a reference view.
  /// </summary>
  public class SurfaceRendererBackbuffer : IDisposable
  {
    #region Attributes

    /// <summary>
    /// Holds the DirectXAccess object which is responsible for the DirectX rendering.
    /// </summary>
    private DirectXAccess m_DirectXAccess;

    /// <summary>
    /// Holds the surface of SlimDX.Direct3D9. 
    /// </summary>
    private Surface m_RenderSurface;

    /// <summary>
    /// Holds the surface of SlimDX.Direct3D9. 
    /// </summary>
    private Surface m_OriginalSurface;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the SurfaceRendererBackbuffer class with given parameters.
    /// </summary>
    /// <param name="directXAccess">DirectXAccess object given by the constructor.</param>
    public SurfaceRendererBackbuffer(DirectXAccess directXAccess)
    {
      m_DirectXAccess = directXAccess;
      DirectXAccess.OnDisposeDeviceResources += new OnDisposeDeviceResourcesDelegate(OnDisposeDeviceResources);
      DirectXAccess.OnRecreateDeviceResources += new OnRecreateDeviceResourcesDelegate(OnRecreateDeviceResources);

      CreateRenderSurface();
    }

    #endregion


    #region Methods

    /// <summary>
    /// Starts a scene and redirects drawing into the offscreen surface; must be paired with End,
    /// which restores the original target and ends the scene.
    /// </summary>
    public void Begin(Color clearColor)
    {
      m_DirectXAccess.Device.BeginScene();

      // The surface follows the window's back buffer, the render target now: one made at another
      // target (the device's own, at initialization or after a reset, or the window's before a
      // resize) is made again at the window's size.
      if(m_OriginalSurface != m_DirectXAccess.Device.GetRenderTarget(0))
      {
        OnDisposeDeviceResources();
        CreateRenderSurface();
      }

      // Render into surface
      m_DirectXAccess.Device.SetRenderTarget(0, m_RenderSurface);

      // Clear surface
      m_DirectXAccess.Device.Clear(ClearFlags.Target | ClearFlags.Stencil | ClearFlags.ZBuffer, clearColor, 1, 0);
    }

    public void End()
    {
      // The original render target must be restored before EndScene so later Draw calls can copy
      // into the back buffer.
      m_DirectXAccess.Device.SetRenderTarget(0, m_OriginalSurface);
      m_DirectXAccess.Device.EndScene();
    }

    /// <summary>
    /// Copies the offscreen surface to the window's back buffer, the render target, unscaled; both
    /// have the back buffer's size, so no filtering is needed.
    /// </summary>
    public void Draw()
    {
      Surface backBufferSurface = m_DirectXAccess.Device.GetRenderTarget(0);
      if(backBufferSurface != null)
      {
        m_DirectXAccess.Device.StretchRectangle(m_RenderSurface, backBufferSurface, TextureFilter.None);
      }
    }

    /// <summary>
    /// Draws reference surface. Scales the surface by a certain factor from the given param..
    /// </summary>
    /// <param name="factor">Given parameter is used to scale the surface.</param>
    public void DrawReferenceSurface(double factor)
    {
      Surface backBufferSurface = m_DirectXAccess.Device.GetRenderTarget(0);
      if(backBufferSurface != null)
      {
        // The preview goes to the top-right corner, scaled by factor in both directions, so the
        // aspect ratio stays the same; with an 800x600 buffer and factor 0.25 the target is
        // 200x150 at x = 600.
        int screenWidth = backBufferSurface.Description.Width;
        int screenHeight = backBufferSurface.Description.Height;

        int incrementSize;

        // adapt navigation window proportions (4:3) or (16:9)
        incrementSize = (int)(screenWidth * factor);
        int incrementSizeScale = (int)(screenHeight * factor);

        Rectangle sourceRect = new Rectangle(0, 0, screenWidth, screenHeight);
        Rectangle targetRect = new Rectangle(screenWidth - incrementSize, 0, incrementSize, incrementSizeScale);

        m_DirectXAccess.Device.StretchRectangle(m_RenderSurface, sourceRect, backBufferSurface, targetRect, TextureFilter.Point);
      }
    }

    /// <summary>
    /// Creates Surface for the rendering.
    /// </summary>
    private void CreateRenderSurface()
    {
      // Holds the current render target so End can switch back to it; this reference is released
      // in Dispose.
      m_OriginalSurface = m_DirectXAccess.Device.GetRenderTarget(0);

      int renderSurfaceX = m_OriginalSurface.Description.Width;
      int renderSurfaceY = m_OriginalSurface.Description.Height;

      // Same size and multisampling as the back buffer, which StretchRectangle needs to copy the
      // surface without scaling in Draw.
      m_RenderSurface = Surface.CreateRenderTarget(m_DirectXAccess.Device,
        renderSurfaceX, renderSurfaceY, Format.A8R8G8B8,
        m_DirectXAccess.PresentParameters.Multisample,
        m_DirectXAccess.PresentParameters.MultisampleQuality, false);
      // A new surface holds no snapshot yet, also one made again after a reset.
      m_DirectXAccess.NewBackbufferSnapshotNecessary = true;
    }

    /// <summary>
    /// Called after a device reset; the surfaces were released by OnDisposeDeviceResources, so both
    /// are fetched again.
    /// </summary>
    private void OnRecreateDeviceResources(Device device)
    {
      CreateRenderSurface();
    }

    private void OnDisposeDeviceResources()
    {
      if(m_RenderSurface != null)
      {
        m_RenderSurface.Dispose();
        m_RenderSurface = null;
      }

      if(m_OriginalSurface != null)
      {
        m_OriginalSurface.Dispose();
        m_OriginalSurface = null;
      }
    }

    /// <summary>
    /// Releases all render surface resources used by this renderer, and no longer follows resets.
    /// </summary>
    public void Dispose()
    {
      OnDisposeDeviceResources();
      DirectXAccess.OnDisposeDeviceResources -= new OnDisposeDeviceResourcesDelegate(OnDisposeDeviceResources);
      DirectXAccess.OnRecreateDeviceResources -= new OnRecreateDeviceResourcesDelegate(OnRecreateDeviceResources);
    }

    #endregion
  }
}
