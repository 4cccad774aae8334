// Stand-in for SlimDX's Direct3D 9 wrapper so the chart runs and is tested without Windows:
// the resources a device makes, holding real sizes and contents but no pixels.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
    public class VertexBuffer : IDisposable
    {
        private readonly byte[] m_Bytes;
        private DataStream m_LockedStream;
        private bool m_IsDisposed;

        /// <summary>
        /// The device, usage, vertex format and pool are ignored: the buffer is just a zeroed byte
        /// array of the given size, so a Dynamic or WriteOnly buffer acts like any other.
        /// </summary>
        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
        {
            if (sizeInBytes <= 0)
            {
                throw new InvalidOperationException("A vertex buffer needs a positive size.");
            }
            m_Bytes = new byte[sizeInBytes];
        }

        public bool IsDisposed => m_IsDisposed;

        // A size of 0 locks from the offset to the end.
        public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
        {
            CheckNotDisposed();
            if (m_LockedStream != null)
            {
                throw new InvalidOperationException("The vertex buffer is already locked.");
            }
            int size = sizeToLock == 0 ? m_Bytes.Length - offsetToLock : sizeToLock;
            if (offsetToLock < 0 || size < 0 || (long)offsetToLock + size > m_Bytes.Length)
            {
                throw new InvalidOperationException("The locked range lies outside the vertex buffer.");
            }
            // The flags are ignored: with Discard a real buffer may hand out fresh memory, but
            // this stream always writes into the same array, so earlier contents stay visible.
            m_LockedStream = new DataStream(m_Bytes, offsetToLock, size);
            return m_LockedStream;
        }

        public void Unlock()
        {
            CheckNotDisposed();
            if (m_LockedStream == null)
            {
                throw new InvalidOperationException("Unlock of a vertex buffer that is not locked.");
            }
            m_LockedStream.Close();
            m_LockedStream = null;
        }

        public void Dispose()
        {
            m_IsDisposed = true;
        }

        internal byte[] CopyBytes(int start, int count)
        {
            CheckNotDisposed();
            if (start < 0 || count < 0 || (long)start + count > m_Bytes.Length)
            {
                throw new InvalidOperationException("Drawing past the end of the vertex buffer.");
            }
            byte[] bytes = new byte[count];
            Buffer.BlockCopy(m_Bytes, start, bytes, 0, count);
            return bytes;
        }

        private void CheckNotDisposed()
        {
            if (m_IsDisposed)
            {
                throw new ObjectDisposedException("VertexBuffer");
            }
        }
    }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    public class Surface : IDisposable
    {
        private readonly SurfaceDescription m_Description;
        private bool m_IsDisposed;

        internal Surface(int width, int height)
        {
            m_Description.Width = width;
            m_Description.Height = height;
        }

        /// <summary>
        /// Format, multisampling and the discard flag are ignored; the surface keeps only its width
        /// and height.
        /// </summary>
        public static Surface CreateDepthStencil(Device device, int width, int height, Format format,
            MultisampleType multisampleType, int multisampleQuality, bool discard)
        {
            return new Surface(width, height);
        }

        /// <summary>
        /// Likewise only the size is kept; format, multisampling and lockable have no effect.
        /// </summary>
        public static Surface CreateRenderTarget(Device device, int width, int height, Format format,
            MultisampleType multisampleType, int multisampleQuality, bool lockable)
        {
            return new Surface(width, height);
        }

        public SurfaceDescription Description => m_Description;
        public bool IsDisposed => m_IsDisposed;

        public void Dispose()
        {
            m_IsDisposed = true;
        }
    }

    // The image is decoded only to know its size.
    public class Texture : IDisposable
    {
        private readonly int m_Width;
        private readonly int m_Height;
        private bool m_IsDisposed;

        private Texture(Bitmap bitmap)
        {
            m_Width = bitmap.Width;
            m_Height = bitmap.Height;
        }

        public static Texture FromStream(Device device, Stream stream, Usage usage, Pool pool)
        {
            using (Bitmap bitmap = new Bitmap(stream))
            {
                return new Texture(bitmap);
            }
        }

        public static Texture FromFile(Device device, string fileName)
        {
            using (Bitmap bitmap = new Bitmap(fileName))
            {
                return new Texture(bitmap);
            }
        }

        public object Tag { get; set; }

        public bool IsDisposed => m_IsDisposed;

        /// <summary>
        /// The level is not checked against a mip count, so any level gives a surface of at least 1
        /// by 1, and each call makes a new Surface object.
        /// </summary>
        public Surface GetSurfaceLevel(int level)
        {
            return new Surface(Math.Max(1, m_Width >> level), Math.Max(1, m_Height >> level));
        }

        public void Dispose()
        {
            m_IsDisposed = true;
        }
    }

    public class SwapChain : IDisposable
    {
        private readonly Device m_Device;
        private readonly PresentParameters m_PresentParameters;
        private readonly Surface m_BackBuffer;
        private bool m_IsDisposed;

        public SwapChain(Device device, PresentParameters presentParameters)
        {
            m_Device = device;
            m_PresentParameters = presentParameters.Clone();
            m_BackBuffer = new Surface(presentParameters.BackBufferWidth, presentParameters.BackBufferHeight);
        }

        public PresentParameters PresentParameters => m_PresentParameters;
        public bool IsDisposed => m_IsDisposed;

        /// <summary>
        /// The index is ignored: every index gives the one surface sized from the present
        /// parameters.
        /// </summary>
        public Surface GetBackBuffer(int index)
        {
            return m_BackBuffer;
        }

        public void Present(int flags)
        {
            Present(flags, Rectangle.Empty, Rectangle.Empty, IntPtr.Zero);
        }

        /// <summary>
        /// Nothing is shown: the flags and window override are ignored, and the call only records
        /// the source and destination rectangles on the device.
        /// </summary>
        public void Present(int flags, Rectangle sourceRectangle, Rectangle destinationRectangle, IntPtr windowOverride)
        {
            if (m_IsDisposed)
            {
                throw new ObjectDisposedException("SwapChain");
            }
            m_Device.RecordPresent(this, sourceRectangle, destinationRectangle);
        }

        public void Dispose()
        {
            m_IsDisposed = true;
        }
    }

    public struct VertexElement
    {
        public static readonly VertexElement VertexDeclarationEnd =
            new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);

        public readonly short Stream;
        public readonly short Offset;
        public readonly DeclarationType Type;
        public readonly DeclarationMethod Method;
        public readonly DeclarationUsage Usage;
        public readonly byte UsageIndex;

        public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage,
            byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            Type = type;
            Method = method;
            Usage = usage;
            UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration : IDisposable
    {
        private readonly VertexElement[] m_Elements;
        private bool m_IsDisposed;

        public VertexDeclaration(Device device, VertexElement[] elements)
        {
            m_Elements = (VertexElement[])elements.Clone();
        }

        public ReadOnlyCollection<VertexElement> Elements => Array.AsReadOnly(m_Elements);
        public bool IsDisposed => m_IsDisposed;

        public void Dispose()
        {
            m_IsDisposed = true;
        }
    }

    public class Sprite : IDisposable
    {
        private bool m_IsBegun;
        private bool m_IsDisposed;

        /// <summary>
        /// The device is ignored, and Begin ignores its flags, so no render state is saved, set or
        /// restored as a real sprite does.
        /// </summary>
        public Sprite(Device device)
        {
        }

        public bool IsDisposed => m_IsDisposed;

        internal bool IsBegun
        {
            get { return m_IsBegun; }
        }

        public void Begin(SpriteFlags flags)
        {
            if (m_IsBegun)
            {
                throw new InvalidOperationException("Sprite.Begin while the sprite is begun.");
            }
            m_IsBegun = true;
        }

        public void End()
        {
            if (!m_IsBegun)
            {
                throw new InvalidOperationException("Sprite.End without Begin.");
            }
            m_IsBegun = false;
        }

        public void Dispose()
        {
            m_IsDisposed = true;
        }
    }

    public struct FontDescription
    {
        public int Height { get; internal set; }
        public int Width { get; internal set; }
        public int Weight { get; internal set; }
        public int MipLevels { get; internal set; }
        public bool Italic { get; internal set; }
        public int CharSet { get; internal set; }
        public Precision Precision { get; internal set; }
        public FontQuality Quality { get; internal set; }
        public int PitchAndFamily { get; internal set; }
        public string FaceName { get; internal set; }
    }

    public class Font : IDisposable
    {
        private readonly Device m_Device;
        private readonly FontDescription m_Description;
        private readonly List<string> m_PreloadedTexts = new List<string>();
        private bool m_IsDisposed;

        public Font(Device device, System.Drawing.Font font)
            : this(device, font.Height, 0, font.Bold ? 700 : 400, 1, font.Italic, 1, Precision.Default, FontQuality.Default, 0, font.Name)
        {
        }

        public Font(Device device, int height, int width, int weight, int mipLevels, bool italic, int characterSet,
            Precision precision, FontQuality quality, int pitchAndFamily, string faceName)
        {
            m_Device = device;
            FontDescription description = new FontDescription();
            description.Height = height;
            description.Width = width;
            description.Weight = weight;
            description.MipLevels = mipLevels;
            description.Italic = italic;
            description.CharSet = characterSet;
            description.Precision = precision;
            description.Quality = quality;
            description.PitchAndFamily = pitchAndFamily;
            description.FaceName = faceName;
            m_Description = description;
        }

        public FontDescription Description => m_Description;

        public object Tag { get; set; }

        public bool IsDisposed => m_IsDisposed;
        public ReadOnlyCollection<string> PreloadedTexts => m_PreloadedTexts.AsReadOnly();

        /// <summary>
        /// Empty here: nothing is loaded, whereas the real font renders these glyphs into its
        /// textures ahead of drawing.
        /// </summary>
        public void PreloadCharacters(int first, int last)
        {
        }

        /// <summary>
        /// Keeps each text in order, duplicates included, for PreloadedTexts to show; no glyphs are
        /// made.
        /// </summary>
        public void PreloadText(string text)
        {
            m_PreloadedTexts.Add(text);
        }

        // Records the string on the device; returns the line height.
        public int DrawString(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color4 color)
        {
            if (m_IsDisposed)
            {
                throw new ObjectDisposedException("Font");
            }
            if (sprite != null && !sprite.IsBegun)
            {
                throw new InvalidOperationException("DrawString with a sprite that is not begun.");
            }
            m_Device.CheckScene();
            m_Device.AddString(this, text, rect, format, color.ToArgb());
            // Always the font's height, while the real call returns the height of the drawn text,
            // which grows with each wrapped line and is 0 on failure.
            return m_Description.Height;
        }

        public void Dispose()
        {
            m_IsDisposed = true;
        }
    }

    // A window on a byte range of an array: structs are written and read as their bytes, and
    // nothing runs past the range or goes on after the owner closed it (a vertex buffer's Unlock).
    public class DataStream
    {
        private readonly byte[] m_Array;
        private readonly int m_Start;
        private readonly int m_Length;
        private long m_Position;
        private bool m_Closed;

        public DataStream(byte[] array, int start, int length)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (start < 0 || length < 0 || start + length > array.Length)
            {
                throw new InvalidOperationException("The range lies outside the array.");
            }
            m_Array = array;
            m_Start = start;
            m_Length = length;
        }

        public long Position
        {
            get { return m_Position; }
            set
            {
                if (value < 0 || value > m_Length)
                {
                    throw new InvalidOperationException("The position lies outside the locked range.");
                }
                m_Position = value;
            }
        }

        public void Write<T>(T value) where T : struct
        {
            byte[] bytes = StructBytes.FromValue(value);
            CheckRange(bytes.Length);
            Buffer.BlockCopy(bytes, 0, m_Array, m_Start + (int)m_Position, bytes.Length);
            m_Position += bytes.Length;
        }

        public T Read<T>() where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            CheckRange(size);
            T value = StructBytes.ToValue<T>(m_Array, m_Start + (int)m_Position);
            m_Position += size;
            return value;
        }

        internal void Close()
        {
            m_Closed = true;
        }

        private void CheckRange(int size)
        {
            if (m_Closed)
            {
                throw new InvalidOperationException("The stream's range is no longer locked.");
            }
            if (m_Position + size > m_Length)
            {
                throw new InvalidOperationException("Access past the end of the locked range.");
            }
        }
    }

    // Copies structs to and from their marshalled bytes.
    internal static class StructBytes
    {
        public static byte[] FromValue<T>(T value) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[size];
            IntPtr memory = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, memory, false);
                Marshal.Copy(memory, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
            return bytes;
        }

        public static T ToValue<T>(byte[] bytes, int offset) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr memory = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, offset, memory, size);
                return (T)Marshal.PtrToStructure(memory, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }
    }
}
