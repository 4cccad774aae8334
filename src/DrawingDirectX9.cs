using System.Threading;
using SlimDX;
using SlimDX.Direct3D9;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
  /// <summary>
  /// This class is the base class of DirectX 9 based drawing objects for chart elements
  /// </summary>
  public class DrawingDirectX9 : Drawing
  {
    #region Constants

    /// <summary>
    /// Nine vertices: four for the background triangle strip and five for the closed border line
    /// strip.
    /// </summary>
    private static int m_cVertexCountPositionColorBaseDrawing = 9;
    private const int m_cVertexCountPositionColorTexture = 4;

    /// <summary>
    /// The U texture coordinate in a DirectX texture is the relativ position in "x-direction".
    /// 1 is the max and 0 is the min. So 0 means the far left side of the texture image
    /// for the vertex and 1 means the far right side.
    /// </summary>
    private const float m_cTextureUMax = 1f;

    /// <summary>
    /// The V texture coordinate in a DirectX texture is the relativ position in "y-direction".
    /// 1 is the max and 0 is the min. 1 means the far bottom of the texture image for the vertex
    /// and 0 means the far top of the texture image.
    /// </summary>
    private const float m_cTextureVMax = 1f;
    #endregion

    #region Member
    private VertexBuffer m_VertexBufferPositionColor;

    private DirectXAccess m_DirectXAccess;

    private Texture m_Texture;

    private VertexBuffer m_VertexBufferPositionColorTexture;

    private bool m_SaveResourcesMode;

    #endregion

    /// <summary>
    /// Initializes a new instance of the DrawingDirectX9 class
    /// </summary>
    /// <param name="owner">The element that owns this drawing.</param>
    public DrawingDirectX9(BaseElement owner)
      : base(owner)
    {
      m_DirectXAccess = owner.ChartContainer.DirectXAccess;
      // The events are static, so Dispose must remove these handlers or the instance stays
      // reachable and keeps receiving device events.
      DirectXAccess.OnDisposeDeviceResources += new OnDisposeDeviceResourcesDelegate(OnDisposeDeviceResources);
      DirectXAccess.OnRecreateDeviceResources += new OnRecreateDeviceResourcesDelegate(OnRecreateDeviceResources);

      // While the layout is locked no buffers are created; FillVertexBufferPositionColor creates
      // them later if needed.
      if(!owner.ChartContainer.LayoutLocked)
      {
        CreateVertexBufferPositionColor();
        FillVertexBufferPositionColor(this.BaseElement.Position);
      }

      if((BaseStyle.Image.ImageDrawingEnabled && !string.IsNullOrEmpty(BaseStyle.Image.ResourceIdentifier)) || AdditionalImageDrawingEnabled)
      {
        if(!owner.ChartContainer.LayoutLocked)
        {
          CreateVertexBufferPositionColorTexture();
          FillVertexBufferPositionColorTexture(this.BaseElement.Position);
        }

        // Registered even when the layout is locked, so the texture is ready once buffers exist.
        m_Texture = m_DirectXAccess.TextureManager.RegisterTexture(this.BaseElement.ChartContainer.ResourceCallback, BaseStyle.Image.ResourceIdentifier);
      }
    }

    #region Properties
    protected VertexBuffer VertexBufferPositionColor
    {
      get { return m_VertexBufferPositionColor; }
    }

    protected VertexBuffer VertexBufferPositionColorTexture
    {
      get { return m_VertexBufferPositionColorTexture; }
    }

    protected DirectXAccess DirectXAccess
    {
      get { return m_DirectXAccess; }
    }

    /// <summary>Gets whether the device resources are currently released.</summary>
    protected bool SaveResourcesMode
    {
      get
      {
        return m_SaveResourcesMode;
      }
    }

    /// <summary>
    /// Gets or sets the DirectX9 Texture.
    /// </summary>
    public Texture Texture
    {
      get { return m_Texture; }
      set
      {
        if(m_Texture != value)
        {
          m_Texture = value;
          this.BaseElement.Invalidate();
        }
      }
    }

    /// <summary>
    /// Sets the video texture and redraws the chart immediately.
    /// </summary>
    public Texture VideoTexture
    {
      // Holds the lock on this instance while setting the texture and redrawing, so concurrent
      // video frames cannot interleave; other code that locks this object waits here.
      set
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(this, ref lockTaken);

          // Textur an die Klasse übergeben.
          if(m_Texture != value)
          {
            m_Texture = value;
          }

          // An empty rectangle with forced flags asks the container for an immediate redraw
          // instead of waiting for invalidation.
          this.BaseElement.ChartContainer.DrawImmediately(
            new Rectangle(0, 0, 0, 0), UpdateReason.Draw_Invalide, true, true);
        }
        finally
        {
          if(lockTaken)
          {
            Monitor.Exit(this);
          }
        }
      }
    }

    #endregion

    #region Virtual Properties
    /// <summary>
    /// returns the "overall" required VertexCount. For example: if you have three vertex buffers with each 500*3 elements, you have to return 1500.
    /// </summary>
    protected virtual int VertexBufferCountPositionColor
    {
      get { return m_cVertexCountPositionColorBaseDrawing; }
    }
    protected virtual int VertexBufferCountPositionColorTexture
    {
      get { return m_cVertexCountPositionColorTexture; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Creates the vertex buffer for the colored background and the border
    /// </summary>
    private void CreateVertexBufferPositionColor()
    {
      m_VertexBufferPositionColor = new VertexBuffer(m_DirectXAccess.Device,
         VertexBufferCountPositionColor * DirectXAccess.SizeofColoredVertex,
         Usage.WriteOnly | Usage.Dynamic, VertexFormat.Position | VertexFormat.Diffuse, Pool.Default);
    }

    private void CreateVertexBufferPositionColorTexture()
    {
      m_VertexBufferPositionColorTexture = new VertexBuffer(m_DirectXAccess.Device,
         VertexBufferCountPositionColorTexture * DirectXAccess.SizeofColoredTexturedVertex,
         Usage.WriteOnly | Usage.Dynamic, VertexFormat.Position | VertexFormat.Diffuse, Pool.Default);
    }

    /// <summary>
    /// Called before the vertex buffer is created, so derived classes can adjust the required vertex buffer size.
    /// </summary>
    protected virtual void CalculateInitialVertexBufferSize()
    {

    }
    /// <summary>
    /// Fills the vertex buffer with the vertex elements
    /// </summary>
    private void FillVertexBufferPositionColor(Rectangle newPosition)
    {
      // Creating the buffer here lets Render run after a locked layout or a device reset left it
      // null.
      if(m_VertexBufferPositionColor == null)
      {
        CalculateInitialVertexBufferSize();
        CreateVertexBufferPositionColor();
      }

      // Discard on a dynamic buffer gives fresh memory, so the GPU may still read the old vertices;
      // derived drawings write their own vertices after these in the same Render.
      DataStream dataStream = m_VertexBufferPositionColor.Lock(0,
         m_cVertexCountPositionColorBaseDrawing * DirectXAccess.SizeofColoredVertex, LockFlags.Discard);

      if(dataStream != null)
      {
        ColoredVertex vertex = new ColoredVertex();
        int color = BaseStyle.BackColor.ToArgb();

        if(!BaseStyle.HighlightingEnabled)
        {
          color = BaseStyle.BackColor.ToArgb();
        }
        else
        {
          color = BaseStyle.HighlightColor.ToArgb();
        }

        // Triangle-strip order top-left, bottom-left, top-right, bottom-right; Width - 1 and
        // Height - 1 make the corners inclusive pixel positions.
        vertex.X = newPosition.X;
        vertex.Y = newPosition.Y;
        vertex.Z = 0;
        vertex.Color = color;
        dataStream.Write(vertex);

        vertex.X = newPosition.X;
        vertex.Y = newPosition.Y + newPosition.Height - 1;
        dataStream.Write(vertex);

        vertex.X = newPosition.X + newPosition.Width - 1;
        vertex.Y = newPosition.Y;
        dataStream.Write(vertex);

        vertex.X = newPosition.X + newPosition.Width - 1;
        vertex.Y = newPosition.Y + newPosition.Height - 1;
        dataStream.Write(vertex);


        // Five points close the border loop by repeating the first corner; without border drawing
        // these slots keep old data but are not drawn.
        if(BaseStyle.BorderDrawingEnabled)
        {
          vertex.X = newPosition.X;
          vertex.Y = newPosition.Y;
          vertex.Color = BaseStyle.BorderColor.ToArgb();
          dataStream.Write(vertex);

          vertex.X = newPosition.X + newPosition.Width - 1;
          vertex.Y = newPosition.Y;
          dataStream.Write(vertex);

          vertex.X = newPosition.X + newPosition.Width - 1;
          vertex.Y = newPosition.Y + newPosition.Height - 1;
          dataStream.Write(vertex);

          vertex.X = newPosition.X;
          vertex.Y = newPosition.Y + newPosition.Height - 1;
          dataStream.Write(vertex);

          vertex.X = newPosition.X;
          vertex.Y = newPosition.Y;
          dataStream.Write(vertex);
        }
        m_VertexBufferPositionColor.Unlock();
      }
    }

    /// <summary>
    /// Same corner order as the background, with U and V running from 0 to 1 so the whole image
    /// stretches over the element.
    /// </summary>
    private void FillVertexBufferPositionColorTexture(Rectangle newPosition)
    {
      if(m_VertexBufferPositionColorTexture == null)
      {
        CreateVertexBufferPositionColorTexture();
      }

      DataStream dataStream = m_VertexBufferPositionColorTexture.Lock(0,
         DirectXAccess.SizeofColoredTexturedVertex * m_cVertexCountPositionColorTexture, LockFlags.Discard);

      if(dataStream != null)
      {
        TextureColorVertex vertex = new TextureColorVertex();
        vertex.Z = 0;

        int color = Color.White.ToArgb();


        // White leaves the texture colours unchanged; a tint is used only when image colour is
        // enabled.
        if(BaseStyle.Image.ImageDrawingEnabled && BaseStyle.Image.UseImageColor)
        {
          color = BaseStyle.Image.ImageColor.ToArgb();
        }

        vertex.Color = color;

        vertex.X = newPosition.X;
        vertex.Y = newPosition.Y;
        vertex.U = 0.0f;
        vertex.V = 0.0f;
        dataStream.Write(vertex);

        vertex.X = newPosition.X;
        vertex.Y = newPosition.Y + newPosition.Height - 1;
        vertex.U = 0.0f;
        vertex.V = m_cTextureVMax;
        dataStream.Write(vertex);

        vertex.X = newPosition.X + newPosition.Width - 1;
        vertex.Y = newPosition.Y;
        vertex.U = m_cTextureUMax;
        vertex.V = 0.0f;
        dataStream.Write(vertex);

        vertex.X = newPosition.X + newPosition.Width - 1;
        vertex.Y = newPosition.Y + newPosition.Height - 1;
        vertex.U = m_cTextureUMax;
        vertex.V = m_cTextureVMax;
        dataStream.Write(vertex);
        m_VertexBufferPositionColorTexture.Unlock();
      }
    }

    /// <summary>
    /// The texture is kept registered (false): textures are made in the managed pool and survive a
    /// reset, only the buffers belong to the default pool and are lost on reset.
    /// </summary>
    protected virtual void OnRecreateDeviceResources(Device device)
    {
      DisposePositionColoredResources();
      CalculateInitialVertexBufferSize();
      CreateVertexBufferPositionColor();

      if((BaseStyle.Image.ImageDrawingEnabled && !string.IsNullOrEmpty(BaseStyle.Image.ResourceIdentifier)) || AdditionalImageDrawingEnabled)
      {
        DisposeTextureResources(false);
        CreateVertexBufferPositionColorTexture();
      }

      // Refills the new buffers; with a locked layout or in save mode Render returns and they stay
      // empty.
      Render(this.BaseElement.Position, UpdateReason.None);
    }

    protected virtual void OnDisposeDeviceResources()
    {
      DisposePositionColoredResources();
      DisposeTextureResources(false);
    }

    /// <summary>
    /// The old texture is unregistered before registering the image again, so the texture manager
    /// does not keep both.
    /// </summary>
    private void CreateTextureResources(string imagePath)
    {
      DisposeTextureResources(true);

      if(!this.BaseElement.ChartContainer.LayoutLocked)
      {
        CreateVertexBufferPositionColorTexture();
        FillVertexBufferPositionColorTexture(this.BaseElement.Position);
      }

      m_Texture = m_DirectXAccess.TextureManager.RegisterTexture(this.BaseElement.ChartContainer.ResourceCallback, BaseStyle.Image.ResourceIdentifier);
    }

    private void DisposePositionColoredResources()
    {
      if(m_VertexBufferPositionColor != null)
      {
        m_VertexBufferPositionColor.Dispose();
        m_VertexBufferPositionColor = null;
      }
    }

    private void DisposeTextureResources(bool unregisterTexture)
    {
      if(unregisterTexture && m_Texture != null)
      {
        m_DirectXAccess.TextureManager.UnRegisterTexture(m_Texture);
        m_Texture = null;
      }

      if(m_VertexBufferPositionColorTexture != null)
      {
        m_VertexBufferPositionColorTexture.Dispose();
        m_VertexBufferPositionColorTexture = null;
      }
    }

    protected void ResizeVertexBufferPositionColor()
    {
      if(m_VertexBufferPositionColor != null)
      {
        m_VertexBufferPositionColor.Dispose();
        m_VertexBufferPositionColor = null;
      }

      CreateVertexBufferPositionColor();
      FillVertexBufferPositionColor(this.BaseElement.Position);
    }

    protected void ResizeVertexBufferPositionColorTexture()
    {
      if(m_VertexBufferPositionColorTexture != null)
      {
        m_VertexBufferPositionColorTexture.Dispose();
        m_VertexBufferPositionColorTexture = null;
      }

      CreateVertexBufferPositionColorTexture();

      Render(this.BaseElement.Position, UpdateReason.Draw_Invalide);
    }

    /// <summary>
    /// Only writes vertex data; nothing is drawn here. Skipped while resources are released or the
    /// layout is locked.
    /// </summary>
    public override void Render(Rectangle rect, UpdateReason updateReason)
    {
      if(m_SaveResourcesMode || this.BaseElement.ChartContainer.LayoutLocked)
      {
        return;
      }

      FillVertexBufferPositionColor(rect);

      if(BaseStyle.Image.ImageDrawingEnabled)
      {
        FillVertexBufferPositionColorTexture(rect);
      }
    }

    public override void Draw(Rectangle rect, UpdateReason updateReason)
    {

      if(m_SaveResourcesMode)
      {
        return;
      }

      //Draw Color Background
      m_DirectXAccess.SetVertexDeclarationPositionColor();
      m_DirectXAccess.Device.SetStreamSource(0, m_VertexBufferPositionColor, 0, DirectXAccess.SizeofColoredVertex);
      // Unbinds the texture so the background takes only the vertex colour.
      m_DirectXAccess.Device.SetTexture(0, null);
      m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

      //Draw Image
      if(BaseStyle.Image.ImageDrawingEnabled)
      {
        // image semi transparent
        if(BaseStyle.Image.ImageTransparency < 255)
        {
          // Sets texture-stage alpha to texture alpha times the transparency factor; the factor is
          // set back to opaque after the draw, so later textured draws keep their own alpha.
          m_DirectXAccess.Device.SetRenderState(RenderState.TextureFactor, Color.FromArgb(BaseStyle.Image.ImageTransparency, Color.Black).ToArgb());
          m_DirectXAccess.Device.SetTextureStageState(0, TextureStage.AlphaArg1, (int)TextureArgument.TFactor);
          m_DirectXAccess.Device.SetTextureStageState(0, TextureStage.AlphaArg2, (int)TextureArgument.Texture);
          m_DirectXAccess.Device.SetTextureStageState(0, TextureStage.AlphaOperation, (int)TextureOperation.Modulate);
        }

        m_DirectXAccess.SetVertexDeclarationPositionColorTexture();
        m_DirectXAccess.Device.SetStreamSource(0, m_VertexBufferPositionColorTexture, 0, DirectXAccess.SizeofColoredTexturedVertex);
        m_DirectXAccess.Device.SetTexture(0, m_Texture);
        // The image is drawn over the background, so an opaque background does not hide it.
        m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        m_DirectXAccess.Device.SetRenderState(RenderState.TextureFactor, Color.White.ToArgb());

        // The border is drawn from the coloured buffer again, without the texture.
        m_DirectXAccess.SetVertexDeclarationPositionColor();
        m_DirectXAccess.Device.SetStreamSource(0, m_VertexBufferPositionColor, 0, DirectXAccess.SizeofColoredVertex);
        m_DirectXAccess.Device.SetTexture(0, null);
      }

      if(BaseStyle.BorderDrawingEnabled)
      {
        // Starts at vertex 4 and draws four lines through the five border points.
        m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.LineStrip, m_cVertexCountPositionColorBaseDrawing - 5, m_cVertexCountPositionColorBaseDrawing - 5);
      }
    }

    /// <summary>
    /// Releases buffers but keeps the texture; the flag makes Render and Draw no-ops until
    /// RestoreResources.
    /// </summary>
    public override void SaveResources()
    {
      OnDisposeDeviceResources();
      m_SaveResourcesMode = true;
    }

    public override void RestoreResources()
    {
      m_SaveResourcesMode = false;
      OnRecreateDeviceResources(this.DirectXAccess.Device);
    }

    public override void UpdateImage()
    {
      if(m_SaveResourcesMode)
      {
        return;
      }

      if(m_Texture != null)
      {
        m_DirectXAccess.TextureManager.UnRegisterTexture(m_Texture);
        m_Texture = null;
      }

      BitmapDescription image = BaseStyle.Image;

      if(image != null)
      {
        if(!string.IsNullOrEmpty(image.ResourceIdentifier))
        {

          m_Texture = m_DirectXAccess.TextureManager.RegisterTexture(this.BaseElement.ChartContainer.ResourceCallback, image.ResourceIdentifier);
        }

        if(m_Texture != null)
        {
          // Tag is expected to hold a ChartImageInfo set by the texture manager; any other Tag
          // throws.
          BaseStyle.Image.ImageSize = ((ChartImageInfo)m_Texture.Tag).Size;
        }
      }

    }

    /// <summary>
    /// Releases the resource (call Dispose virtual method)
    /// </summary>
    public override void Dispose()
    {
      // Removing handlers with a new delegate works because delegate equality compares target and
      // method.
      base.Dispose();
      DisposePositionColoredResources();
      DisposeTextureResources(true);
      DirectXAccess.OnDisposeDeviceResources -= new OnDisposeDeviceResourcesDelegate(OnDisposeDeviceResources);
      DirectXAccess.OnRecreateDeviceResources -= new OnRecreateDeviceResourcesDelegate(OnRecreateDeviceResources);
      m_DirectXAccess = null;
    }

    #endregion
  }
}
