/*
 * Turns a chart signal's source samples into Direct3D 9 vertices and draws them from ring-shaped
 * dynamic vertex buffers. The thin buffer holds one vertex per slot and is drawn as a line strip
 * and point sprites; the thick buffer holds two vertices per slot and is drawn as a triangle strip
 * for wide lines or filled areas. UpdateDrawingBuffer hands new samples to the thin writer and
 * then to either the fill or the thick-line writer. Each writer locks its slot range with
 * NoOverwrite; when the ring overruns, it writes the tail up to the last slot, then restarts at
 * slot 0 with the vertex or pair carried over in a field. Thick-line joints rely on angle and
 * winding state kept between calls, so updates must arrive in data order. Device resources are
 * dropped and rebuilt through the DirectXAccess events and SaveResources/RestoreResources, and
 * Draw renders either the whole ring or only the newly appended slots.
 */
using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
	/// <summary>
	/// Contains the logic that is needed to draw data sets (DirectX 9.0c implementation).
  /// </summary>
	public class SignalDrawingDirectX9 :	SignalDrawing
	{
		/// <summary>
		/// Source of the device and the texture manager; taken from the chart container and cleared
		/// in Dispose.
		/// </summary>
		private DirectXAccess m_DirectXAccess;
		/// <summary>
		/// One ColoredVertex per slot, BufferSizeSignal + 1 slots; slot 0 receives the vertex
		/// carried over from the ring end after a wrap.
		/// </summary>
		private VertexBuffer m_VertexBufferThinLine;
		/// <summary>
		/// Two vertices per slot, (BufferSizeSignal + 1) * 2 in all. For lines they are the two
		/// edge points around a data point; for fill they are the data point and its baseline
		/// point.
		/// </summary>
		private VertexBuffer m_VertexBufferThickLine;
		/// <summary>
		/// Thin-line vertex written into the last ring slot; the next overrun writes it again into
		/// slot 0 so the line strip stays connected across the wrap.
		/// </summary>
		private ColoredVertex m_LastVertexSimpleDrawingBuffer;
	  /// <summary>
	  /// Sprite texture for the point style; null while no point style is set or after device
	  /// resources are disposed, then created lazily in DrawSimplePrimitives.
	  /// </summary>
	  Texture m_PointTexture;
		/// <summary>
		/// Sprite size in pixels passed to the PointSize, PointSizeMin and PointSizeMax render
		/// states.
		/// </summary>
		float m_PointTextureSize = 10;
    /// <summary>
    /// Direction angle in radians of the segment handled last; CalculateLineConnectionPoints
    /// averages it with the current angle to place a joint.
    /// </summary>
    float m_PreviousDelta = 0;
    /// <summary>
    /// Value of m_RotTriangle after the last finished item; it decides the order in which a joint
    /// pair is written, so a flip made by a sharp turn shows from the next joint on.
    /// </summary>
    bool m_PreviousRotation = false;
    /// <summary>
    /// Flipped when a joint is rotated by a quarter circle in CalculateLineConnectionPoints; it
    /// sets the pair order of the caps written by CalculateLineNormalPoints.
    /// </summary>
    private bool m_RotTriangle = false;

		/// <summary>
		/// Thick or fill pair, with m_LastVertexBottomThickLine, written for the last ring slot. It
		/// is written again into slot 0 after a wrap, and in one thick case also into the extra
		/// slot.
		/// </summary>
		private ColoredVertex m_LastVertexTopThickLine;
		private ColoredVertex m_LastVertexBottomThickLine;
		/// <summary>
		/// Set once a thick line has its start cap; while true, an update begins with a joint that
		/// replaces the previous end cap instead of starting a new line.
		/// </summary>
		bool m_AppendThickLine = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="SignalDrawingDirectX9"/> class.
    /// </summary>
    /// <param name="signal">the <see cref="ChartSignal"/> for which the <see cref="SignalDrawingDirectX9"/> should be created.</param>
    public SignalDrawingDirectX9(ChartSignal signal)
      : base(signal)
    {
      m_DirectXAccess = signal.ChartContainer.DirectXAccess;
      // Paired with the removals in Dispose; a new delegate built from the same method and target
      // compares equal, so each removal finds this subscription.
      DirectXAccess.OnDisposeDeviceResources += new OnDisposeDeviceResourcesDelegate(OnDisposeDeviceResources);
      DirectXAccess.OnRecreateDeviceResources += new OnRecreateDeviceResourcesDelegate(OnRecreateDeviceResources);
      // With the layout locked no buffer is created here; they come later through
      // ResizeDrawingBuffer or CheckLineResources.
      if (!Signal.ChartContainer.LayoutLocked)
      {
        CreateVertexBuffer(BufferSizeSignal);
      }
      // is needed later in the onSetData even if there are no IndeDrawingBuffer maybe the buffer is defined later
      FirstIndexDrawingBuffer = 1;
      // Slot 0 gets data only after a wrap, where it holds the carried-over vertex, so the drawing
      // indices start at 1.
      FirstNewIndexDrawingBuffer = 1;
    }

    /// <summary>
    /// Gets the last data set item that was used in the simple drawing buffer.
    /// </summary>
    protected ColoredVertex LastVertexSimpleDrawingBuffer
    {
      get { return m_LastVertexSimpleDrawingBuffer; }
      set { m_LastVertexSimpleDrawingBuffer = value; }
    }

    /// <summary>
    /// Gets or sets the <see cref="VertexBuffer"/> object representing the simple drawing buffer.
    /// </summary>
    protected SlimDX.Direct3D9.VertexBuffer VertexBufferThinLine
    {
      get { return m_VertexBufferThinLine; }
      set { m_VertexBufferThinLine = value; }
    }

    /// <summary>
    /// Gets or sets the <see cref="VertexBuffer"/> object representing the thick line drawing buffer.
    /// </summary>
    protected SlimDX.Direct3D9.VertexBuffer VertexBufferThickLine
    {
      get { return m_VertexBufferThickLine; }
      set { m_VertexBufferThickLine = value; }
    }

    /// <summary>
    /// Gets the number of items that should be additionally provided in case the buffer overruns.
    /// </summary>
    protected int NumberOfDrawingBufferOverrunItems
    {
      // The one extra slot makes index BufferSizeSignal valid, so a ring of 100 data slots has
      // slots 0 to 100; the thick writer uses that last slot for a copy of the slot-0 pair.
      get { return 1; }
    }

    #region ISignalDrawing overrides

    protected override void ResizeDrawingBuffer(int newSize)
    {
      // A new ring starts a new line: its first pair is a plain end, not a joint.
      m_AppendThickLine = false;
      // DisposeVertexBuffer sets BufferSizeSignal to 0, so the new size must be stored after it
      // and before the buffers are created from it.
      DisposeVertexBuffer();
      BufferSizeSignal = newSize;
      CreateVertexBuffer(BufferSizeSignal);
    }

    /// <summary>
    /// Runs the thin writer when its buffer exists, then either the fill or the thick-line writer
    /// when the thick buffer exists; the z buffer is not passed on.
    /// </summary>
    protected override SetDataResult UpdateDrawingBuffer(double[] xBuffer, double[] yBuffer, double[] zBuffer,
                                                  int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems,
                                                  int firstIndexSignalBuffer, bool currentStepBufferOverrun,
                                                  bool signalBufferEndReached, bool checkDataRange)
    {
      SetDataResult result = SetDataResult.OK;
      if (m_VertexBufferThinLine != null)
      {
        result = UpdateThinLineDrawingBuffer(xBuffer, yBuffer, null, color, firstIndexSourceBuffer, numberOfNewSourceBufferItems,
          firstIndexSignalBuffer, currentStepBufferOverrun, signalBufferEndReached, checkDataRange);
      }

      if (m_VertexBufferThickLine != null && Signal.LineStyle == SignalLineStyle.Fill)
      {
        result = UpdateFillStyleDrawingBuffer(xBuffer, yBuffer, null, color, firstIndexSourceBuffer, numberOfNewSourceBufferItems,
          firstIndexSignalBuffer, currentStepBufferOverrun, signalBufferEndReached, checkDataRange);
      }
      else if (m_VertexBufferThickLine != null)
      {
        result = UpdateThickLineDrawingBuffer(xBuffer, yBuffer, null, color, firstIndexSourceBuffer, numberOfNewSourceBufferItems,
          firstIndexSignalBuffer, currentStepBufferOverrun, signalBufferEndReached, checkDataRange);
      }

      // When both writers ran, this is the thick or fill writer's result, since each assignment
      // replaces the earlier one.
      return result;
    }
    /// <summary>
    /// Writes new samples into the thin ring. Without overrun, one lock covers the new slots. With
    /// overrun, step 1 fills slots firstIndexSignalBuffer to BufferSizeSignal and stores the last
    /// vertex; step 2 writes that vertex into slot 0 and the remaining items into slots 1 to
    /// LastIndexDrawingBuffer. Example: BufferSizeSignal 100, firstIndexSignalBuffer 96,
    /// LastIndexDrawingBuffer 3. Step 1 writes 5 items to slots 96 to 100; step 2 locks 4 slots,
    /// repeats the slot-100 vertex at 0 and writes the next 3 source items to slots 1 to 3.
    /// </summary>
    private SetDataResult UpdateThinLineDrawingBuffer(double[] xBuffer, double[] yBuffer, double[] zBuffer,
                                                  int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems,
                                                  int firstIndexSignalBuffer, bool currentStepBufferOverrun,
                                                  bool signalBufferEndReached, bool checkDataRange)
    {
      SetDataResult result = SetDataResult.OK;
      DataStream vertsStream = null;


      if (!currentStepBufferOverrun)
      {
        // Offsets and sizes are in bytes, slot index times vertex size. NoOverwrite lets the lock
        // return without waiting for the GPU, on the promise that vertices still queued for
        // drawing are not touched.
        vertsStream = m_VertexBufferThinLine.Lock(firstIndexSignalBuffer * DirectXAccess.SizeofColoredVertex, numberOfNewSourceBufferItems * DirectXAccess.SizeofColoredVertex, LockFlags.NoOverwrite);
        if (vertsStream != null)
        {
          result = UpdateThinLineVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer,
                color, firstIndexSignalBuffer, firstIndexSourceBuffer, numberOfNewSourceBufferItems, false, signalBufferEndReached, checkDataRange);
          m_VertexBufferThinLine.Unlock();
        }
      }
      else
      {	// buffer overrun
        // 1. step: set data in the regular buffer region (data must be placed before the firstIndex)
        int numOfRemainingItems = 0;
        // With firstIndexSignalBuffer at 1, step 1 is skipped, numOfRemainingItems stays 0 and all
        // items go through step 2 from the same source start.
        if (firstIndexSignalBuffer > 1)
				{
          // The +1 is there because the last data slot is BufferSizeSignal itself, the overrun
          // slot included.
          numOfRemainingItems = BufferSizeSignal - firstIndexSignalBuffer + 1;
          vertsStream = m_VertexBufferThinLine.Lock(firstIndexSignalBuffer * DirectXAccess.SizeofColoredVertex,
              numOfRemainingItems * DirectXAccess.SizeofColoredVertex, LockFlags.NoOverwrite);
          if (vertsStream != null)
          {
            result = UpdateThinLineVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer,
                  color, firstIndexSignalBuffer, firstIndexSourceBuffer, numOfRemainingItems, false, true, checkDataRange);
            m_VertexBufferThinLine.Unlock();
          }
        }
        // 2. step: set data in the overrun region
        if (result == SetDataResult.OK)
        {
          // overrunCount covers slot 0 for the carried vertex plus LastIndexDrawingBuffer new
          // items, hence overrunCount - 1 source items below.
          int overrunCount = LastIndexDrawingBuffer + 1;
          vertsStream = m_VertexBufferThinLine.Lock(0, overrunCount * DirectXAccess.SizeofColoredVertex, LockFlags.NoOverwrite);
          if (vertsStream != null)
          {
            result = UpdateThinLineVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer,
                color, 0, firstIndexSourceBuffer + numOfRemainingItems, overrunCount - 1, true, false, checkDataRange);
            m_VertexBufferThinLine.Unlock();
          }
        }

      }

      return result;
    }
    /// <summary>
    /// Uses the same two-step scheme as the thin writer, but with a vertex pair per slot, so every
    /// byte offset and size is doubled. The pair stored at the ring end by step 1 is written into
    /// slot 0 by step 2.
    /// </summary>
    private SetDataResult UpdateFillStyleDrawingBuffer(double[] xBuffer, double[] yBuffer, double[] zBuffer,
                                                  int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems,
                                                  int firstIndexSignalBuffer, bool currentStepBufferOverrun,
                                                  bool signalBufferEndReached, bool checkDataRange)
    {
      SetDataResult result = SetDataResult.OK;
      DataStream vertsStream = null;

      if (!currentStepBufferOverrun)
      {
        vertsStream = m_VertexBufferThickLine.Lock(firstIndexSignalBuffer * DirectXAccess.SizeofColoredVertex * 2, numberOfNewSourceBufferItems * DirectXAccess.SizeofColoredVertex * 2, LockFlags.NoOverwrite);
        if (vertsStream != null)
        {
          result = UpdateFillStyleVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer, color,
                                               firstIndexSourceBuffer, numberOfNewSourceBufferItems,
                                               false,
                                               signalBufferEndReached, checkDataRange);
          m_VertexBufferThickLine.Unlock();
        }
      }
      else
      {	// buffer overrun
        // 1. step: set data in the regular buffer region (data must be placed before the firstIndex)
        int numOfRemainingItems = 0;
        if (firstIndexSignalBuffer > 1)
				{
          numOfRemainingItems = BufferSizeSignal - firstIndexSignalBuffer + 1;
          vertsStream = m_VertexBufferThickLine.Lock(firstIndexSignalBuffer * DirectXAccess.SizeofColoredVertex * 2,
              numOfRemainingItems * DirectXAccess.SizeofColoredVertex * 2, LockFlags.NoOverwrite);
          if (vertsStream != null)
          {
            result = UpdateFillStyleVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer,
                  color, firstIndexSourceBuffer, numOfRemainingItems, false, true, checkDataRange);
            m_VertexBufferThickLine.Unlock();
          }
        }
        // 2. step: set data in the overrun region
        if (result == SetDataResult.OK)
        {
          // Two vertices a slot, as in the regular region; the source items are counted singly.
          int overrunCount = LastIndexDrawingBuffer + 1;
          vertsStream = m_VertexBufferThickLine.Lock(0, overrunCount * DirectXAccess.SizeofColoredVertex * 2, LockFlags.NoOverwrite);
          if (vertsStream != null)
          {
            result = UpdateFillStyleVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer,
                color, firstIndexSourceBuffer + numOfRemainingItems, overrunCount - 1, true, false, checkDataRange);
            m_VertexBufferThickLine.Unlock();
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Writes thick-line pairs. Normally the lock starts PreviousItemOffset slots early, so the
    /// last point of the previous update, written there as an end cap, is rewritten as a joint
    /// toward the new data. On overrun with firstIndexSignalBuffer 1, writing starts at slot 0 and
    /// the slot-0 joint is copied into the extra slot. Otherwise step 1 writes joints up to the
    /// last slot without an end cap and stores the final one; step 2 writes that pair into slot 0
    /// and continues.
    /// </summary>
    private SetDataResult UpdateThickLineDrawingBuffer(double[] xBuffer, double[] yBuffer, double[] zBuffer,
                                                  int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems,
                                                  int firstIndexSignalBuffer, bool currentStepBufferOverrun,
                                                  bool signalBufferEndReached, bool checkDataRange)
    {
      SetDataResult result = SetDataResult.OK;
      DataStream vertsStream = null;

      if (!currentStepBufferOverrun)
      {
				// The stepped-back start slot must not fall below 0.
				if ((firstIndexSignalBuffer - PreviousItemOffset) >= 0)
				{

					vertsStream = m_VertexBufferThickLine.Lock((firstIndexSignalBuffer - PreviousItemOffset) * DirectXAccess.SizeofColoredVertex * 2,
							(numberOfNewSourceBufferItems + PreviousItemOffset) * 2 * DirectXAccess.SizeofColoredVertex, LockFlags.NoOverwrite);
					if (vertsStream != null)
					{
						result = UpdateThickLineVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer, color,
							firstIndexSourceBuffer - PreviousItemOffset, (numberOfNewSourceBufferItems + PreviousItemOffset), m_AppendThickLine, false, false, false);
						m_VertexBufferThickLine.Unlock();
					}
				}
				// From now on each update steps back one slot; OnDisposeDeviceResources resets
				// this to 0.
				PreviousItemOffset = 1;
			}
      else
      {                 // overrun
        // The source starts one item early, so the first item only gives the direction into slot
        // 0; storeFirstPoints keeps that first joint in m_LastVertexTopThickLine and
        // m_LastVertexBottomThickLine.
        if (firstIndexSignalBuffer == 1)
        {
          vertsStream = m_VertexBufferThickLine.Lock(0, (LastIndexDrawingBuffer + 1) * DirectXAccess.SizeofColoredVertex * 2, LockFlags.NoOverwrite);
          
          if (vertsStream != null)
          {
            result = UpdateThickLineVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer, color, firstIndexSourceBuffer - 1,
              LastIndexDrawingBuffer + 1, true, false, true, false);
            m_VertexBufferThickLine.Unlock();
          }

          // Copies the slot-0 joint into the extra slot BufferSizeSignal, so the tail strip drawn
          // up to that slot ends at the same pair the head strip starts with.
          vertsStream = m_VertexBufferThickLine.Lock(BufferSizeSignal * DirectXAccess.SizeofColoredVertex * 2, 1 * DirectXAccess.SizeofColoredVertex * 2, LockFlags.NoOverwrite);
          if (vertsStream != null)
          {
            vertsStream.Write(m_LastVertexTopThickLine);
            vertsStream.Write(m_LastVertexBottomThickLine);
            m_VertexBufferThickLine.Unlock();
          }
        }
        else
        {                 
          int numOfRemainingItems = 0;
         
					// 1. step 
					if ((firstIndexSignalBuffer - PreviousItemOffset) >= 0)
					{
						// Counts slots firstIndexSignalBuffer to BufferSizeSignal inclusive; the
						// lock below adds one slot in front for the rewritten end cap.
						numOfRemainingItems = BufferSizeSignal - firstIndexSignalBuffer + 1;
						vertsStream = m_VertexBufferThickLine.Lock((firstIndexSignalBuffer - 1) * DirectXAccess.SizeofColoredVertex * 2,
							(numOfRemainingItems + 1) * DirectXAccess.SizeofColoredVertex * 2, LockFlags.NoOverwrite);
						if (vertsStream != null)
						{
							// Trace with source start s and numOfRemainingItems r: the loop covers
							// s to s + r and writes r + 1 joints for items s - 1 to s + r - 1 into
							// slots firstIndexSignalBuffer - 1 to BufferSizeSignal.
							// beforeBufferOverrun suppresses the end cap and stores the last
							// joint; item s + r only supplies its direction.
							result = UpdateThickLineVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer,
								color, firstIndexSourceBuffer - 1, numOfRemainingItems + 2, true, true, false, false);

							m_VertexBufferThickLine.Unlock();
						}
					}
					// 2. step
					vertsStream = m_VertexBufferThickLine.Lock(0, (LastIndexDrawingBuffer + 1) * DirectXAccess.SizeofColoredVertex * 2, LockFlags.NoOverwrite);
					if (vertsStream != null)
					{
						// Slot 0 repeats the pair of slot BufferSizeSignal. With ignoreLastPoint,
						// item s + r lands in slot 1 and its predecessor sets the starting angle,
						// so LastIndexDrawingBuffer items fill slots 1 to LastIndexDrawingBuffer.
						vertsStream.Write(m_LastVertexTopThickLine);
						vertsStream.Write(m_LastVertexBottomThickLine);
						result = UpdateThickLineVertexBuffer(vertsStream, xBuffer, yBuffer, zBuffer, color, firstIndexSourceBuffer + numOfRemainingItems,
							LastIndexDrawingBuffer, true, false, false, true);
						m_VertexBufferThickLine.Unlock();
					}
				}
      }

      return result;
    }
    
    /// <summary>
    /// Writes a start or end cap: two points at distance width on either side of the point, along
    /// the normal of direction delta, so they lie LineWidth apart. Example: delta π/4 and width 2
    /// give offsets of about 1.414, so the points are (x + 1.414, y − 1.414) and (x − 1.414, y +
    /// 1.414). The pair order follows m_RotTriangle.
    /// </summary>
    private void CalculateLineNormalPoints(DataStream vertsStream, float xValue,	float yValue, float zValue,	int color,	float width, float delta)
    {
      
      float offsetX = width * (float)Math.Sin(delta);
      float offsetY = width * (float)Math.Cos(delta);

      ColoredVertex outPointsTop = new ColoredVertex(xValue + offsetX, yValue - offsetY, zValue, color);
      ColoredVertex outPointsBottom = new ColoredVertex(xValue - offsetX, yValue + offsetY, zValue, color);

      
      if (!m_RotTriangle)
      {
        vertsStream.Write(outPointsTop);
        vertsStream.Write(outPointsBottom);
      } 
      else 
      {
        vertsStream.Write(outPointsBottom);
        vertsStream.Write(outPointsTop);
      }
      // Stores the angle so a following joint averages against it.
      m_PreviousDelta = delta;
    }

    /// <summary>
    /// Writes a joint pair at a point shared by two segments, using the mean of the previous and
    /// current direction angles instead of either segment's own normal.
    /// </summary>
    private void CalculateLineConnectionPoints(DataStream vertsStream, float xValue, float yValue, float zValue, int color, float width, float delta, bool storePoints)
    {
      float newDelta = (delta + m_PreviousDelta) / 2f;		// average angle of two lines
      float diffAngle = delta - m_PreviousDelta;						// angle difference
      float rot = 0f;

      // When two directions are more than π apart, their plain mean points the opposite way, so
      // adding π turns it back. Example: previous 0.1 and current 6.2 give a mean of 3.15 and a
      // difference of 6.1, which exceeds π, so the mean becomes 6.29, between both directions on
      // the circle.
      if (Math.Abs(diffAngle) > System.Math.PI)
      {
        newDelta += (float)Math.PI;
      }
      float sign = 1;
      if (diffAngle < 0)
      {
        diffAngle *= -1;
        sign = -1;
      }
      // Only the size of the turn picks the case; its sign sets the rotation direction. Turns
      // between a quarter and a half circle, or between a half and three quarters, rotate the
      // joint by a quarter circle and flip m_RotTriangle. Example: previous 0 and current 2.0 give
      // difference 2.0, sign 1 and rot −1, so the mean 1.0 becomes about −0.571.
      if (diffAngle > System.Math.PI / 2 && diffAngle < System.Math.PI)
      {
        rot = -sign;
      }
      else if (diffAngle > System.Math.PI && diffAngle < System.Math.PI * 3 / 2)
      {
        rot = sign;
      }
      if (rot != 0)
      {
        newDelta += (float)System.Math.PI / 2f * rot;
        m_RotTriangle = !m_RotTriangle;
      }
      float offsetX = width * (float)Math.Sin(newDelta);
      float offsetY = width * (float)Math.Cos(newDelta);

      ColoredVertex outPointsTop = new ColoredVertex(xValue + offsetX, yValue - offsetY, zValue, color);
      ColoredVertex outPointsBottom = new ColoredVertex(xValue - offsetX, yValue + offsetY, zValue, color);

      // The order follows m_PreviousRotation, the flag as of the last item, not the flip just made
      // here. With storePoints, the pair is kept in the order it was written, so its copy in slot
      // 0 continues the strip the same way.
      if (!m_PreviousRotation)
      {
        vertsStream.Write(outPointsTop);
        vertsStream.Write(outPointsBottom);
        if (storePoints)
        {
          m_LastVertexTopThickLine = outPointsTop;
          m_LastVertexBottomThickLine = outPointsBottom;
				}
			}
			else
			{
				vertsStream.Write(outPointsBottom);
				vertsStream.Write(outPointsTop);
        if (storePoints)
        {
          m_LastVertexTopThickLine = outPointsBottom;
          m_LastVertexBottomThickLine = outPointsTop;
				}
			}
    }

    /// <summary>
    /// Converts source items to thick-line pairs in screen coordinates. Each drawn item computes
    /// the segment from its predecessor and writes one pair for that predecessor: a start cap on a
    /// new line's first segment, a joint otherwise. The last item also gets an end cap unless the
    /// ring continues at slot 0. For a new line or an append alike, n items yield n pairs, matching
    /// the lock sizes.
    /// </summary>
    private SetDataResult UpdateThickLineVertexBuffer(DataStream vertsStream, double[] xBuffer, double[] yBuffer, double[] zBuffer,
                                            int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems,
                                            bool appendPoints, bool beforeBufferOverrun, bool storeFirstPoints, bool ignoreLastPoint)
    {
      SetDataResult result = SetDataResult.OK;
      double minValueX = Signal.XAxis.MinValue;
      double factorX = Signal.XAxis.XFactor;
      double offsetX = Signal.XAxis.XOffset;
      double minValueY = Signal.YAxis.MinValue;
      double factorY = Signal.YAxis.YFactor;
      double offsetY = Signal.YAxis.YOffset;
      int actualColor = Signal.Color.ToArgb();
      bool showIndices = Signal.ShowIndices;
      double yConversionOffset = Signal.YConversionOffset;
      int previousColor = actualColor;
      bool calcNewPoint;

      bool checkDataRange = Signal.CheckExtremeValues;
      double xMin = Signal.Statistics.XMin;
      double xMax = Signal.Statistics.XMax;
      double yMin = Signal.Statistics.YMin;
      double yMax = Signal.Statistics.YMax;
			double actYValue = 0;
			double prevYValue = 0;

      SignalColor signalColor = Signal.SignalColor;
      float width = Signal.LineWidth / 2f;

      float x1 = 0;
      float y1 = 0;

      int numOfItems = xBuffer.Length;
      // A start index of −1, which arises when stepping back from source index 0, is mapped to the
      // last source item, since the source buffer is read as a ring too.
      if (firstIndexSourceBuffer < 0)
      {
        firstIndexSourceBuffer = numOfItems - 1;
      }
      int lastIndexSource = firstIndexSourceBuffer + numberOfNewSourceBufferItems - 1;
      int prevActIndex = 0;

      // Normally the first item only supplies the previous point of the first segment, so drawing
      // starts one later; a new line's first item is still checked, an appended line's was checked
      // before. With ignoreLastPoint set, the loop starts at the first item, and its predecessor
      // comes from the wrap.
      int startValue = ignoreLastPoint ? 0 : 1;
      for (int actIndex = firstIndexSourceBuffer + (appendPoints ? startValue : 0); actIndex <= lastIndexSource; actIndex++)
      {
        // Wraps reads past the end of the source array and shifts first and last by the same
        // amount, so later comparisons against them still hold. Example: 50 items, first 48 and 4
        // items give last 51; at index 50 the loop continues at 0 with first −2 and last 1.
        if (actIndex >= numOfItems)
				{
					actIndex = actIndex - numOfItems;
					firstIndexSourceBuffer = firstIndexSourceBuffer - numOfItems;
					lastIndexSource = lastIndexSource - numOfItems;
				}

				// The predecessor of index 0 is the last source item.
				prevActIndex = actIndex - 1;
        if (prevActIndex < 0)
        {
          prevActIndex = prevActIndex + numOfItems;
        }
				actYValue = yBuffer[actIndex] + yConversionOffset;
				prevYValue = yBuffer[prevActIndex] + yConversionOffset;
        // These min/max checks run only when CheckExtremeValues is set.
        if (checkDataRange)
        {
          if (xBuffer[actIndex] < xMin)
          {
            xMin = xBuffer[actIndex];
            result |= SetDataResult.XDataLimitExceeded;
          }
          if (xBuffer[actIndex] > xMax)
          {
            xMax = xBuffer[actIndex];
            result |= SetDataResult.XDataLimitExceeded;
          }
          if (actYValue < yMin)
          {
            yMin = actYValue;
            result |= SetDataResult.YDataLimitExceeded;
          }
          if (actYValue > yMax)
          {
            yMax = actYValue;
            result |= SetDataResult.YDataLimitExceeded;
          }
        }
        // With appendPoints false and startValue 1, the first item is range-checked but not drawn;
        // it only serves as the predecessor of the next item.
        if (actIndex < firstIndexSourceBuffer + startValue)
        {
          continue;
        }
        
        // Axis mapping is (value − MinValue) · factor + offset, and with ShowIndices the source
        // index replaces the x value. Example: MinValue 0, factor 2 and offset 10 map 5 to 20.
        float tmpX = showIndices ? (float)((actIndex - minValueX) * factorX + offsetX) : (float)((xBuffer[actIndex]	- minValueX) * factorX + offsetX);
        float tmpY = (float)((actYValue - minValueY) * factorY + offsetY);
        float tmpX0 = showIndices ? (float)((prevActIndex - minValueX) * factorX + offsetX) : (float)((xBuffer[prevActIndex] - minValueX) * factorX + offsetX);
        float tmpY0 = (float)((prevYValue - minValueY) * factorY + offsetY);

        // Without a calculated colour, every vertex keeps Signal.Color.
        if (signalColor.NeedsCalculatedColor)
        {
          actualColor = signalColor.GetColor(actYValue).ToArgb();
          previousColor = signalColor.GetColor(prevYValue).ToArgb();
        }

        x1 = tmpX - tmpX0;
        y1 = tmpY - tmpY0;

        float temp = (float)(Math.PI / 2) - Utils.ArcTanFast(x1/y1);
        if (y1 < 0)
        {
          temp = temp + (float)(2 * Math.PI);
        } 

        // The first drawn item writes its predecessor's pair: a joint when continuing an existing
        // line, otherwise a start cap, after which later updates continue the line.
        if ((actIndex == firstIndexSourceBuffer + 1) && !ignoreLastPoint)
        {
          if (appendPoints)
          {
            CalculateLineConnectionPoints(vertsStream, tmpX0, tmpY0, 0, previousColor, width, temp, storeFirstPoints);
          } 
          else 
          {
            CalculateLineNormalPoints(vertsStream, tmpX0, tmpY0, 0, previousColor, width, temp);
            m_AppendThickLine = true;
          }
        }
        else if (actIndex > firstIndexSourceBuffer + startValue)
        {
          // The last item before a wrap stores its joint for slot 0 of the next step.
          calcNewPoint = false;
          if (beforeBufferOverrun && (actIndex == lastIndexSource))
          {
            calcNewPoint = true;
          }
          CalculateLineConnectionPoints(vertsStream, tmpX0, tmpY0, 0, previousColor,
               width, temp, calcNewPoint);

        }
        // End cap at the newest point; skipped before a wrap because the line continues from slot
        // 0.
        if (actIndex == lastIndexSource && !beforeBufferOverrun)
        { 
          CalculateLineNormalPoints(vertsStream, tmpX, tmpY, 0, actualColor, width, temp);
        }

        // Carries winding and angle on to the next item and, through the fields, to the next
        // update.
        m_PreviousRotation = m_RotTriangle;
        m_PreviousDelta = temp;
      }
      
      // Merges this call's extremes into the statistics; if AddExtremeValues returns false,
      // DoubleLimitExceeded replaces any flags set above.
      if (checkDataRange)
      {
        // add to storage
        if (!Signal.Statistics.AddExtremeValues(xMin, xMax, yMin, yMax))
        {
          result = SetDataResult.DoubleLimitExceeded;
        }
      }
      return result;
    }

    /// <summary>
    /// Writes a pair per item: the data point, then a point with the data point's x and colour but
    /// y set to offsetY, which is where values equal to MinValue map to. The triangle strip over
    /// these pairs fills the area between the curve and that level. writeZeroIndex first puts the
    /// stored end pair into slot 0; drawingBufferEndReached stores the last pair.
    /// </summary>
    private SetDataResult UpdateFillStyleVertexBuffer(DataStream vertsStream, double[] xBuffer, double[] yBuffer, double[] zBuffer,
                                            int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems, bool writeZeroIndex,
                                            bool drawingBufferEndReached, bool checkDataRange)
    {
      SetDataResult result = SetDataResult.OK;
      ColoredVertex actualVertNormal = new ColoredVertex();
      ColoredVertex actualVertZero = new ColoredVertex();

      int numOfItems = xBuffer.Length;
      int lastIndexSource = firstIndexSourceBuffer + numberOfNewSourceBufferItems - 1;
      double minValueX = Signal.XAxis.MinValue;
      double factorX = Signal.XAxis.XFactor;
      double offsetX = Signal.XAxis.XOffset;
      double minValueY = Signal.YAxis.MinValue;
      double factorY = Signal.YAxis.YFactor;
      double offsetY = Signal.YAxis.YOffset;
      int actualColor = Signal.Color.ToArgb();
      bool showIndices = Signal.ShowIndices;
      double yConversionOffset = Signal.YConversionOffset;

      bool checkExtremeValues = Signal.CheckExtremeValues;
      double xMin = Signal.Statistics.XMin;
      double xMax = Signal.Statistics.XMax;
      double yMin = Signal.Statistics.YMin;
      double yMax = Signal.Statistics.YMax;
      double actYValue = 0;
      SignalColor signalColor = Signal.SignalColor;
  
      bool calculateColor = signalColor.NeedsCalculatedColor;
      
      // Set once here; with a calculated colour it is replaced for each item.
      actualVertNormal.Color = actualColor;

      if (writeZeroIndex)
      {
        vertsStream.Write(m_LastVertexTopThickLine);
        vertsStream.Write(m_LastVertexBottomThickLine);
      }
      for (int actIndex = firstIndexSourceBuffer; actIndex <= lastIndexSource; actIndex++)
      {
				if (actIndex >= numOfItems)
				{
					actIndex = actIndex - numOfItems;
					firstIndexSourceBuffer = firstIndexSourceBuffer - numOfItems;
					lastIndexSource = lastIndexSource - numOfItems;
				}
				actYValue = yBuffer[actIndex] + yConversionOffset;
        if (checkExtremeValues)
        {
          if (xBuffer[actIndex] < xMin)
          {
            xMin = xBuffer[actIndex];
            result |= SetDataResult.XDataLimitExceeded;
          }
          if (xBuffer[actIndex] > xMax)
          {
            xMax = xBuffer[actIndex];
            result |= SetDataResult.XDataLimitExceeded;
          }
          if (actYValue < yMin)
          {
            yMin = actYValue;
            result |= SetDataResult.YDataLimitExceeded;
          }
          if (actYValue > yMax)
          {
            yMax = actYValue;
            result |= SetDataResult.YDataLimitExceeded;
          }
        }

        actualVertNormal.X = showIndices ? (float)((actIndex - minValueX) * factorX + offsetX) : (float)((xBuffer[actIndex] - minValueX) * factorX + offsetX);
        actualVertNormal.Y = (float)((actYValue - minValueY) * factorY + offsetY);
        actualVertNormal.Z = 0;
        if (calculateColor)
        {
          actualColor = signalColor.GetColor(actYValue).ToArgb();
          actualVertNormal.Color = actualColor;
        }
        vertsStream.Write(actualVertNormal);

				actualVertZero = actualVertNormal;
				actualVertZero.Y = (float)offsetY;
        vertsStream.Write(actualVertZero);        
      }
      if (drawingBufferEndReached)
      {
        m_LastVertexTopThickLine = actualVertNormal;
        m_LastVertexBottomThickLine = actualVertZero;
      }
      if (checkExtremeValues)
      {
        // add to storage
        if (!Signal.Statistics.AddExtremeValues(xMin, xMax, yMin, yMax))
        {
          result = SetDataResult.DoubleLimitExceeded;
        }
      }
      return result;
    }

    /// <summary>
    /// Writes one vertex per item and records in MappingBuffer which source index each slot came
    /// from. With writeZeroIndex, slot 0 gets the stored end vertex, its mapping entry is left
    /// alone and the items start at the next slot.
    /// </summary>
    private SetDataResult UpdateThinLineVertexBuffer(DataStream vertsStream, double[] xBuffer, double[] yBuffer, double[] zBuffer,
                                            int[] color, int firstIndexSignalBuffer, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems, bool writeZeroIndex,
                                            bool drawingBufferEndReached, bool checkDataRange)
    {
      SetDataResult result = SetDataResult.OK;
      ColoredVertex actualVert = new ColoredVertex();

      int numOfItems = xBuffer.Length;
      int lastIndexSource = firstIndexSourceBuffer + numberOfNewSourceBufferItems - 1;
      double minValueX = Signal.XAxis.MinValue;
      double factorX = Signal.XAxis.XFactor;
      double offsetX = Signal.XAxis.XOffset;
      double minValueY = Signal.YAxis.MinValue;
      double factorY = Signal.YAxis.YFactor;
      double offsetY = Signal.YAxis.YOffset;
      int actualColor = Signal.Color.ToArgb();
      bool showIndices = Signal.ShowIndices;
      double yConversionOffset = Signal.YConversionOffset;

      bool checkExtremeValues = Signal.CheckExtremeValues;
      double xMin = Signal.Statistics.XMin;
      double xMax = Signal.Statistics.XMax;
      double yMin = Signal.Statistics.YMin;
      double yMax = Signal.Statistics.YMax;
      double actYValue = 0;
      SignalColor signalColor = Signal.SignalColor;

      bool calculateColor = signalColor.NeedsCalculatedColor;

      int[] mappingBuffer = MappingBuffer;
      // write the last (zero) value from the last buffer into the new, if any
      if (writeZeroIndex)
      {
        actualVert = m_LastVertexSimpleDrawingBuffer;
				vertsStream.Write(actualVert);
				firstIndexSignalBuffer++;
      }

      // After the carried vertex is written, colour and z are reset; x and y are set for each
      // item.
      actualVert.Color = actualColor;
      actualVert.Z = 0;
      for (int actIndex = firstIndexSourceBuffer; actIndex <= lastIndexSource; actIndex++)
      {
        if (actIndex >= numOfItems)
        {
          actIndex = actIndex - numOfItems;
          firstIndexSourceBuffer = firstIndexSourceBuffer - numOfItems;
          lastIndexSource = lastIndexSource - numOfItems;
        }
        actYValue = yBuffer[actIndex] + yConversionOffset;
        if (checkExtremeValues)
        {
          if (xBuffer[actIndex] < xMin)
          {
            xMin = xBuffer[actIndex];
            result |= SetDataResult.XDataLimitExceeded;
          }
          if (xBuffer[actIndex] > xMax)
          {
            xMax = xBuffer[actIndex];
            result |= SetDataResult.XDataLimitExceeded;
          }
          if (actYValue < yMin)
          {
            yMin = actYValue;
            result |= SetDataResult.YDataLimitExceeded;
          }
          if (actYValue > yMax)
          {
            yMax = actYValue;
            result |= SetDataResult.YDataLimitExceeded;
          }
        }

        actualVert.X = showIndices ? (float)((actIndex - minValueX) * factorX + offsetX) : (float)((xBuffer[actIndex] - minValueX) * factorX + offsetX);
        actualVert.Y = (float)((actYValue - minValueY) * factorY + offsetY);
        if (calculateColor)
        {
          actualVert.Color = signalColor.GetColor(actYValue).ToArgb();
        }
        // MappingBuffer is sized BufferSizeSignal + 1 like the thin buffer, so any slot up to
        // BufferSizeSignal has an entry.
        mappingBuffer[firstIndexSignalBuffer++] = actIndex;
        vertsStream.Write(actualVert);
      }
      if (drawingBufferEndReached)
      {
        // Only the writer call that reaches the ring end stores the vertex for the next wrap.
        m_LastVertexSimpleDrawingBuffer = actualVert;
      }
      if (checkExtremeValues)
      {
        // add to storage
        if (!Signal.Statistics.AddExtremeValues(xMin, xMax, yMin, yMax))
        {
          result = SetDataResult.DoubleLimitExceeded;
        }
      }
      return result;
    }
		#endregion

    #region private methods
    /// <summary>
    /// Creates only the vertex buffers the current line and point style need; the mapping buffer is
    /// created in either case.
    /// </summary>
    private void CreateVertexBuffer(int bufferSize)
    {
      if (NeedsThinLineResources)
      {
        CreateVertexBufferThinLine(bufferSize);
      }
      if (NeedsThickLineResources)
      {
        CreateVertexBufferThickLine(bufferSize);
      }
      CreateMappingBuffer(bufferSize);
    }

    private void CreateVertexBufferThinLine(int bufferSize)
    {
      // add additional space for overrun region
      bufferSize += NumberOfDrawingBufferOverrunItems;
      // Default-pool resources must be released before a Direct3D 9 device reset; this class drops
      // them in OnDisposeDeviceResources.
      m_VertexBufferThinLine = new VertexBuffer(m_DirectXAccess.Device, bufferSize * DirectXAccess.SizeofColoredVertex, Usage.Dynamic | Usage.WriteOnly, VertexFormat.Position | VertexFormat.Diffuse, Pool.Default); 
    }
    private void CreateMappingBuffer(int bufferSize)
		{
			bufferSize += NumberOfDrawingBufferOverrunItems;
			MappingBuffer = new int[bufferSize];
		}
		/// <summary>
		/// Example: BufferSizeSignal 100 gives 101 slots and 202 vertices.
		/// </summary>
		private void CreateVertexBufferThickLine(int bufferSize)
		{
			// add additional space for overrun region
			bufferSize += NumberOfDrawingBufferOverrunItems;
			// 2 * 4 * numValues 
			bufferSize *= 2;
			m_VertexBufferThickLine = new VertexBuffer(m_DirectXAccess.Device, bufferSize * DirectXAccess.SizeofColoredVertex, Usage.Dynamic | Usage.WriteOnly, VertexFormat.Position | VertexFormat.Diffuse, Pool.Default);
		}

    /// <summary>
    /// Releases any previous point texture, then registers a new one unless the style is None. A
    /// user-defined style loads the signal's image and keeps the given size; built-in styles get a
    /// texture 3 pixels larger. The blend and sampler states set here stay on the shared device.
    /// </summary>
    public override void CreatePointResources(SignalPointStyle pointStyle, int size)
    {
      if (m_PointTexture != null)
      {
        m_DirectXAccess.TextureManager.UnRegisterTexture(m_PointTexture);
        m_PointTexture = null;
      }
			if (pointStyle != SignalPointStyle.None)
			{
				if (pointStyle == SignalPointStyle.UserDefined)
				{
					m_PointTexture = m_DirectXAccess.TextureManager.RegisterTexture(Signal.ChartContainer.ResourceCallback, Signal.PointImagePath);
					if (m_PointTexture != null)
					{
						Surface pointSurface = m_PointTexture.GetSurfaceLevel(0);
						SurfaceDescription desc = pointSurface.Description;
						pointSurface.Dispose();
					}

					m_PointTextureSize = size;
				}
				else
				{
					m_PointTexture = m_DirectXAccess.TextureManager.RegisterPointTexture(pointStyle, size + 3);
					// we need a 3 pixel wide border, because the texture drawn at a position (0, 0) will to be drawn
					// at (-0.5, -0.5) due to the applied texture coordinate calculation (result of mapping DirectX to GDI+)
					m_PointTextureSize = size + 3;
				}
        // Alpha blending with source alpha over inverse source alpha lets transparent texels of
        // the sprite show what lies below.
        m_DirectXAccess.Device.SetRenderState(RenderState.AlphaBlendEnable, true);
				m_DirectXAccess.Device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
				m_DirectXAccess.Device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
				m_DirectXAccess.Device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Anisotropic);
      }
    }

    /// <summary>
    /// Checks the line drawing resources - if needed and if not exist - creates them.
    /// </summary>
    public override void CheckLineResources()
    {
      // In save-resources mode nothing is created.
      if (SaveResourcesMode)
      {
        return;
      }
      // Creates a missing buffer the style needs and disposes one it no longer needs, so a change
      // of line style, width or point style takes effect.
      if (NeedsThinLineResources)
      {
        if (m_VertexBufferThinLine == null)
        {
          CreateVertexBufferThinLine(BufferSizeSignal);
        }
      }
      else
      {
        if (m_VertexBufferThinLine != null)
        {
          m_VertexBufferThinLine.Dispose();
          m_VertexBufferThinLine = null;
        }
      }
      if (NeedsThickLineResources)
      {
        if (m_VertexBufferThickLine == null)
        {
          CreateVertexBufferThickLine(BufferSizeSignal);
        }
      }
      else
      {
        if (m_VertexBufferThickLine != null)
        {
          m_VertexBufferThickLine.Dispose();
          m_VertexBufferThickLine = null;
        }
      }
    }

    /// <summary>
    /// Creates no buffer itself; it only requests an internal refresh of the visible items.
    /// </summary>
    private void OnRecreateDeviceResources(Device device)
    {
      if (SaveResourcesMode)
      {
        return;
      }
      Signal.RefreshVisibleItems(SignalUpdateMode.InternalRefresh);
    }

    private void OnDisposeDeviceResources()
    {
      // Resets the overrun and thick-line state so the next thick update starts a new line without
      // stepping back a slot.
      BufferOverrunOccured = false;
      PreviousItemOffset = 0;
      m_AppendThickLine = false;

      DisposeVertexBuffer();
      if (m_PointTexture != null && m_DirectXAccess.TextureManager != null)
      {
        m_DirectXAccess.TextureManager.UnRegisterTexture(m_PointTexture);
        m_PointTexture = null;
      }
      MappingBuffer = null;
    }

    private void DisposeVertexBuffer()
    {
      if (m_VertexBufferThinLine != null)
      {
        // BufferSizeSignal is zeroed whenever a buffer existed, so a new size must be set after
        // this call, as ResizeDrawingBuffer does.
        BufferSizeSignal = 0;
        m_VertexBufferThinLine.Dispose();
        m_VertexBufferThinLine = null;
      }
      if (m_VertexBufferThickLine != null)
      {
        BufferSizeSignal = 0;
        m_VertexBufferThickLine.Dispose();
        m_VertexBufferThickLine = null;
      }
      MappingBuffer = null;
    }
    #endregion

    #region ISignalDrawing Members
    
    /// <summary>
    /// Base first, then all device resources are released.
    /// </summary>
    public override void SaveResources()
    {
      base.SaveResources();
      OnDisposeDeviceResources();
    }

    /// <summary>
    /// Base restore first, then the same refresh as after a device recreation.
    /// </summary>
    public override void RestoreResources()
    {
      base.RestoreResources();
      OnRecreateDeviceResources(m_DirectXAccess.Device);
    }

    /// <summary>
    /// Returns early in save mode or while either axis has no scaling drawing list. Otherwise it
    /// sets clipping and antialiasing, draws the thick strip first and then the thin line and
    /// points over it, restores the states and clears IsInvalid.
    /// </summary>
    public override void Draw(Rectangle rect, UpdateReason updateReason)
    {
      if (SaveResourcesMode)
      {
        return;
      }
			// we don't have a scaling 'drawing list'
			if (Signal.XAxis.ScalingHelper.DrawingList.Count == 0 || Signal.YAxis.ScalingHelper.DrawingList.Count == 0)
			{
				return;
			}

      base.Draw(rect, updateReason);
      Device device = m_DirectXAccess.Device;

      if (Signal.ClippingEnabled)
      {
				// Signal.Position is shifted by the container's client offset into client
				// coordinates, then cut to the chart client area; an empty intersection leaves
				// scissoring off.
				Rectangle tmpRect = Signal.Position;
				// translate into client coordinate system
				Point p = Signal.ChartContainer.GetClientOffset(null, true);
				tmpRect.Offset(-p.X, -p.Y);
				Rectangle clipRect = Rectangle.Intersect(tmpRect, Signal.ChartContainer.ChartClientPosition);
        if (!clipRect.IsEmpty)
        {
          device.ScissorRect = clipRect;
          device.SetRenderState(RenderState.ScissorTestEnable, true);
        }
      }
      m_DirectXAccess.Device.SetRenderState(RenderState.MultisampleAntialias, Signal.MultiSamplingEnabled);

      // Only an append followed by an add-only draw request draws just the new slots; any other
      // case redraws the whole ring.
      if (Signal.DrawOnlyNewPointsIfPossible &&
        LastValueChangedReason == SignalUpdateMode.AppendData && updateReason == UpdateReason.Draw_AddOnly)
      {
        if (m_VertexBufferThickLine != null)
        {
          DrawThickLine(FirstNewIndexDrawingBuffer, LastIndexDrawingBuffer, true);
        }
        if (m_VertexBufferThinLine != null)
        {
          DrawSimpleLine(FirstNewIndexDrawingBuffer, LastIndexDrawingBuffer, true);
        }
      }
      else
      {
        if (m_VertexBufferThickLine != null)
        {
          DrawThickLine(FirstIndexDrawingBuffer, LastIndexDrawingBuffer, false);
        }
        if (m_VertexBufferThinLine != null)
        {
          DrawSimpleLine(FirstIndexDrawingBuffer, LastIndexDrawingBuffer, false);
        }
      }
      // Antialias is set back to the chart's setting and the scissor test is switched off, so
      // later drawing is not affected.
      m_DirectXAccess.Device.SetRenderState(RenderState.MultisampleAntialias, m_DirectXAccess.MultiSampleEnabled);

      if (Signal.ClippingEnabled)
      {
        device.SetRenderState(RenderState.ScissorTestEnable, false);
      }
      IsInvalid = false;
    }

    /// <summary>
    /// Draws a triangle strip over slot pairs: k triangles from vertex 2 · first cover slots first
    /// to first + k / 2. Example: first 3 and last 7 give 8 triangles from vertex 6, using vertices
    /// 6 to 15, which are slots 3 to 7. A first index above the last means the ring wrapped: the
    /// tail runs to slot BufferSizeSignal and the head from slot 0 to the last index.
    /// </summary>
    private void DrawThickLine(int firstIndexSignal, int lastIndexSignal, bool appendLine)
    {
      if (lastIndexSignal < 0)
      {
				return;
      }

      m_DirectXAccess.SetVertexDeclarationPositionColor();
      m_DirectXAccess.Device.SetStreamSource(0, m_VertexBufferThickLine, 0, DirectXAccess.SizeofColoredVertex);
      // Appending steps back two slots so the segments around the joint that replaced the previous
      // end cap are drawn again.
      int startValue = 2;
      if (firstIndexSignal > lastIndexSignal)
      {
        // data buffer overrun
        if (appendLine)
        {
          firstIndexSignal -= startValue;
          if (firstIndexSignal < 0)
          {
            firstIndexSignal = 0;
          }
        }
        // Covers slots firstIndexSignal to BufferSizeSignal, the extra slot included.
        int numberOfVertices = BufferSizeSignal - firstIndexSignal;
        if (numberOfVertices > 0)
        {
          m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.TriangleStrip, firstIndexSignal * 2, numberOfVertices * 2);
        }
        // part A
        if (lastIndexSignal > 0)
        {
          // Head strip from slot 0; nothing is drawn when the last index is 0, as a single pair
          // makes no triangle.
          m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, lastIndexSignal * 2);
        }
      }
      else
      {
        if (appendLine)
        {
          firstIndexSignal -= startValue;
          if (firstIndexSignal < 0)
          {
            firstIndexSignal = 0;
          }
        }
        int numberOfVertices = lastIndexSignal - firstIndexSignal;
        if (numberOfVertices > 0)
        {
          m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.TriangleStrip, firstIndexSignal * 2, numberOfVertices * 2);
        }
      }
    }

    /// <summary>
    /// Same layout for the thin ring with one vertex per slot. Counts include both ends, so the
    /// tail covers firstIndexSignal to BufferSizeSignal and the head 0 to the last index.
    /// </summary>
    private void DrawSimpleLine(int firstIndexSignal, int lastIndexSignal, bool appendLine)
    {
      if (lastIndexSignal < 0)
      {
				return;
      }
      m_DirectXAccess.SetVertexDeclarationPositionColor();
      m_DirectXAccess.Device.SetStreamSource(0, m_VertexBufferThinLine, 0, DirectXAccess.SizeofColoredVertex);
      // Appending steps back one slot so the new line starts at the previously last vertex.
      int startValue = 1;
      if (firstIndexSignal > lastIndexSignal)
      {
        // data buffer overrun
        if (appendLine)
        {
          firstIndexSignal -= startValue;
          if (firstIndexSignal < 0)
          {
            firstIndexSignal = 0;
          }
        }
        int numberOfVertices = BufferSizeSignal - firstIndexSignal + 1;
        if (numberOfVertices > 0)
        {
          DrawSimplePrimitives(firstIndexSignal, numberOfVertices);
        }
        // part A
        if (lastIndexSignal >= 0)
        {
          DrawSimplePrimitives(0, lastIndexSignal + 1);
        }
      }
      else
      {
        if (appendLine)
        {
          firstIndexSignal -= startValue;
          if (firstIndexSignal < 0)
          {
            firstIndexSignal = 0;
          }
        }
      	int numberOfVertices = lastIndexSignal - firstIndexSignal + 1;
        if (numberOfVertices > 0)
        {
          DrawSimplePrimitives(firstIndexSignal, numberOfVertices);
        }
      }
    }

    /// <summary>
    /// n vertices form n − 1 line segments, and points are drawn as sprites at each vertex of the
    /// range. PointSize, PointSizeMin and PointSizeMax all get the same value, which pins the
    /// sprite size.
    /// </summary>
    private void DrawSimplePrimitives(int startIndex, int numberOfItems)
    {
      // A fill without its strip buffer (downsampled) is drawn as a line too.
      if (Signal.LineStyle == SignalLineStyle.Direct || (Signal.LineStyle == SignalLineStyle.Fill && !NeedsThickLineResources))
      {
        if (numberOfItems > 1)
				{
					m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.LineStrip, startIndex, numberOfItems - 1);
        }
      }
      if (Signal.PointStyle != SignalPointStyle.None)
      {
        if (m_PointTexture == null)
        {
          CreatePointResources(Signal.PointStyle, Signal.PointSize);
        }
        m_DirectXAccess.Device.SetTexture(0, m_PointTexture);
        m_DirectXAccess.Device.SetRenderState(RenderState.PointSpriteEnable, true);
        m_DirectXAccess.Device.SetRenderState<float>(RenderState.PointSize, m_PointTextureSize);
        m_DirectXAccess.Device.SetRenderState<float>(RenderState.PointSizeMin, m_PointTextureSize);
        m_DirectXAccess.Device.SetRenderState<float>(RenderState.PointSizeMax, m_PointTextureSize);
        m_DirectXAccess.Device.SetRenderState(RenderState.PointScaleEnable, true);
        m_DirectXAccess.Device.DrawPrimitives(PrimitiveType.PointList, startIndex, numberOfItems);
        // Unbinds the texture so later untextured drawing on the shared device is not affected.
        m_DirectXAccess.Device.SetTexture(0, null);
      }
    }
	  /// <summary>
	  /// Base dispose first, then device resources, then the event removals and the dropped
	  /// reference.
	  /// </summary>
	  public override void Dispose()
    {
      base.Dispose();
      OnDisposeDeviceResources();
      DirectXAccess.OnDisposeDeviceResources -= new OnDisposeDeviceResourcesDelegate(OnDisposeDeviceResources);
      DirectXAccess.OnRecreateDeviceResources -= new OnRecreateDeviceResourcesDelegate(OnRecreateDeviceResources);
      m_DirectXAccess = null;
    }

    /// <summary>
    /// Thin resources serve a direct line of width 1 and every point style, so a wide or filled
    /// line with points uses both buffers.
    /// </summary>
    protected virtual bool NeedsThinLineResources
    {
      get
      {
				// we need extra code for drawing the line with width 1 when thick line width is set to 1,
				// but can't simply use FrameworkElement->StrokeThickness, because data points get resized
				// when zooming to 100 percent, but should keep their size (smaller at other zoom)
        return ((Signal.LineStyle == SignalLineStyle.Direct && Signal.LineWidth == 1) || !(Signal.PointStyle == SignalPointStyle.None));
      }
    }
    /// <summary>
    /// Thick resources serve direct lines wider than 1 and every fill. Example: Direct width 3 with
    /// points needs both buffers, while Fill without points needs only the thick one.
    /// </summary>
    protected virtual bool NeedsThickLineResources
    {
      get 
      {
        return (Signal.LineStyle == SignalLineStyle.Direct && Signal.LineWidth > 1) || Signal.LineStyle == SignalLineStyle.Fill; 
      }
    }
    #endregion
  }
}
