using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Base of the signal drawings: keeps the drawing ring the items shown are written into. Data
    /// slots run from 1 to BufferSizeSignal; slot 0 takes the joint to the ring's end after a wrap.
    /// </summary>
    public abstract class SignalDrawing : Drawing
    {
        private int m_BufferSizeSignal;
        private int m_FirstIndexDrawingBuffer = 1;
        private int m_FirstNewIndexDrawingBuffer = 1;
        private int m_LastIndexDrawingBuffer = -1;
        private int[] m_MappingBuffer;
        private int m_PreviousItemOffset;
        private bool m_BufferOverrunOccured;
        private SignalUpdateMode m_LastValueChangedReason;
        private bool m_IsInvalid;
        private int m_DownsamplingFactor = 1;
        private bool m_SaveResourcesMode;

        protected SignalDrawing(ChartSignal signal)
            : base(signal)
        {
        }

        public ChartSignal Signal
        {
            get { return (ChartSignal)BaseElement; }
        }

        /// <summary>
        /// Number of data slots of the ring.
        /// </summary>
        protected int BufferSizeSignal
        {
            get { return m_BufferSizeSignal; }
            set { m_BufferSizeSignal = value; }
        }

        /// <summary>
        /// The oldest slot shown.
        /// </summary>
        protected int FirstIndexDrawingBuffer
        {
            get { return m_FirstIndexDrawingBuffer; }
            set { m_FirstIndexDrawingBuffer = value; }
        }

        /// <summary>
        /// The first slot of the last update.
        /// </summary>
        protected int FirstNewIndexDrawingBuffer
        {
            get { return m_FirstNewIndexDrawingBuffer; }
            set { m_FirstNewIndexDrawingBuffer = value; }
        }

        /// <summary>
        /// The newest slot shown; -1 while the ring is empty.
        /// </summary>
        protected int LastIndexDrawingBuffer
        {
            get { return m_LastIndexDrawingBuffer; }
            set { m_LastIndexDrawingBuffer = value; }
        }

        /// <summary>
        /// The source index written into each slot.
        /// </summary>
        protected int[] MappingBuffer
        {
            get { return m_MappingBuffer; }
            set { m_MappingBuffer = value; }
        }

        /// <summary>
        /// How many items of the previous update an update rewrites (0 after a reset, then 1).
        /// </summary>
        protected int PreviousItemOffset
        {
            get { return m_PreviousItemOffset; }
            set { m_PreviousItemOffset = value; }
        }

        protected bool BufferOverrunOccured
        {
            get { return m_BufferOverrunOccured; }
            set { m_BufferOverrunOccured = value; }
        }

        protected SignalUpdateMode LastValueChangedReason
        {
            get { return m_LastValueChangedReason; }
        }

        /// <summary>
        /// True from new data until the signal was drawn.
        /// </summary>
        public bool IsInvalid
        {
            get { return m_IsInvalid; }
            set { m_IsInvalid = value; }
        }

        /// <summary>
        /// Source items per interval of a downsampling drawing.
        /// </summary>
        protected int DownsamplingFactor
        {
            get { return m_DownsamplingFactor; }
            set { m_DownsamplingFactor = value; }
        }

        protected bool SaveResourcesMode
        {
            get { return m_SaveResourcesMode; }
        }

        /// <summary>
        /// Sets DownsamplingFactor for numberOfItems items shown anew; a downsampling drawing
        /// overrides it.
        /// </summary>
        protected virtual void UpdateDownsamplingFactor(int numberOfItems)
        {
        }

        /// <summary>
        /// The slots that numberOfItems source items take in the ring.
        /// </summary>
        protected virtual int DrawingBufferSlots(int numberOfItems)
        {
            return numberOfItems;
        }

        /// <summary>
        /// Shows numberOfItems items of the source arrays from firstIndexSource on, replacing what
        /// was shown: the ring is resized to them and written from slot 1.
        /// </summary>
        public SetDataResult ShowItems(double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color,
            int firstIndexSource, int numberOfItems, SignalUpdateMode updateMode)
        {
            UpdateDownsamplingFactor(numberOfItems);
            int slots = DrawingBufferSlots(numberOfItems);
            ResizeDrawingBuffer(slots);
            m_FirstIndexDrawingBuffer = 1;
            m_FirstNewIndexDrawingBuffer = 1;
            m_LastIndexDrawingBuffer = slots > 0 ? slots : -1;
            m_BufferOverrunOccured = false;
            m_PreviousItemOffset = 0;
            return Update(xBuffer, yBuffer, zBuffer, color, firstIndexSource, numberOfItems, 1, false, updateMode);
        }

        /// <summary>
        /// Writes numberOfItems items that follow the last ones shown (the source arrays being a
        /// ring) after the newest slot, wrapping to the ring's start past its end.
        /// </summary>
        public SetDataResult AppendItems(double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color,
            int firstIndexSource, int numberOfItems)
        {
            SignalUpdateMode updateMode = SignalUpdateMode.AppendData;
            if (m_LastIndexDrawingBuffer < 0)
            {
                // An empty ring takes the length of the arrays, which are the ring; all it then
                // shows is new, so it is drawn whole.
                ResizeDrawingBuffer(DrawingBufferSlots(xBuffer.Length));
                m_LastIndexDrawingBuffer = 0;
                updateMode = SignalUpdateMode.NewData;
            }
            int slots = DrawingBufferSlots(numberOfItems);
            int firstIndexSignal = m_LastIndexDrawingBuffer + 1;
            bool overrun = m_LastIndexDrawingBuffer + slots > m_BufferSizeSignal;
            m_LastIndexDrawingBuffer += slots;
            if (overrun)
            {
                m_BufferOverrunOccured = true;
                m_LastIndexDrawingBuffer -= m_BufferSizeSignal;
                if (firstIndexSignal > m_BufferSizeSignal)
                {
                    firstIndexSignal = 1;
                }
            }
            if (m_BufferOverrunOccured)
            {
                m_FirstIndexDrawingBuffer = m_LastIndexDrawingBuffer % m_BufferSizeSignal + 1;
            }
            m_FirstNewIndexDrawingBuffer = firstIndexSignal;
            return Update(xBuffer, yBuffer, zBuffer, color, firstIndexSource, numberOfItems, firstIndexSignal, overrun, updateMode);
        }

        private SetDataResult Update(double[] xBuffer, double[] yBuffer, double[] zBuffer, int[] color, int firstIndexSource,
            int numberOfItems, int firstIndexSignal, bool overrun, SignalUpdateMode updateMode)
        {
            m_LastValueChangedReason = updateMode;
            m_IsInvalid = true;
            return UpdateDrawingBuffer(xBuffer, yBuffer, zBuffer, color, firstIndexSource, numberOfItems, firstIndexSignal,
                overrun, m_LastIndexDrawingBuffer == m_BufferSizeSignal, Signal.CheckExtremeValues);
        }

        /// <summary>
        /// Makes the ring newSize slots large.
        /// </summary>
        protected abstract void ResizeDrawingBuffer(int newSize);

        /// <summary>
        /// Writes source items into the ring from slot firstIndexSignalBuffer on; with
        /// currentStepBufferOverrun the write runs past the ring's end and goes on at slot 1 after
        /// the joint at slot 0.
        /// </summary>
        protected abstract SetDataResult UpdateDrawingBuffer(double[] xBuffer, double[] yBuffer, double[] zBuffer,
            int[] color, int firstIndexSourceBuffer, int numberOfNewSourceBufferItems,
            int firstIndexSignalBuffer, bool currentStepBufferOverrun,
            bool signalBufferEndReached, bool checkDataRange);

        public virtual void CreatePointResources(SignalPointStyle pointStyle, int size)
        {
        }

        public virtual void CheckLineResources()
        {
        }

        public override void SaveResources()
        {
            m_SaveResourcesMode = true;
        }

        public override void RestoreResources()
        {
            m_SaveResourcesMode = false;
        }
    }
}
