using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Gets the new device after it is recreated, so that device resources can be rebuilt for it.
    /// </summary>
    public delegate void OnRecreateDeviceResourcesDelegate(Device device);
}
