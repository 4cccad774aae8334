/*
 * Turns sample buffers into a min/max downsampled line strip. Each interval of DownsamplingFactor
 * source items becomes two vertices: the interval's minimum and maximum, in the order they occur,
 * so peaks survive when there are far more samples than pixels. UpdateDrawingBuffer hands every
 * update to UpdateThinLineDrawingBuffer. That method locks the base class's thin-line vertex
 * buffer and fills it in one piece or, when the ring wraps, as a tail write followed by a write
 * from slot 0. The vertex writers share one axis projection and LastVertexSimpleDrawingBuffer,
 * which carries the last vertex written at the ring's end into slot 0 of the next wrapped write.
 */
using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;


namespace torneTec.Visualization.Instruments.XChart
{
  public class SignalDrawingDSDirectX9 : SignalDrawingDirectX9
  {
    //--------------------------------------------------------------------------------------
    private bool m_UseMultiThreading;
    /// <summary>
    /// Two vertices per interval, one for the minimum and one for the maximum; every conversion
    /// between slots and source items in this class multiplies or divides by it.
    /// </summary>
    private int m_PointsPerInterval = 2;

    //--------------------------------------------------------------------------------------
    public SignalDrawingDSDirectX9(ChartSignal signal)
      : base(signal)
    {
      m_UseMultiThreading = false;
    }

    /// <summary>
    /// About one interval a pixel of the signal's width, at least one item an interval; appends
    /// keep the factor.
    /// </summary>
    protected override void UpdateDownsamplingFactor(int numberOfItems)
    {
      // Example: 10000 items on a 500 pixel wide signal give 20, and 300 items give 0, which is
      // raised to 1. A width of 0 is treated as 1, so the division cannot fail.
      DownsamplingFactor = Math.Max(1, numberOfItems / Math.Max(1, Signal.Position.Width));
    }

    /// <summary>
    /// The downsampled signal draws its thin min/max line whatever the line style.
    /// </summary>
    protected override bool NeedsThinLineResources
    {
      get { return true; }
    }

    protected override bool NeedsThickLineResources
    {
      get { return false; }
    }

    /// <summary>
    /// The ring counts vertices: two for each interval of DownsamplingFactor items.
    /// </summary>
    protected override int DrawingBufferSlots(int numberOfItems)
    {
      // Integer division drops a partial interval: 10010 items with factor 20 give 500 intervals,
      // that is 1000 slots, and the last 10 items produce no vertex.
      return numberOfItems / DownsamplingFactor * m_PointsPerInterval;
    }

    protected override SetDataResult UpdateDrawingBuffer(double[] xBuffer, double[] yBuffer, double[] zBuffer,
                                                  int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems,
                                                  int firstIndexSignalBuffer, bool currentStepBufferOverrun,
                                                  bool signalBufferEndReached, bool checkDataRange)
    {
      // The slot count is recomputed from the new item count with the current factor; whatever the
      // inner call returns, this method reports OK.
      UpdateThinLineDrawingBuffer(xBuffer, yBuffer, zBuffer, color, firstIndexSourceBuffer, numberOfNewSourceBufferItems, firstIndexSignalBuffer,
        DrawingBufferSlots(numberOfNewSourceBufferItems), currentStepBufferOverrun, signalBufferEndReached);
      return SetDataResult.OK;
    }

