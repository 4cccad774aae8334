/*
 * Builds and draws the chart grid as a line list in a dynamic vertex buffer, two vertices per
 * line. Render fills the buffer from the axes' drawing lists only when the axis scaling changed,
 * and records how many lines it wrote; Draw replays that count. The buffer lives in the default
 * pool, so the device events dispose it and a later Render makes it again. SaveResources and
 * RestoreResources suspend and resume this cycle through a shared flag that both Render and Draw
 * check.
 */
using System.Collections.Generic;
using SlimDX.Direct3D9;
using System.Drawing;
using SlimDX;

namespace torneTec.Visualization.Instruments.XChart
{
  /// <summary>
  /// This class is the DirectX 9 based drawing object for the grid
  /// </summary>
  public class GridDrawingDirectX9 : GridDrawing
  {
    #region Constants
    /// <summary>
    /// The vertex buffer will be only changed, if the difference of size is changed more than this factor. This reduces the number of buffer resizes ond it's performance impact.
    /// </summary>
    private const int m_BufferResizeFactor = 250;
    #endregion

    #region Member
    private DirectXAccess m_DirectXAccess;
    /// <summary>
    /// Null until a positive size is requested, and again after any dispose.
    /// </summary>
    private VertexBuffer m_VertexBuffer;
    /// <summary>
    /// Requested capacity in vertices, not bytes; ResizeVertexBufferIfNecessary compares new
    /// demands against it.
    /// </summary>
    private int m_VertexBufferCount = 0;
    /// <summary>
    /// Number of lines written by the last successful fill; Draw draws nothing while it is zero.
    /// </summary>
    private int m_CurrentPrimitiveCount = 0;

    private bool m_SaveResourcesMode;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the GridDrawingDirectX9 class
    /// </summary>
    /// <param name="grid">The ChartGrid object that this drawing is base on</param>
    public GridDrawingDirectX9(ChartGrid grid)
      : base(grid)
    {
      m_DirectXAccess = this.ChartGrid.ChartContainer.DirectXAccess;
      DirectXAccess.OnDisposeDeviceResources += new OnDisposeDeviceResourcesDelegate(OnDisposeDeviceResources);
      DirectXAccess.OnRecreateDeviceResources += new OnRecreateDeviceResourcesDelegate(OnRecreateDeviceResources);

      if(!grid.ChartContainer.LayoutLocked)
      {
        // Two vertices per grid line, so 10 lines give a 20-vertex buffer.
        m_VertexBufferCount = this.ChartGrid.NumberOfGridLines * 2;
        CreateVertexBufferThinLine(m_VertexBufferCount);
      }
    }
    #endregion

    /// <summary>
    /// Creates the vertex buffer for the grid lines
    /// </summary>
    private void CreateVertexBufferThinLine(int bufferSize)
    {
      // A zero or negative size leaves the buffer null, so no buffer is made for an empty grid.
      if(bufferSize <= 0)
      {
        return;
      }

      m_VertexBuffer = new VertexBuffer(m_DirectXAccess.Device, bufferSize * DirectXAccess.SizeofColoredVertex, Usage.WriteOnly | Usage.Dynamic, VertexFormat.Position | VertexFormat.Diffuse, Pool.Default);
    }

    #region DirectX8ObjectManager methods

    private void OnRecreateDeviceResources(Device device)
    {
      // With no grid lines nothing is rebuilt, and the buffer stays null until a later Render
      // creates it.
      if(ChartGrid.NumberOfGridLines <= 0)
      {
        return;
      }

      m_VertexBufferCount = this.ChartGrid.NumberOfGridLines * 2;
      // The buffer was disposed before this event, so Render sees it as null and creates and fills
      // it anew.
      Render(this.ChartGrid.Position, UpdateReason.Action_AxisScalingChanged);
    }



    private void OnDisposeDeviceResources()
    {
      if(m_VertexBuffer != null)
      {
        m_VertexBuffer.Dispose();
        m_VertexBuffer = null;
      }
    }
    #endregion
    #region Override DrawingListItem members
    /// <summary>
    /// Do the drawing here
    /// </summary>
    public override void Draw(Rectangle rect, UpdateReason updateReason)
    {
      if(m_SaveResourcesMode)
      {
        return;
      }

      if(m_CurrentPrimitiveCount > 0)
      {
        m_DirectXAccess.SetVertexDeclarationPositionColor();
        m_DirectXAccess.Device.SetStreamSource(0, m_VertexBuffer, 0, DirectXAccess.SizeofColoredVertex);

        m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.LineList, 0, m_CurrentPrimitiveCount);
      }
    }

