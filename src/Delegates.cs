using System.Drawing;
using SlimDX.Direct3D9;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Gets the new device after it is recreated, so that device resources can be rebuilt for it.
    /// </summary>
    public delegate void OnRecreateDeviceResourcesDelegate(Device device);

    /// <summary>
    /// Asks the device's clients to release their device resources before the device is reset or
    /// disposed.
    /// </summary>
    public delegate void OnDisposeDeviceResourcesDelegate();

    /// <summary>
    /// Tells the font users that every Direct3D font was disposed and must be registered again.
    /// </summary>
    public delegate void OnDirectXFontChangedDelegate();

    /// <summary>
    /// Loads the image an identifier names. A bitmap tagged "File" tells the caller to load the
    /// file left in identifier itself.
    /// </summary>
    public delegate Bitmap ResourceCallbackDelegate(ref string identifier);
}