    /// <summary>
    /// Updates the drawing buffer (vertex buffer) for the ThinLine draw mode.
    /// </summary>
    /// <param name="xBuffer">The x values that shall be added to the drawing buffer.</param>
    /// <param name="yBuffer">The y values that shall be added to the drawing buffer.</param>
    /// <param name="zBuffer">The z values that shall be added to the drawing buffer.</param>
    /// <param name="firstIndexSourceBuffer">The first index in the source buffers whose values shall be used for the drawing buffer.</param>
    /// <param name="numberOfNewSourceBufferItems">Number of values in the source buffers that shall be used for the drawing buffer.</param>
    /// <param name="firstIndexSignalBuffer">The first index in the drawing buffer that shall be updated.</param>
    /// <param name="signalBufferNoOfNewPoints">Total number of new points in the region of the drawing buffer that shall be updated.</param>
    /// <param name="currentStepBufferOverrun">Indicates whether the drawing buffer is at the end and the drawing buffer needs to be overrun in the next step.</param>
    private bool UpdateThinLineDrawingBuffer(double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems, int firstIndexSignalBuffer, int signalBufferNoOfNewPoints, bool currentStepBufferOverrun, bool signalBufferEndReached)
    {
      DataStream dstream = null;
      bool updateSuccessful = true;
      // Without an overrun the new vertices fit behind firstIndexSignalBuffer, so one locked range
      // is enough.
      if (!currentStepBufferOverrun)
      {
        // Lock offsets and sizes are in bytes, hence the multiplication by the vertex size.
        // NoOverwrite promises Direct3D that no vertex used by pending draws is overwritten, so
        // the lock need not wait for the GPU.
        dstream = VertexBufferThinLine.Lock(firstIndexSignalBuffer * DirectXAccess.SizeofColoredVertex, signalBufferNoOfNewPoints * DirectXAccess.SizeofColoredVertex,
          LockFlags.NoOverwrite);
        if (dstream != null)
        {
          // writeZeroIndex is false because this write does not wrap, so nothing is prepended at
          // slot 0.
          if (m_UseMultiThreading)
            UpdateSimpleVertexBufferP3(dstream, xBuffer, yBuffer, zBuffer, color, firstIndexSourceBuffer, numberOfNewSourceBufferItems, signalBufferNoOfNewPoints, false, signalBufferEndReached);
          else
            UpdateThinLineVertexBuffer(dstream, xBuffer, yBuffer, zBuffer, color, firstIndexSourceBuffer, numberOfNewSourceBufferItems, false, signalBufferEndReached);

          VertexBufferThinLine.Unlock();
        }
      }
      else
      {
        // On an overrun the update is split: first the tail from firstIndexSignalBuffer to the end
        // of the ring, then the rest from slot 0.
        int numberOfNewItems = 0;
        // When firstIndexSignalBuffer is 0 or 1, the tail write is skipped and numberOfNewItems
        // stays 0, so the head write starts at firstIndexSourceBuffer.
        if (firstIndexSignalBuffer > 1)
        {
          // Example: BufferSizeSignal 1000 and firstIndexSignalBuffer 991 give 10 vertices; with
          // factor 20 that is 10 * 20 / 2 = 100 source items, or five intervals.
          numberOfNewItems = this.BufferSizeSignal - firstIndexSignalBuffer + 1;
          dstream = VertexBufferThinLine.Lock(firstIndexSignalBuffer * DirectXAccess.SizeofColoredVertex, numberOfNewItems * DirectXAccess.SizeofColoredVertex,
            LockFlags.NoOverwrite);
          if (dstream != null)
          {
            // signalBufferEndReached is true, so the last vertex of the tail is saved in
            // LastVertexSimpleDrawingBuffer for the head write below.
            UpdateThinLineVertexBuffer(dstream, xBuffer, yBuffer, zBuffer, color, firstIndexSourceBuffer, numberOfNewItems * DownsamplingFactor / m_PointsPerInterval, false, true);
            VertexBufferThinLine.Unlock();
          }
        }
        // The head write covers slots 0 through LastIndexDrawingBuffer, and the saved vertex takes
        // slot 0.
        int signalBufferItemCount = this.LastIndexDrawingBuffer + 1;
        dstream = VertexBufferThinLine.Lock(0, signalBufferItemCount * DirectXAccess.SizeofColoredVertex,
          LockFlags.NoOverwrite);

        if (dstream != null)
        {
          // The source start is shifted by the samples the tail consumed; writeZeroIndex puts the
          // saved last vertex at index 0 so the line joins across the wrap.
          UpdateThinLineVertexBuffer(dstream, xBuffer, yBuffer, zBuffer, color, firstIndexSourceBuffer + numberOfNewItems * DownsamplingFactor / m_PointsPerInterval, LastIndexDrawingBuffer * DownsamplingFactor / m_PointsPerInterval, true, false);
          VertexBufferThinLine.Unlock();
        }
      }

      return updateSuccessful;
    }