    /// <summary>
    /// Fills the grid line vertex buffer
    /// </summary>
    public override void Render(Rectangle rect, UpdateReason updateReason)
    {
      ChartAxis yAxis = ChartGrid.YAxis;
      ChartAxis xAxis = ChartGrid.XAxis;

      // Any other update reason keeps the current vertices; only a scaling change moves the grid
      // lines.
      if(m_SaveResourcesMode || updateReason != UpdateReason.Action_AxisScalingChanged || xAxis == null || yAxis == null)
      {
        return;
      }

      List<DrawingListItems> yDrawingList = yAxis.ScalingHelper.DrawingList;
      List<DrawingListItems> xDrawingList = xAxis.ScalingHelper.DrawingList;

      // Two vertices for each horizontal line from the y axis and each vertical line from the x
      // axis; 5 and 4 items give 18.
      int bufferCount = yDrawingList.Count * 2 + xDrawingList.Count * 2;

      if(bufferCount <= 0)
      {
        // No grid lines are left to draw.
        m_CurrentPrimitiveCount = 0;
        // Draw now skips the grid, while the buffer itself is kept.
        return;
      }

      if(m_VertexBuffer == null)
      {
        CreateVertexBufferThinLine(bufferCount);
      }
      else
      {
        ResizeVertexBufferIfNecessary(bufferCount);
      }

      // Every line is written anew, so the old contents are discarded.
      DataStream dataStream = m_VertexBuffer.Lock(0, bufferCount * DirectXAccess.SizeofColoredVertex, LockFlags.Discard);

      if(dataStream != null)
      {
        // A line list takes two vertices per primitive, so 18 vertices make 9 lines.
        m_CurrentPrimitiveCount = bufferCount / 2;
        float yPos = 0f;
        ColoredVertex vertex = new ColoredVertex();
        vertex.Z = 0f;

        int majorColorARGB = ChartGrid.MajorLineColor.ToArgb();
        int minorColorARGB = ChartGrid.MinorLineColor.ToArgb();

        double yFactor = yAxis.YFactor;
        double yOffset = yAxis.YOffset;
        float xStart = xAxis.GetStartScaleValue();
        float xEnd = xAxis.GetEndScaleValue();
        foreach(DrawingListItems cursor in yDrawingList)
        {
          // Maps the scale value to a screen coordinate; with Position 50, MinValue 0, YFactor 2
          // and YOffset 10 the line lies at 110.
          yPos = (float)((cursor.Position - yAxis.MinValue) * yFactor + yOffset);
          // Lines at labelled positions get the major colour, all others the minor colour.
          vertex.Color = cursor.HasLabel ? majorColorARGB : minorColorARGB;

          // Each horizontal line spans the x axis from its start to its end value.
          vertex.X = xStart;
          vertex.Y = yPos;
          dataStream.Write(vertex);

          vertex.X = xEnd;
          vertex.Y = yPos;
          dataStream.Write(vertex);
        }

        float yStart = yAxis.GetStartScaleValue();
        double axisFactor = xAxis.XFactor;
        double axisOffset = xAxis.XOffset;

        float yEnd = yAxis.GetEndScaleValue();
        foreach(DrawingListItems cursor in xDrawingList)
        {
          yPos = (float)((cursor.Position - xAxis.MinValue) * axisFactor + axisOffset);
          vertex.Color = cursor.HasLabel ? majorColorARGB : minorColorARGB;

          // Here the mapped x value is stored in yPos, and each vertical line spans the y axis
          // from start to end.
          vertex.X = yPos;
          vertex.Y = yStart;
          dataStream.Write(vertex);

          vertex.X = yPos;
          vertex.Y = yEnd;
          dataStream.Write(vertex);
        }
        m_VertexBuffer.Unlock();
      }
    }

    /// <summary>
    /// Releases the resource (call Dispose virtual method)
    /// </summary>
    public override void Dispose()
    {
      OnDisposeDeviceResources();
      // The null check makes a second Dispose skip the unsubscribing; delegates made anew still
      // match, since they compare by target and method.
      if(m_DirectXAccess != null)
      {
        DirectXAccess.OnDisposeDeviceResources -= new OnDisposeDeviceResourcesDelegate(OnDisposeDeviceResources);
        DirectXAccess.OnRecreateDeviceResources -= new OnRecreateDeviceResourcesDelegate(OnRecreateDeviceResources);
        m_DirectXAccess = null;
      }
    }

    private void ResizeVertexBufferIfNecessary(int newVertexBufferCount)
    {
      // Grows when the demand exceeds the capacity, and shrinks only when the demand falls more
      // than 250 below it, so small changes keep the buffer.
      if(newVertexBufferCount > m_VertexBufferCount || newVertexBufferCount < m_VertexBufferCount - m_BufferResizeFactor)
      {
        // Rounds up to the next multiple of 250 strictly above the demand: 260 gives 500, and 500
        // gives 750.
        m_VertexBufferCount = ((newVertexBufferCount / m_BufferResizeFactor) + 1) * m_BufferResizeFactor;
        OnDisposeDeviceResources();
        CreateVertexBufferThinLine(m_VertexBufferCount);
      }
    }

    /// <summary>
    /// Releases the device resources and suspends rendering.
    /// </summary>
    public override void SaveResources()
    {
      m_SaveResourcesMode = true;
      // A zero capacity makes any later resize check grow the buffer.
      m_VertexBufferCount = 0;
      OnDisposeDeviceResources();
    }

    /// <summary>
    /// Recreates the device resources and resumes rendering.
    /// </summary>
    public override void RestoreResources()
    {
      m_SaveResourcesMode = false;
      // This already calls Render when grid lines exist, so the following Render fills the buffer
      // a second time.
      OnRecreateDeviceResources(m_DirectXAccess.Device);
      Render(this.ChartGrid.Position, UpdateReason.Action_AxisScalingChanged);
    }
    #endregion
  }
}
