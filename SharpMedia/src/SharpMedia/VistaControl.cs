using System.Runtime.InteropServices;

namespace SharpMedia
{
    /// <summary>
    /// The HRESULT from dwmapi.dll is the return value; zero is success.
    /// </summary>
    public class VistaControl
    {
        public const uint DWM_EC_ENABLECOMPOSITION = 0x01;
        public const uint DWM_EC_DISABLECOMPOSITION = 0x00;

        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(out bool enabled);

        [DllImport("dwmapi.dll")]
        public static extern int DwmEnableComposition(uint uCompositeAction);
    }
}