    /// <summary>
    /// Walks signalBufferNoOfNewPoints / 2 whole intervals one after another and writes each
    /// interval's extremes straight to the stream. Unlike UpdateThinLineVertexBuffer it does not
    /// wrap the source index, so every interval must end inside the arrays.
    /// </summary>
    private void UpdateSimpleVertexBufferParallel(DataStream vertsStream, double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems, int signalBufferNoOfNewPoints, bool writeZeroIndex, bool signalBufferEndReached)
    {
      ColoredVertex colorVertex = new ColoredVertex();

      // The axis mapping is read once per call: a sample maps to x = (x - xAxisMin) * xFactor +
      // xOffset and y = (y + YConversionOffset - yAxisMin) * yFactor + yOffset, and every writer
      // below uses the same formula.
      double xAxisMin = Signal.XAxis.MinValue;
      double xFactor = Signal.XAxis.XFactor;
      double xOffset = Signal.XAxis.XOffset;
      double yAxisMin = Signal.YAxis.MinValue;
      double yFactor = Signal.YAxis.YFactor;
      double yOffset = Signal.YAxis.YOffset;
      int signalColor = Signal.Color.ToArgb();


      // The saved last vertex of the previous pass goes to slot 0 first, so the strip continues
      // across the ring wrap; the caller's lock must include this extra vertex.
      if (writeZeroIndex)
      {
        colorVertex = LastVertexSimpleDrawingBuffer;
        vertsStream.Write<ColoredVertex>(colorVertex);
      }

      int firstIntervalIndex = 0;
      int secondIntervalIndex = 0;
      // Starting the minimum at Double.MaxValue and the maximum at Double.MinValue lets the first
      // item of an interval set both; a NaN value is never chosen, because every comparison with
      // it is false.
      double minYValueInterval = Double.MaxValue;
      double maxYValueInterval = Double.MinValue;
      double value = 0.0;
      int downsamplingInterval = DownsamplingFactor;
      int firstIntervalValue = firstIndexSourceBuffer;
      // The bounds are inclusive: with factor 20 and start 100, the first interval is items 100 to
      // 119 and the next is 120 to 139.
      int secondIntervalValue = firstIndexSourceBuffer + downsamplingInterval - 1;

      // Example: 1000 slots give 500 intervals.
      int interval = signalBufferNoOfNewPoints / m_PointsPerInterval;

      for (int u = 0; u < interval; u++)
      {
        // determine min and max
        for (int i = firstIntervalValue; i <= secondIntervalValue; i++)
        {
          value = yBuffer[i];
          if (value < minYValueInterval)
          {
            minYValueInterval = value;
            firstIntervalIndex = i;
          }
          if (value > maxYValueInterval)
          {
            maxYValueInterval = value;
            secondIntervalIndex = i;
          }
        }

        // Extremes are emitted in sample order, so the line passes through them as the signal did.
        // In a constant interval both indices point at the first item, which yields two identical
        // vertices.
        if (firstIntervalIndex <= secondIntervalIndex)
        {
          // min first, then max
          colorVertex.X = (float)((xBuffer[firstIntervalIndex] - xAxisMin) * xFactor + xOffset);
          colorVertex.Y = (float)((yBuffer[firstIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
          colorVertex.Z = 0;
          colorVertex.Color = signalColor;
          vertsStream.Write<ColoredVertex>(colorVertex);

          colorVertex.X = (float)((xBuffer[secondIntervalIndex] - xAxisMin) * xFactor + xOffset);
          colorVertex.Y = (float)((yBuffer[secondIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
          colorVertex.Z = 0;
          colorVertex.Color = signalColor;
          vertsStream.Write<ColoredVertex>(colorVertex);
        }
        else
        {
          // max first, then min
          colorVertex.X = (float)((xBuffer[secondIntervalIndex] - xAxisMin) * xFactor + xOffset);
          colorVertex.Y = (float)((yBuffer[secondIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
          colorVertex.Z = 0;
          colorVertex.Color = signalColor;
          vertsStream.Write<ColoredVertex>(colorVertex);

          colorVertex.X = (float)((xBuffer[firstIntervalIndex] - xAxisMin) * xFactor + xOffset);
          colorVertex.Y = (float)((yBuffer[firstIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
          colorVertex.Z = 0;
          colorVertex.Color = signalColor;
          vertsStream.Write<ColoredVertex>(colorVertex);
        }

        // reset min and max
        minYValueInterval = Double.MaxValue;
        maxYValueInterval = Double.MinValue;

        // increment intervals
        firstIntervalValue = secondIntervalValue + 1;
        secondIntervalValue = firstIntervalValue + downsamplingInterval - 1;
      }

      // Only an update that reaches the ring's end keeps its last vertex for the next wrapped
      // write.
      if (signalBufferEndReached)
      {
        LastVertexSimpleDrawingBuffer = colorVertex;
      }
    }

    /// <summary>
    /// Walks every item from firstIndexSourceBuffer, wrapping at the source array length, and emits
    /// two vertices each time DownsamplingFactor items have been seen. A trailing partial interval
    /// emits nothing, and its items are not carried into the next call.
    /// </summary>
    private void UpdateThinLineVertexBuffer(DataStream vertsStream, double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems, bool writeZeroIndex, bool signalBufferEndReached)
    {
      ColoredVertex colorVertex = new ColoredVertex();

      int lenBuffers = xBuffer.Length;
      // The inclusive last index may lie past the array end until the wrap check below shifts it.
      int lastIndexSourceBuffer = firstIndexSourceBuffer + numberOfNewSourceBufferItems - 1;

      double xAxisMin = Signal.XAxis.MinValue;
      double xFactor = Signal.XAxis.XFactor;
      double xOffset = Signal.XAxis.XOffset;
      double yAxisMin = Signal.YAxis.MinValue;
      double yFactor = Signal.YAxis.YFactor;
      double yOffset = Signal.YAxis.YOffset;
      int signalColor = Signal.Color.ToArgb();


      if (writeZeroIndex)
      {
        colorVertex = LastVertexSimpleDrawingBuffer;
        vertsStream.Write<ColoredVertex>(colorVertex);
      }

      int downsamplingCount = 0;
      int firstIntervalIndex = 0;
      int secondIntervalIndex = 0;
      double minYValueInterval = Double.MaxValue;
      double maxYValueInterval = Double.MinValue;
      double value = 0.0;
      int downsamplingInterval = DownsamplingFactor;

      for (int i = firstIndexSourceBuffer; i <= lastIndexSourceBuffer; i++)
      {
        // Wrap example: with a 1000-item array, start 990 and 20 items, i runs from 990 to 999,
        // then becomes 0 and the bound 1009 becomes 9, so items 0 to 9 follow.
        if (i >= lenBuffers)
        {
          i -= lenBuffers;
          firstIndexSourceBuffer -= lenBuffers;
          lastIndexSourceBuffer -= lenBuffers;
        }

        // Counts the items of the current interval; when the count reaches downsamplingInterval,
        // the interval closes and its two vertices are written.
        downsamplingCount++;

        // get value
        value = yBuffer[i];

        // find min
        if (value < minYValueInterval)
        {
          minYValueInterval = value;
          firstIntervalIndex = i;
        }

        // find max
        if (value > maxYValueInterval)
        {
          maxYValueInterval = value;
          secondIntervalIndex = i;
        }

        // write two points (for min & max) to vertex buffer
        if (downsamplingCount >= downsamplingInterval)
        {
          // min -> max
          if (firstIntervalIndex <= secondIntervalIndex)
          {
            // Every vertex gets Z 0 and the signal's single colour as ARGB.
            colorVertex.X = (float)((xBuffer[firstIntervalIndex] - xAxisMin) * xFactor + xOffset);
            colorVertex.Y = (float)((yBuffer[firstIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
            colorVertex.Z = 0.0f;
            colorVertex.Color = signalColor;
            vertsStream.Write<ColoredVertex>(colorVertex);

            colorVertex.X = (float)((xBuffer[secondIntervalIndex] - xAxisMin) * xFactor + xOffset);
            colorVertex.Y = (float)((yBuffer[secondIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
            colorVertex.Z = 0.0f;
            colorVertex.Color = signalColor;
            vertsStream.Write<ColoredVertex>(colorVertex);
          }
          else // max -> min
          {
            colorVertex.X = (float)((xBuffer[secondIntervalIndex] - xAxisMin) * xFactor + xOffset);
            colorVertex.Y = (float)((yBuffer[secondIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
            colorVertex.Z = 0.0f;
            colorVertex.Color = signalColor;
            vertsStream.Write<ColoredVertex>(colorVertex);

            colorVertex.X = (float)((xBuffer[firstIntervalIndex] - xAxisMin) * xFactor + xOffset);
            colorVertex.Y = (float)((yBuffer[firstIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
            colorVertex.Z = 0.0f;
            colorVertex.Color = signalColor;
            vertsStream.Write<ColoredVertex>(colorVertex);
          }
          // Resetting the count and the extremes starts the next interval fresh, so no sample is
          // shared between intervals.
          downsamplingCount = 0;
          // reset min and max
          minYValueInterval = Double.MaxValue;
          maxYValueInterval = Double.MinValue;
        }
      }

      if (signalBufferEndReached)
      {
        LastVertexSimpleDrawingBuffer = colorVertex;
      }
    }

    /// <summary>
    /// Splits the source range into chunks of whole intervals, roughly one per processor, and fills
    /// a vertex array concurrently. It then copies the array to the stream on this thread, because
    /// each DataStream write advances a single stream position.
    /// </summary>
    private void UpdateSimpleVertexBufferP3(DataStream vertsStream, double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems, int signalBufferNoOfNewPoints, bool writeZeroIndex, bool signalBufferEndReached)
    {
      int lastIndexSourceBuffer = firstIndexSourceBuffer + numberOfNewSourceBufferItems - 1;
      int downsamplingInterval = DownsamplingFactor;

      // Each closed interval writes the two slots derived from its own sample index, so ranges
      // write into the array without a lock.
      ColoredVertex[] vertices = new ColoredVertex[signalBufferNoOfNewPoints];

      int noOfThreads = Environment.ProcessorCount;

      // Example: 10000 items on 8 processors give 1250, rounded down to whole intervals of 20 as
      // 1240. Fewer items than processors times the factor give 0, and Partitioner.Create rejects
      // a range size below 1 with ArgumentOutOfRangeException.
      int chunkSize = numberOfNewSourceBufferItems / noOfThreads;
      chunkSize = (chunkSize / downsamplingInterval) * downsamplingInterval;

      // Ranges start at 0, with lastIndexSourceBuffer as the exclusive end: [0, 1240), [1240,
      // 2480) and so on.
      OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, lastIndexSourceBuffer, chunkSize);

      // each range fills its own part of the vertex array
      Parallel.ForEach(rangePartitioner, (range, loopState) =>
      {
        UpdateSimpleVertexBufferP3Internal(vertices, xBuffer, yBuffer, zBuffer, color, range.Item1, range.Item2 - range.Item1 + 1, signalBufferNoOfNewPoints, writeZeroIndex, signalBufferEndReached);
      });

      // The copy runs after Parallel.ForEach has returned, so all ranges are complete, and it
      // writes the vertices in slot order.
      for (int i = 0; i < signalBufferNoOfNewPoints; i++)
      {
        vertsStream.Write<ColoredVertex>(vertices[i]);
      }
    }

    /// <summary>
    /// Closes an interval whenever the sample index is a multiple of DownsamplingFactor and writes
    /// the two vertices to slot i / factor * 2 and the slot after it; example: with factor 20, i =
    /// 40 fills slots 4 and 5.
    /// </summary>
    private void UpdateSimpleVertexBufferP3Internal(ColoredVertex[] vertices, double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems, int signalBufferNoOfNewPoints, bool writeZeroIndex, bool signalBufferEndReached)
    {
      int lastIndexSourceBuffer = firstIndexSourceBuffer + numberOfNewSourceBufferItems - 1;

      double xAxisMin = Signal.XAxis.MinValue;
      double xFactor = Signal.XAxis.XFactor;
      double xOffset = Signal.XAxis.XOffset;
      double yAxisMin = Signal.YAxis.MinValue;
      double yFactor = Signal.YAxis.YFactor;
      double yOffset = Signal.YAxis.YOffset;
      int signalColor = Signal.Color.ToArgb();

      int firstIntervalIndex = 0;
      int secondIntervalIndex = 0;
      int downsamplingCount = 0;
      double minYValueInterval = Double.MaxValue;
      double maxYValueInterval = Double.MinValue;
      double value = 0.0;
      int downsamplingInterval = DownsamplingFactor;
      int index = 0;

      for (int i = firstIndexSourceBuffer; i <= lastIndexSourceBuffer; i++)
      {
        downsamplingCount++;

        // get value
        value = yBuffer[i];

        // find min
        if (value < minYValueInterval)
        {
          minYValueInterval = value;
          firstIntervalIndex = i;
        }

        // find max
        if (value > maxYValueInterval)
        {
          maxYValueInterval = value;
          secondIntervalIndex = i;
        }

        // write two points (for min & max) to vertex buffer
        if (i % downsamplingInterval == 0)
        {
          index = i / downsamplingInterval * m_PointsPerInterval;


          // min -> max
          if (firstIntervalIndex <= secondIntervalIndex)
          {
            vertices[index].X = (float)((xBuffer[firstIntervalIndex] - xAxisMin) * xFactor + xOffset);
            vertices[index].Y = (float)((yBuffer[firstIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
            vertices[index].Z = 0.0f;
            vertices[index++].Color = signalColor;

            vertices[index].X = (float)((xBuffer[secondIntervalIndex] - xAxisMin) * xFactor + xOffset);
            vertices[index].Y = (float)((yBuffer[secondIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
            vertices[index].Z = 0.0f;
            vertices[index++].Color = signalColor;
          }
          else // max -> min
          {
            vertices[index].X = (float)((xBuffer[secondIntervalIndex] - xAxisMin) * xFactor + xOffset);
            vertices[index].Y = (float)((yBuffer[secondIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
            vertices[index].Z = 0.0f;
            vertices[index++].Color = signalColor;

            vertices[index].X = (float)((xBuffer[firstIntervalIndex] - xAxisMin) * xFactor + xOffset);
            vertices[index].Y = (float)((yBuffer[firstIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
            vertices[index].Z = 0.0f;
            vertices[index++].Color = signalColor;
          }
          downsamplingCount = 0;
          // reset min and max
          minYValueInterval = Double.MaxValue;
          maxYValueInterval = Double.MinValue;
        }
      }
    }

    /// <summary>
    /// Partitions from firstIndexSourceBuffer itself into ranges of whole intervals and computes
    /// slots relative to that start. Because of this, no interval straddles two ranges and each
    /// range writes only its own slots.
    /// </summary>
    private void UpdateSimpleVertexBufferP2(DataStream vertsStream, double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems, int signalBufferNoOfNewPoints, bool writeZeroIndex, bool signalBufferEndReached)
    {
      ColoredVertex colorVertex = new ColoredVertex();

      int lastIndexSourceBuffer = firstIndexSourceBuffer + numberOfNewSourceBufferItems - 1;

      double xAxisMin = Signal.XAxis.MinValue;
      double xFactor = Signal.XAxis.XFactor;
      double xOffset = Signal.XAxis.XOffset;
      double yAxisMin = Signal.YAxis.MinValue;
      double yFactor = Signal.YAxis.YFactor;
      double yOffset = Signal.YAxis.YOffset;
      int signalColor = Signal.Color.ToArgb();

      if (writeZeroIndex)
      {
        colorVertex = LastVertexSimpleDrawingBuffer;
        vertsStream.Write<ColoredVertex>(colorVertex);
      }

      int downsamplingInterval = DownsamplingFactor;

      // The range size is the item count divided by 8, regardless of the core count, in whole
      // intervals and at least one.
      int NoOfThreads = 8;

      ColoredVertex[] colorVertices = new ColoredVertex[signalBufferNoOfNewPoints];


      OrderablePartitioner<Tuple<int, int>> rangePartitioner;
      // The upper bound is exclusive, so it is one past lastIndexSourceBuffer.
      rangePartitioner = Partitioner.Create(firstIndexSourceBuffer, lastIndexSourceBuffer + 1, Math.Max(1, (lastIndexSourceBuffer - firstIndexSourceBuffer + 1) / NoOfThreads / downsamplingInterval) * downsamplingInterval);

      Parallel.ForEach(rangePartitioner, (range, loopState) =>
      {
        // The extremes and the counter are local to the lambda, so concurrent ranges share no
        // mutable state beyond their own slots of colorVertices.
        double localMinYValueInterval = Double.MaxValue;
        double localMaxYValueInterval = Double.MinValue;
        double localValue = 0.0;
        int localSignalBufferIndex = 0;
        int localIndex = 0;
        int firstIntervalIndex = 0;
        int secondIntervalIndex = 0;

        for (int i = range.Item1; i < range.Item2; i++)
        {
          localSignalBufferIndex++;

          // get value
          localValue = yBuffer[i];

          // find min
          if (localValue < localMinYValueInterval)
          {
            localMinYValueInterval = localValue;
            firstIntervalIndex = i;
          }

          // find max
          if (localValue > localMaxYValueInterval)
          {
            localMaxYValueInterval = localValue;
            secondIntervalIndex = i;
          }

          // write two points (for min & max) to vertex buffer
          if (localSignalBufferIndex == downsamplingInterval)
          {
            // The vertex slot comes from the sample's place after firstIndexSourceBuffer.
            localIndex = (i - firstIndexSourceBuffer) / downsamplingInterval * m_PointsPerInterval;

            // min -> max
            if (firstIntervalIndex <= secondIntervalIndex)
            {
              // Example: with start 100 and factor 20, the interval closing at i = 139 gives 39 /
              // 20 * 2 = 2, so slots 2 and 3 are filled. Z stays 0 from the new array's default.
              colorVertices[localIndex].X = (float)((xBuffer[firstIntervalIndex] - xAxisMin) * xFactor + xOffset);
              colorVertices[localIndex].Y = (float)((yBuffer[firstIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
              colorVertices[localIndex++].Color = signalColor;
              colorVertices[localIndex].X = (float)((xBuffer[secondIntervalIndex] - xAxisMin) * xFactor + xOffset);
              colorVertices[localIndex].Y = (float)((yBuffer[secondIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
              colorVertices[localIndex].Color = signalColor;
            }
            else // max -> min
            {
              colorVertices[localIndex].X = (float)((xBuffer[secondIntervalIndex] - xAxisMin) * xFactor + xOffset);
              colorVertices[localIndex].Y = (float)((yBuffer[secondIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
              colorVertices[localIndex++].Color = signalColor;
              colorVertices[localIndex].X = (float)((xBuffer[firstIntervalIndex] - xAxisMin) * xFactor + xOffset);
              colorVertices[localIndex].Y = (float)((yBuffer[firstIntervalIndex] + Signal.YConversionOffset - yAxisMin) * yFactor + yOffset);
              colorVertices[localIndex].Color = signalColor;
            }
            localSignalBufferIndex = 0;
            // reset min and max
            localMinYValueInterval = Double.MaxValue;
            localMaxYValueInterval = Double.MinValue;
          }
        }
      });

      // With writeZeroIndex the saved vertex was written before this loop, so the stream then
      // receives one vertex more than the array holds.
      for (int i = 0; i < signalBufferNoOfNewPoints; i++)
      {
        vertsStream.Write<ColoredVertex>(colorVertices[i]);
      }
    }
  }
}
