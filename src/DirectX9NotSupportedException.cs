/*
 * Exception that overrides Message with fixed text saying a DirectX9 device could not be
 * initialized.
 */
using System;

using System.Windows.Forms;

using SlimDX;
using SlimDX.Direct3D9;


namespace torneTec.Visualization.Instruments.XChart
{
    internal class DirectX9NotSupportedException : Exception
    {
        public override string Message
        {
            get
            {
                return "A DirectX9 device could not be initialized !";
            }
        }
    }
}
