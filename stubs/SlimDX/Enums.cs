// Stand-in for SlimDX's Direct3D 9 wrapper so the chart runs and is tested without Windows:
// the enumerations, with only the members the chart names (plus what the stand-in needs).
using System;

namespace SlimDX.Direct3D9
{
    public enum ResultCode
    {
        Success, DeviceLost, DeviceNotReset
    }

    public enum RenderState
    {
        AlphaBlendEnable, ClipPlaneEnable, ColorWriteEnable, CullMode, DestinationBlend, Lighting,
        MultisampleAntialias, PointScaleEnable, PointSize, PointSizeMax, PointSizeMin,
        PointSpriteEnable, ScissorTestEnable, SourceBlend, StencilEnable, StencilFunc, StencilPass,
        StencilRef, TextureFactor
    }

    public enum TransformState
    {
        World, View, Projection
    }

    public enum PrimitiveType
    {
        PointList, LineList, LineStrip, TriangleList, TriangleStrip
    }

    [Flags]
    public enum ClearFlags
    {
        Target = 1, ZBuffer = 2, Stencil = 4
    }

    public enum Blend
    {
        SourceAlpha, InverseSourceAlpha, InverseDestinationColor
    }

    public enum Cull
    {
        None
    }

    public enum Compare
    {
        Always, Equal
    }

    public enum StencilOperation
    {
        Keep, Replace
    }

    [Flags]
    public enum ColorWriteEnable
    {
        Red = 1, Green = 2, Blue = 4, Alpha = 8, All = Red | Green | Blue | Alpha
    }

    public enum TextureStage
    {
        AlphaOperation, AlphaArg1, AlphaArg2
    }

    public enum TextureArgument
    {
        Texture, TFactor
    }

    public enum TextureOperation
    {
        Modulate
    }

    public enum SamplerState
    {
        MinFilter
    }

    public enum TextureFilter
    {
        None, Point, Anisotropic
    }

    /// <summary>
    /// Discard and NoOverwrite are 0x2000 and 0x1000 in Direct3D 9, so these small values would not
    /// be understood by a real device.
    /// </summary>
    [Flags]
    public enum LockFlags
    {
        None = 0, Discard = 1, NoOverwrite = 2
    }

    [Flags]
    public enum Usage
    {
        None = 0, WriteOnly = 1, Dynamic = 2
    }

    public enum Pool
    {
        Default, Managed
    }

    /// <summary>
    /// Direct3D 9 gives Position, Diffuse and Texture1 the FVF bits 0x2, 0x40 and 0x100, not 1, 2
    /// and 4.
    /// </summary>
    [Flags]
    public enum VertexFormat
    {
        None = 0, Position = 1, Diffuse = 2, Texture1 = 4
    }

    public enum Format
    {
        A8R8G8B8, D24S8
    }

    public enum DeclarationType
    {
        Float2, Float3, Color, Unused
    }

    public enum DeclarationMethod
    {
        Default
    }

    public enum DeclarationUsage
    {
        Position, TextureCoordinate, Color
    }

    [Flags]
    public enum SpriteFlags
    {
        None = 0, ObjectSpace = 1
    }

    // Values as the DT_ text-drawing flags.
    [Flags]
    public enum DrawTextFormat
    {
        Top = 0, Left = 0, Center = 1, Right = 2, VerticalCenter = 4, Bottom = 8, WordBreak = 16
    }

    public enum FontQuality
    {
        Default, Proof, Antialiased
    }

    public enum Precision
    {
        Default, String
    }

    /// <summary>
    /// Direct3D 9 numbers these 0x2, 0x4, 0x20 and 0x40.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        None = 0, FpuPreserve = 1, Multithreaded = 2, SoftwareVertexProcessing = 4,
        HardwareVertexProcessing = 8
    }

    [Flags]
    public enum DeviceCaps
    {
        HWTransformAndLight = 1
    }

    public enum DeviceType
    {
        Hardware
    }

    public enum MultisampleType
    {
        None = 0, NonMaskable = 1, TwoSamples = 2, FourSamples = 4, EightSamples = 8,
        ThirteenSamples = 13, SixteenSamples = 16
    }

    public enum SwapEffect
    {
        Discard
    }

    public enum PresentInterval
    {
        Default
    }

    public enum PresentFlags
    {
        None
    }
}
