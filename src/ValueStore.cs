/*
 * Generates chart test data as parallel arrays of X, Y, Z and color samples, each BufferSize long,
 * holding a sine curve over the configured X and Y ranges. InitializeBuffer allocates and fills
 * the arrays. RefreshData then recomputes X and Y in place with a phase that moves further on each
 * call, so InitializeBuffer must have run first with the current BufferSize. Listeners learn of
 * changes from the range setters and RefreshData through ValueStoreChanged.
 */
using System;

using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Calculated values of the equation are saved here.
    /// </summary>
    public class ValueStore
    {
        #region Variables

        /// <summary>
        /// Changing this through BufferSize does not reallocate anything; the arrays keep their old
        /// length until InitializeBuffer runs again.
        /// </summary>
        private int m_BufferSize = 10000;

        /// <summary>
        /// X spans MinX up to just below MaxX. Y swings between MinY and MaxY before any random
        /// scaling.
        /// </summary>
        private int m_MaxX = 10;
        private int m_MinX = 0;
        private int m_MaxY = 10;
        private int m_MinY = 0;
        private bool m_UseRandomValues = false;        

        // buffer for function values
        private double[] m_DataBufferX;
        private double[] m_DataBufferY;
        // buffer for third value
        private double[] m_DataBufferZ;
        private int[] m_DataBufferColor;
        /// <summary>
        /// Phase shift in radians added inside the sine by RefreshData; InitializeBuffer resets it
        /// to zero, so the curve restarts at phase 0.
        /// </summary>
        private double m_TimeOffset = 0;

        #endregion

        public event ValueStoreChangedDelegate ValueStoreChanged;

        #region Properties

        public bool UseRandomValues
        {
            get { return m_UseRandomValues; }
            set { m_UseRandomValues = value; }
        }


        /// <summary>
        /// Each range setter acts only on a real change: it refills the buffers, which also resets
        /// the phase, then raises ValueStoreChanged with false.
        /// </summary>
        public int MaxX  
        { 
            get { return m_MaxX; }
            set
            {
                if (m_MaxX != value)
                {
                    m_MaxX = value; 

                    InitializeBuffer();

                    if (ValueStoreChanged != null)
                        ValueStoreChanged(false);
                }
            }
        }
        public int MinX
        {
            get { return m_MinX; }
            set
            {
                if (m_MinX != value)
                {
                    m_MinX = value; 

                    InitializeBuffer();

                    if (ValueStoreChanged != null)
                        ValueStoreChanged(false);
                }
            }
        }
        public int MinY
        {
            get { return m_MinY; }
            set
            {
                if (m_MinY != value)
                {
                    m_MinY = value;

                    InitializeBuffer();

                    if (ValueStoreChanged != null)
                        ValueStoreChanged(false);
                }
            }
        }
        public int MaxY
        {
            get { return m_MaxY; }
            set
            {
                if (m_MaxY != value)
                {
                    m_MaxY = value;

                    InitializeBuffer();

                    if (ValueStoreChanged != null)
                        ValueStoreChanged(false);
                }
            }
        }

        [Browsable(false)]
        public double[] DataBufferX
        {
            get { return m_DataBufferX; }
        }
        [Browsable(false)]
        public double[] DataBufferY
        {
            get { return m_DataBufferY; }
        }
        [Browsable(false)]
        public double[] DataBufferZ
        {
            get { return m_DataBufferZ; }
        }
        [Browsable(false)]
        public int[] DataBufferColor
        {
            get { return m_DataBufferColor; }
        }

        public int BufferSize
        {
            get { return m_BufferSize; }
            set { m_BufferSize = value; }
        }


        #endregion

        #region init member functions

        public void InitializeBuffer()
        {
            m_TimeOffset = 0;

            int n = m_BufferSize;

            // create values for buffer
            m_DataBufferX = new double[n];
            m_DataBufferY = new double[n];
            m_DataBufferZ = new double[n];
            m_DataBufferColor = new int[n];

            // create random numbers array
            Random r = new Random();

            // calc function values
            double randomValue = 1;
            int maxMin = m_MaxY - m_MinY;

            for (int i = 0; i < n; i++)
            {
                if (m_UseRandomValues)
                    randomValue = r.NextDouble();

                // With the defaults n = 10000, MinX = 0 and MaxX = 10, i = 5000 gives 5.0, and the
                // last sample, i = 9999, gives 9.999.
                m_DataBufferX[i] = (double)i * (m_MaxX - m_MinX) / n + m_MinX;
                // Draws five full sine periods across the buffer, with amplitude half the Y span
                // around its midpoint. With MinY = 0, MaxY = 10 and i = 500 the sine is 1, so Y is
                // 5 + 5 = 10. The random factor in [0, 1) scales the whole value, not just the
                // swing.
                m_DataBufferY[i] = ((Math.Sin((double)i / n * 2 * Math.PI * 5) * maxMin / 2) + ((maxMin / 2.0) + m_MinY)) * (randomValue);
                // Colors are written only here; RefreshData leaves them as they are.
                m_DataBufferColor[i] = Color.White.ToArgb();
            }
        }

        #endregion

        // called on each TimerEvent
        public void RefreshData()
        {
            int n = m_BufferSize;

            Random r = new Random();

            double randomValue = 1;
            int maxMin = m_MaxY - m_MinY;

            // The phase shifts once per call, alike for every sample: with 10000 samples one
            // refresh moves it by 0.5 rad.
            m_TimeOffset -= 0.00005 * n;

            // create values for buffer
            for (int i = 0; i < n; i++)
            {
                if (m_UseRandomValues)
                    randomValue = r.NextDouble();

                m_DataBufferX[i] = (double)i * (m_MaxX - m_MinX) / n + m_MinX;
                m_DataBufferY[i] = (((Math.Sin((double)i / n * 2 * Math.PI * 5 + m_TimeOffset) * maxMin / 2) + ((maxMin / 2.0) + m_MinY)) * (randomValue));
            }

            // Raised on every refresh, unlike the range setters, which raise it only when a value
            // actually changes.
            if (ValueStoreChanged != null)
                ValueStoreChanged(false);
        }
    }

    #region delegates

    public delegate void ValueStoreChangedDelegate(bool forceUpdate);

    #endregion
}
