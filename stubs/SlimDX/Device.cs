// Stand-in for SlimDX's Direct3D 9 wrapper so the chart runs and is tested without Windows:
// the device keeps the state it is given and records what it is asked to draw; it draws no pixels.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
    public class Device : IDisposable
    {
        private PresentParameters m_PresentParameters;
        private Surface m_BackBuffer;
        private bool m_InScene;
        private bool m_IsLost;
        private int m_ResetCount;

        private readonly Dictionary<RenderState, object> m_RenderStates = new Dictionary<RenderState, object>();
        private readonly Dictionary<(int, TextureStage), int> m_TextureStageStates = new Dictionary<(int, TextureStage), int>();
        private readonly Dictionary<(int, SamplerState), TextureFilter> m_SamplerStates = new Dictionary<(int, SamplerState), TextureFilter>();
        private readonly Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        private readonly Dictionary<TransformState, Matrix> m_Transforms = new Dictionary<TransformState, Matrix>();
        private readonly Dictionary<int, Plane> m_ClipPlanes = new Dictionary<int, Plane>();
        private readonly Dictionary<int, Surface> m_RenderTargets = new Dictionary<int, Surface>();
        private VertexBuffer m_StreamBuffer;
        private int m_StreamOffset;
        private int m_StreamStride;

        private readonly List<DrawRecord> m_Draws = new List<DrawRecord>();
        private readonly List<StringRecord> m_Strings = new List<StringRecord>();
        private readonly List<ClearRecord> m_Clears = new List<ClearRecord>();
        private readonly List<PresentRecord> m_Presents = new List<PresentRecord>();
        private readonly List<StretchRecord> m_Stretches = new List<StretchRecord>();

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags,
            PresentParameters presentParameters)
        {
            // Only these two arguments are used here. SlimDX creates the device from the adapter,
            // device type, window handle and create flags as well.
            if (direct3D == null || presentParameters == null)
            {
                throw new ArgumentNullException(direct3D == null ? "direct3D" : "presentParameters");
            }
            CreateBuffers(presentParameters);
        }

        // Tests read these.
        public ReadOnlyCollection<DrawRecord> Draws => m_Draws.AsReadOnly();
        public ReadOnlyCollection<StringRecord> Strings => m_Strings.AsReadOnly();
        public ReadOnlyCollection<ClearRecord> Clears => m_Clears.AsReadOnly();
        public ReadOnlyCollection<PresentRecord> Presents => m_Presents.AsReadOnly();
        public ReadOnlyCollection<StretchRecord> Stretches => m_Stretches.AsReadOnly();
        public int ResetCount => m_ResetCount;

        public void ClearRecords()
        {
            m_Draws.Clear();
            m_Strings.Clear();
            m_Clears.Clear();
            m_Presents.Clear();
            m_Stretches.Clear();
        }

        // A test's call: the device is lost until Reset.
        public void LoseDevice()
        {
            m_IsLost = true;
        }

        // State.
        public VertexFormat VertexFormat { get; set; }

        public VertexDeclaration VertexDeclaration { get; set; }

        public Rectangle ScissorRect { get; set; }

        public Surface DepthStencilSurface { get; set; }

        public void SetRenderState<T>(RenderState state, T value) where T : struct
        {
            m_RenderStates[state] = value;
        }

        public T GetRenderState<T>(RenderState state) where T : struct
        {
            // Here a state that was never set gives default(T). In Direct3D every state has a
            // defined default, for example Lighting is on.
            object value;
            return m_RenderStates.TryGetValue(state, out value) ? (T)value : default(T);
        }

        public void SetTextureStageState(int stage, TextureStage type, int value)
        {
            m_TextureStageStates[(stage, type)] = value;
        }

        public int GetTextureStageState(int stage, TextureStage type)
        {
            int value;
            return m_TextureStageStates.TryGetValue((stage, type), out value) ? value : 0;
        }

        public void SetSamplerState(int sampler, SamplerState type, TextureFilter value)
        {
            m_SamplerStates[(sampler, type)] = value;
        }

        public TextureFilter GetSamplerState(int sampler, SamplerState type)
        {
            TextureFilter value;
            return m_SamplerStates.TryGetValue((sampler, type), out value) ? value : default(TextureFilter);
        }

        public void SetTexture(int stage, Texture texture)
        {
            m_Textures[stage] = texture;
        }

        public Texture GetTexture(int stage)
        {
            Texture texture;
            return m_Textures.TryGetValue(stage, out texture) ? texture : null;
        }

        // One stream, 0, as the chart uses.
        public void SetStreamSource(int stream, VertexBuffer vertexBuffer, int offsetInBytes, int stride)
        {
            if (stream != 0)
            {
                throw new InvalidOperationException("The stand-in keeps stream 0 only.");
            }
            m_StreamBuffer = vertexBuffer;
            m_StreamOffset = offsetInBytes;
            m_StreamStride = stride;
        }

        public void SetTransform(TransformState state, Matrix value)
        {
            m_Transforms[state] = value;
        }

        public Matrix GetTransform(TransformState state)
        {
            Matrix value;
            return m_Transforms.TryGetValue(state, out value) ? value : Matrix.Identity;
        }

        public void SetClipPlane(int index, Plane plane)
        {
            m_ClipPlanes[index] = plane;
        }

        public Plane GetClipPlane(int index)
        {
            Plane plane;
            return m_ClipPlanes.TryGetValue(index, out plane) ? plane : default(Plane);
        }

        public void SetRenderTarget(int index, Surface target)
        {
            m_RenderTargets[index] = target;
        }

        public Surface GetRenderTarget(int index)
        {
            Surface target;
            return m_RenderTargets.TryGetValue(index, out target) ? target : null;
        }

        public Surface GetBackBuffer(int swapChain, int backBuffer)
        {
            // Both indices are ignored and the one back buffer is returned. Direct3D returns the
            // buffer asked for and fails on an index out of range.
            return m_BackBuffer;
        }

        // Scene, clearing, presenting, resetting.
        public void BeginScene()
        {
            if (m_InScene)
            {
                throw new InvalidOperationException("BeginScene while a scene is open.");
            }
            m_InScene = true;
        }

        public void EndScene()
        {
            if (!m_InScene)
            {
                throw new InvalidOperationException("EndScene without an open scene.");
            }
            m_InScene = false;
        }

        public void Clear(ClearFlags clearFlags, Color color, float zdepth, int stencil, params Rectangle[] rectangles)
        {
            Rectangle[] copy = rectangles == null ? new Rectangle[0] : (Rectangle[])rectangles.Clone();
            m_Clears.Add(new ClearRecord(clearFlags, color.ToArgb(), copy, GetRenderTarget(0)));
        }

        public void Present()
        {
            RecordPresent(null, Rectangle.Empty, Rectangle.Empty);
        }

        public ResultCode TestCooperativeLevel()
        {
            // Here a lost device reports DeviceNotReset at once. Direct3D reports DeviceLost while
            // the device cannot yet be reset.
            return m_IsLost ? ResultCode.DeviceNotReset : ResultCode.Success;
        }

        // As Direct3D: the render states set so far are discarded and the device's own buffers are
        // made again from the new parameters.
        public void Reset(PresentParameters presentParameters)
        {
            if (presentParameters == null)
            {
                throw new ArgumentNullException("presentParameters");
            }
            m_IsLost = false;
            m_ResetCount++;
            // Only render states are dropped here. Transforms, textures, sampler and texture-stage
            // states, clip planes and the stream survive, whereas Direct3D's Reset returns all of
            // them to their defaults.
            m_RenderStates.Clear();
            CreateBuffers(presentParameters);
        }

        public void StretchRectangle(Surface source, Surface destination, TextureFilter filter)
        {
            m_Stretches.Add(new StretchRecord(source, Rectangle.Empty, destination, Rectangle.Empty, filter));
        }

        public void StretchRectangle(Surface source, Rectangle sourceRectangle, Surface destination, Rectangle destinationRectangle,
            TextureFilter filter)
        {
            m_Stretches.Add(new StretchRecord(source, sourceRectangle, destination, destinationRectangle, filter));
        }

        // Drawing.
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            CheckScene();
            if (m_StreamBuffer == null)
            {
                throw new InvalidOperationException("DrawPrimitives without a stream source.");
            }
            int count = VertexCount(primitiveType, primitiveCount);
            int start = m_StreamOffset + startVertex * m_StreamStride;
            byte[] bytes = m_StreamBuffer.CopyBytes(start, count * m_StreamStride);
            AddDraw(primitiveType, startVertex, primitiveCount, bytes, m_StreamStride);
        }

        // As Direct3D, stream 0 is unset afterwards.
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] data) where T : struct
        {
            CheckScene();
            int count = VertexCount(primitiveType, primitiveCount);
            if (data == null || data.Length < count)
            {
                throw new InvalidOperationException("DrawUserPrimitives past the end of the vertex array.");
            }
            int stride = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[count * stride];
            for (int i = 0; i < count; i++)
            {
                Buffer.BlockCopy(StructBytes.FromValue(data[i]), 0, bytes, i * stride, stride);
            }
            AddDraw(primitiveType, 0, primitiveCount, bytes, stride);
            m_StreamBuffer = null;
        }

        /// <summary>
        /// Nothing is released here, whereas SlimDX's Device.Dispose releases the Direct3D device.
        /// </summary>
        public void Dispose()
        {
        }

        internal void CheckScene()
        {
            if (!m_InScene)
            {
                throw new InvalidOperationException("Drawing outside BeginScene/EndScene.");
            }
        }

        internal void AddString(Font font, string text, Rectangle rectangle, DrawTextFormat format, int color)
        {
            m_Strings.Add(new StringRecord(text, rectangle, format, color, font, GetTransform(TransformState.World)));
        }

        internal void RecordPresent(SwapChain swapChain, Rectangle sourceRectangle, Rectangle destinationRectangle)
        {
            if (m_IsLost)
            {
                throw new Direct3D9Exception(ResultCode.DeviceLost);
            }
            m_Presents.Add(new PresentRecord(swapChain, sourceRectangle, destinationRectangle));
        }

        private void CreateBuffers(PresentParameters presentParameters)
        {
            m_PresentParameters = presentParameters.Clone();
            m_BackBuffer = new Surface(m_PresentParameters.BackBufferWidth, m_PresentParameters.BackBufferHeight);
            m_RenderTargets.Clear();
            m_RenderTargets[0] = m_BackBuffer;
            DepthStencilSurface = m_PresentParameters.EnableAutoDepthStencil
                ? new Surface(m_PresentParameters.BackBufferWidth, m_PresentParameters.BackBufferHeight)
                : null;
        }

        private void AddDraw(PrimitiveType primitiveType, int startVertex, int primitiveCount, byte[] bytes, int stride)
        {
            m_Draws.Add(new DrawRecord(primitiveType, startVertex, primitiveCount, bytes, stride, GetTexture(0),
                GetTransform(TransformState.World), VertexFormat, VertexDeclaration, new Dictionary<RenderState, object>(m_RenderStates)));
        }

        private static int VertexCount(PrimitiveType primitiveType, int primitiveCount)
        {
            if (primitiveCount < 0)
            {
                throw new InvalidOperationException("Negative primitive count.");
            }
            switch (primitiveType)
            {
                case PrimitiveType.LineList:
                    return 2 * primitiveCount;
                case PrimitiveType.LineStrip:
                    return primitiveCount + 1;
                case PrimitiveType.TriangleList:
                    return 3 * primitiveCount;
                case PrimitiveType.TriangleStrip:
                    return primitiveCount + 2;
                default:
                    return primitiveCount;
            }
        }
    }

    public class DrawRecord
    {
        private readonly byte[] m_VertexBytes;
        private readonly Dictionary<RenderState, object> m_RenderStates;

        internal DrawRecord(PrimitiveType primitiveType, int startVertex, int primitiveCount, byte[] vertexBytes, int stride,
            Texture texture, Matrix world, VertexFormat vertexFormat, VertexDeclaration vertexDeclaration,
            Dictionary<RenderState, object> renderStates)
        {
            m_RenderStates = renderStates;
            PrimitiveType = primitiveType;
            StartVertex = startVertex;
            PrimitiveCount = primitiveCount;
            m_VertexBytes = vertexBytes;
            Stride = stride;
            Texture = texture;
            World = world;
            VertexFormat = vertexFormat;
            VertexDeclaration = vertexDeclaration;
        }

        public PrimitiveType PrimitiveType { get; }
        public int StartVertex { get; }
        public int PrimitiveCount { get; }
        public int Stride { get; }
        public Texture Texture { get; }
        public Matrix World { get; }
        public VertexFormat VertexFormat { get; }
        public VertexDeclaration VertexDeclaration { get; }

        public byte[] VertexBytes => (byte[])m_VertexBytes.Clone();

        // A render state as it was set when the draw was made.
        public T GetRenderState<T>(RenderState state) where T : struct
        {
            object value;
            return m_RenderStates.TryGetValue(state, out value) ? (T)value : default(T);
        }

        // The vertices drawn, each read from the start of its stride.
        public T[] Vertices<T>() where T : struct
        {
            if (Marshal.SizeOf(typeof(T)) > Stride)
            {
                throw new InvalidOperationException("The vertex type is larger than the stride drawn.");
            }
            T[] vertices = new T[Stride == 0 ? 0 : m_VertexBytes.Length / Stride];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = StructBytes.ToValue<T>(m_VertexBytes, i * Stride);
            }
            return vertices;
        }
    }

    public class StringRecord
    {
        internal StringRecord(string text, Rectangle rectangle, DrawTextFormat format, int color, Font font, Matrix world)
        {
            Text = text;
            Rectangle = rectangle;
            Format = format;
            Color = color;
            Font = font;
            World = world;
        }

        public string Text { get; }
        public Rectangle Rectangle { get; }
        public DrawTextFormat Format { get; }
        public int Color { get; }
        public Font Font { get; }
        public Matrix World { get; }
    }

    public class ClearRecord
    {
        private readonly Rectangle[] m_Rectangles;

        internal ClearRecord(ClearFlags flags, int color, Rectangle[] rectangles, Surface renderTarget)
        {
            Flags = flags;
            Color = color;
            m_Rectangles = rectangles;
            RenderTarget = renderTarget;
        }

        public ClearFlags Flags { get; }
        public int Color { get; }
        public Surface RenderTarget { get; }

        // Empty when the whole target was cleared.
        public ReadOnlyCollection<Rectangle> Rectangles => Array.AsReadOnly(m_Rectangles);
    }

    public class PresentRecord
    {
        internal PresentRecord(SwapChain swapChain, Rectangle sourceRectangle, Rectangle destinationRectangle)
        {
            SwapChain = swapChain;
            SourceRectangle = sourceRectangle;
            DestinationRectangle = destinationRectangle;
        }

        // Null for the device's own Present.
        public SwapChain SwapChain { get; }

        // Rectangle.Empty when the whole buffer was presented.
        public Rectangle SourceRectangle { get; }
        public Rectangle DestinationRectangle { get; }
    }

    public class StretchRecord
    {
        internal StretchRecord(Surface source, Rectangle sourceRectangle, Surface destination, Rectangle destinationRectangle,
            TextureFilter filter)
        {
            Source = source;
            SourceRectangle = sourceRectangle;
            Destination = destination;
            DestinationRectangle = destinationRectangle;
            Filter = filter;
        }

        public Surface Source { get; }
        public Rectangle SourceRectangle { get; }
        public Surface Destination { get; }
        public Rectangle DestinationRectangle { get; }
        public TextureFilter Filter { get; }
    }
}
