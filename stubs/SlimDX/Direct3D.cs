// Stand-in for SlimDX's Direct3D 9 wrapper so the chart runs and is tested without Windows:
// the Direct3D object, its answers about the one adapter, the exception and the present parameters.
//
// The one plain device described here (adapter 0, DeviceType.Hardware):
// - hardware transform and lighting is supported (DeviceCaps.HWTransformAndLight);
// - multisample types supported: NonMaskable (1) with 4 quality levels; TwoSamples, FourSamples
//   and EightSamples with 2 quality levels each; every other type is unsupported (0 levels).
using System;
using System.Collections.Generic;

namespace SlimDX.Direct3D9
{
    public class Direct3D : IDisposable
    {
        private static readonly Dictionary<MultisampleType, int> m_sQualityLevels = new Dictionary<MultisampleType, int>
        {
            { MultisampleType.NonMaskable, 4 },
            { MultisampleType.TwoSamples, 2 },
            { MultisampleType.FourSamples, 2 },
            { MultisampleType.EightSamples, 2 }
        };

        public Capabilities GetDeviceCaps(int adapter, DeviceType type)
        {
            return new Capabilities(DeviceCaps.HWTransformAndLight);
        }

        public bool CheckDeviceMultisampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed,
            MultisampleType multisampleType, out int qualityLevels)
        {
            if (!m_sQualityLevels.TryGetValue(multisampleType, out qualityLevels))
            {
                qualityLevels = 0;
            }
            return qualityLevels > 0;
        }

        public void Dispose()
        {
        }
    }

    public class Capabilities
    {
        private readonly DeviceCaps m_DeviceCaps;

        internal Capabilities(DeviceCaps deviceCaps)
        {
            m_DeviceCaps = deviceCaps;
        }

        public DeviceCaps DeviceCaps => m_DeviceCaps;
    }

    public class Direct3D9Exception : Exception
    {
        private readonly ResultCode m_ResultCode;

        public Direct3D9Exception(ResultCode resultCode)
            : base("Direct3D 9 call failed: " + resultCode + ".")
        {
            m_ResultCode = resultCode;
        }

        public ResultCode ResultCode => m_ResultCode;
    }

    public class PresentParameters
    {
        public Format BackBufferFormat { get; set; }
        public int BackBufferCount { get; set; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public MultisampleType Multisample { get; set; }
        public int MultisampleQuality { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public Format AutoDepthStencilFormat { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public bool Windowed { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public PresentFlags PresentFlags { get; set; }

        public PresentParameters Clone()
        {
            return (PresentParameters)MemberwiseClone();
        }
    }
}
