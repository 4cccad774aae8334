using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Struct for a 4 byte data vertex having only position and texture position.
    /// </summary>
    public struct TexturedVertex
    {
        /// <summary>
        /// Vertex format
        /// </summary>
        public const VertexFormat Format = VertexFormat.Position | VertexFormat.Texture1;
        /// <summary>
        /// The position of the vertex
        /// </summary>
        private Vector3 m_Position;
        /// <summary>
        /// The 2D texture position of the vertex.
        /// </summary>
        private Vector2 m_TexturePosition;
        /// <summary>
        /// Creates a new Instance of the struct.
        /// </summary>
        /// <param name="pos">Vertex position</param>
        /// <param name="texturePosition">Texture position</param>
        public TexturedVertex(Vector3 pos, Vector2 texturePosition)
        {
            m_Position = pos;
            m_TexturePosition = texturePosition;
        }

        /// <summary>
        /// Creates a new Instance of the struct.
        /// </summary>
        /// <param name="x">Vertex position x-coordinate</param>
        /// <param name="y">Vertex position y-coordinate</param>
        /// <param name="z">Vertex position z-coordinate</param>
        /// <param name="u">Texture position x-coordinate</param>
        /// <param name="v">Texture position y-coordinate</param>
        public TexturedVertex(float x, float y, float z, float u, float v)
        {
            // A struct constructor must assign every field before it returns. Setting the members
            // of both vectors one by one satisfies this without building temporary vectors.
            m_Position.X = x;
            m_Position.Y = y;
            m_Position.Z = z;
            m_TexturePosition.X = u;
            m_TexturePosition.Y = v;
        }
        /// <summary>
        /// Gets and sets the position x-coordinate
        /// </summary>
        public float X
        {
            get { return m_Position.X; }
            set { m_Position.X = value; }
        }
        /// <summary>
        /// Gets and sets the position y-coordinate
        /// </summary>
        public float Y
        {
            get { return m_Position.Y; }
            set { m_Position.Y = value; }
        }
        /// <summary>
        /// Gets and sets the position z-coordinate
        /// </summary>
        public float Z
        {
            get { return m_Position.Z; }
            set { m_Position.Z = value; }
        }
        /// <summary>
        /// Gets and sets the texture position x-coordinate
        /// </summary>
        public float U
        {
            get { return m_TexturePosition.X; }
            set { m_TexturePosition.X = value; }
        }
        /// <summary>
        /// Gets and sets the texture position y-coordinate
        /// </summary>
        public float V
        {
            get { return m_TexturePosition.Y; }
            set { m_TexturePosition.Y = value; }
        }
    }

    /// <summary>
    /// Struct for a 4 byte texture color vertex having format TextureColor1p, 
    /// means one position vector, texture position and color int
    /// </summary>
    public struct TextureColorVertex
    {
        /// <summary>
        /// Vertex format
        /// </summary>
        public const VertexFormat Format = VertexFormat.Position | VertexFormat.Diffuse;
        /// <summary>
        /// The Position of the vertex
        /// </summary>
        private Vector3 m_Position;
        /// <summary>
        /// The 2D texture position of the vertex.
        /// </summary>
        private Vector2 m_TexturePosition;
        /// <summary>
        /// ARGB-color of the vertex.
        /// </summary>
        private int m_Color;
        /// <summary>
        /// Creates a new instance of the struct
        /// </summary>
        /// <param name="pos">Position of the vertex</param>
        /// <param name="texturePosition">Texture position</param>
        /// <param name="color">The color</param>
        public TextureColorVertex(Vector3 pos, Vector2 texturePosition, int color)
        {
            // The fields are stored in declaration order: position, then texture position, then
            // colour. Because Format names only Position and Diffuse, a reader that follows Format
            // expects the colour straight after the position.
            m_Position = pos;
            m_Color = color;
            m_TexturePosition = texturePosition;
        }
        /// <summary>
        /// Creates a new instance of the struct
        /// </summary>
        /// <param name="pos">Position of the vertex</param>
        /// <param name="texturePosition">Texture position</param>
        /// <param name="color">The color</param>
        public TextureColorVertex(Vector3 pos, Vector2 texturePosition, Color color)
        {
            m_Position = pos;
            // ToArgb packs alpha into the top byte, then red, green and blue, which is the order
            // the Diffuse format expects for this int.
            m_Color = color.ToArgb();
            m_TexturePosition = texturePosition;
        }
        /// <summary>
        /// Creates a new instance of the struct using the given data.
        /// </summary>
        /// <param name="x">Vertex position x-coordinate</param>
        /// <param name="y">Vertex position y-coordinate</param>
        /// <param name="z">Vertex position z-coordinate</param>
        /// <param name="u">Texture position x-coordinate</param>
        /// <param name="v">Texture position y-coordinate</param>
        /// <param name="color">The color</param>
        public TextureColorVertex(float x, float y, float z, float u, float v, Color color)
        {
            m_Position.X = x;
            m_Position.Y = y;
            m_Position.Z = z;
            m_TexturePosition.X = u;
            m_TexturePosition.Y = v;
            m_Color = color.ToArgb();
        }
        /// <summary>
        /// Creates a new texture color format vertex.
        /// </summary>
        /// <param name="x">Vertex position x-coordinate</param>
        /// <param name="y">Vertex position y-coordinate</param>
        /// <param name="z">Vertex position z-coordinate</param>
        /// <param name="u">Texture position x-coordinate</param>
        /// <param name="v">Texture position y-coordinate</param>
        /// <param name="color">ARGB-color</param>
        public TextureColorVertex(float x, float y, float z, float u, float v, int color)
        {
            m_Position.X = x;
            m_Position.Y = y;
            m_Position.Z = z;
            m_TexturePosition.X = u;
            m_TexturePosition.Y = v;
            m_Color = color;
        }
        /// <summary>
        /// Gets and sets the position x-coordinate.
        /// </summary>
        public float X
        {
            get { return m_Position.X; }
            set { m_Position.X = value; }
        }
        /// <summary>
        /// Gets and sets the position y-coordinate.
        /// </summary>
        public float Y
        {
            get { return m_Position.Y; }
            set { m_Position.Y = value; }
        }
        /// <summary>
        /// Gets and sets the position z-coordinate.
        /// </summary>
        public float Z
        {
            get { return m_Position.Z; }
            set { m_Position.Z = value; }
        }
        /// <summary>
        /// Gets and sets the texture position x-coordinate.
        /// </summary>
        public float U
        {
            get { return m_TexturePosition.X; }
            set { m_TexturePosition.X = value; }
        }
        /// <summary>
        /// Gets and sets the texture position y-coordinate.
        /// </summary>
        public float V
        {
            get { return m_TexturePosition.Y; }
            set { m_TexturePosition.Y = value; }
        }
        /// <summary>
        /// Gets and sets the ARGB-color.
        /// </summary>
        public int Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }
    /// <summary>
    /// Describes settings for the DirectX 3D-device used by the XChart to draw.
    /// </summary>
    [System.ComponentModel.TypeConverterAttribute(
        typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class Device9Settings
    {
        /// <summary>
        /// Create flags used for DirectX device creation.
        /// </summary>
        private CreateFlags m_CreateFlags = CreateFlags.Multithreaded
            | CreateFlags.SoftwareVertexProcessing;
        /// <summary>
        /// Create flags used for DirectX device creation desired by the user.
        /// </summary>
        private CreateFlags m_DesiredCreateFlags = CreateFlags.Multithreaded
            | CreateFlags.FpuPreserve | CreateFlags.HardwareVertexProcessing;

        /// <summary>
        /// Multi sample type used for full screen anti aliasing. Must be set to XChart
        /// Initialization for serialization to work.
        /// </summary>
        private MultisampleType m_MultiSampleType;
        /// <summary>
        /// Multi sample quality level used for FSAA. Must be set to XChart Initialization
        /// for serialization to work.
        /// </summary>
        private int m_MultiSampleQualityLevel;
        /// <summary>
        /// Multi sample type the user desires to use for FSAA. Default value is 13 corresponding
        /// to a BufferCoverageSamples value wish is available on NVIDIA graphic cards.
        /// See also: http://www.nvidia.com/page/quadro_fsaa.html
        /// </summary>
        private MultisampleType m_DesiredMultiSampleType = MultisampleType.ThirteenSamples;
        /// <summary>
        /// Multi sample quality level the user desires to use for FSAA. Value will be filtered
        /// by the hardware.
        /// See also: http://www.nvidia.com/page/quadro_fsaa.html
        /// </summary>
        private int m_DesiredMultiSampleQualityLevel = int.MaxValue;

        /// <summary>
        /// Gets the Create flags used for DirectX device creation.
        /// </summary>
        public CreateFlags CreateFlags
        {
            get { return m_CreateFlags; }
        }
        /// <summary>
        /// Gets the multiSamplingType for FSAA.
        /// </summary>
        public MultisampleType MultiSampleType
        {
            get { return m_MultiSampleType; }
        }
        /// <summary>
        /// Gets the multi sampling quality level.
        /// </summary>
        public int MultiSampleQualityLevel
        {
            get { return m_MultiSampleQualityLevel; }
        }
        /// <summary>
        /// Sets the create flags the user wishes to use for device creation.
        /// </summary>
        public CreateFlags DesiredCreateFlags
        {
            // Write-only setters take effect only at the next CheckDeviceCapabilities call; until
            // then the values in use stay as they are.
            set { m_DesiredCreateFlags = value; }
        }
        /// <summary>
        /// Sets the multiSamplingType FSAA the user wishes to use.
        /// See also: http://www.nvidia.com/page/quadro_fsaa.html
        /// </summary>
        public MultisampleType DesiredMultiSampleType
        {
            set { m_DesiredMultiSampleType = value; }
        }
        /// <summary>
        /// Sets the multi sampling quality level the user wishes to use.
        /// See also: http://www.nvidia.com/page/quadro_fsaa.html
        /// </summary>
        public int DesiredMultiSampleQualityLevel
        {
            set { m_DesiredMultiSampleQualityLevel = value; }
        }
        /// <summary>
        /// Sets the Create Flags and the MultiSampleType and the multi sample Quality 
        /// Value to the ones matching the devices capabilities. 
        /// Stores the checked settings inside the class
        /// </summary>
        /// <param name="directX9Instance">An instance of a SlimDX.Direct3D9-Object.</param>
        public void CheckDeviceCapabilities(Direct3D directX9Instance)
        {
            // Both checks overwrite the public values, so their results from the adapter replace
            // the field defaults. Until this runs, the getters return the initial values:
            // Multithreaded with software vertex processing, and no multi-sampling.
            CheckCreateFlags(directX9Instance);
            CheckMultiSamplingSettings(directX9Instance);
        }
        /// <summary>
        /// Checks if the device is capable of using hardware bases vertex processing or not.
        /// </summary>
        /// <param name="directX9Instance"></param>
        private void CheckCreateFlags(Direct3D directX9Instance)
        {
            // Set to default settings first
            m_CreateFlags = SlimDX.Direct3D9.CreateFlags.FpuPreserve
                | CreateFlags.SoftwareVertexProcessing;
            // Only an exact request for SoftwareVertexProcessing alone skips the hardware query.
            // Any other combination, including one that also holds SoftwareVertexProcessing, still
            // tries hardware vertex processing.
            if (m_DesiredCreateFlags != CreateFlags.SoftwareVertexProcessing)
            {
                // Queries adapter 0 only, so on a machine with several adapters the result
                // reflects the primary one.
                SlimDX.Direct3D9.Capabilities hardwareCaps =
                    directX9Instance.GetDeviceCaps(0, DeviceType.Hardware);
                // Hardware vertex processing is chosen only when the adapter reports hardware
                // transform and lighting. Otherwise the software defaults set above remain in
                // place.
                if(hardwareCaps!=null && (hardwareCaps.DeviceCaps & 
                    DeviceCaps.HWTransformAndLight) == 
                    DeviceCaps.HWTransformAndLight)
                {
                    m_CreateFlags = CreateFlags.FpuPreserve
                        | CreateFlags.HardwareVertexProcessing;
                }
            }
            // Multithreaded is kept as desired, with hardware or software vertex processing.
            m_CreateFlags |= m_DesiredCreateFlags & CreateFlags.Multithreaded;
        }
        /// <summary>
        /// Checks that MultiSampling requirements are available and
        /// adjusts the multi sampling quality level.
        /// </summary>
        /// <param name="directX9Instance"></param>
        private void CheckMultiSamplingSettings(Direct3D directX9Instance)
        {
            int quality;
            // Resets to no anti-aliasing before probing, so a device that supports no multi-sample
            // type, or a desire of None, ends with None and level 0 rather than keeping values from
            // an earlier check.
            m_MultiSampleQualityLevel = 0;
            m_MultiSampleType = MultisampleType.None;
            bool isFSAACapable = false;
            // Check for desired MultiSampling Settings
            for (int i = 1; m_DesiredMultiSampleType != MultisampleType.None && i < (int)MultisampleType.SixteenSamples; i++)
            {
                // Probes a windowed A8R8G8B8 back buffer on adapter 0. A device created with
                // another format or in full-screen mode may support different types and levels.
                isFSAACapable = directX9Instance.CheckDeviceMultisampleType(
                    0, DeviceType.Hardware, Format.A8R8G8B8, true,
                    (MultisampleType)i, out quality);
                if (isFSAACapable)
                {
                    m_MultiSampleType = (MultisampleType)i;
                    // The device reports how many quality levels exist, and valid levels run from
                    // 0 to that count minus one. Four levels, for example, allow 0 to 3, and 3 is
                    // stored here as the highest usable level.
                    m_MultiSampleQualityLevel = quality - 1;

                    // The search ends at the desired type only if the hardware supports it. If the
                    // desired type lies beyond every supported one, the loop runs to the end and
                    // keeps the last supported type.
                    if (m_MultiSampleType == m_DesiredMultiSampleType)
                    {
                        // The hardware maximum is capped by the desired level. With the default
                        // desire of int.MaxValue the hardware maximum always wins; a desire of 1
                        // against a hardware maximum of 3 stores 1.
                        if (m_MultiSampleQualityLevel > m_DesiredMultiSampleQualityLevel)
                        {
                            m_MultiSampleQualityLevel = m_DesiredMultiSampleQualityLevel;
                        }
                        break;
                    }
                }
            }
        }
    }
}
