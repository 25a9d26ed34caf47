using System.Runtime.InteropServices;

namespace SharpMedia
{
    /// <summary>
    /// PreserveSig is false, so a failing HRESULT from dwmapi.dll surfaces as a thrown exception
    /// rather than a return code.
    /// </summary>
    public class VistaControl
    {
        public const uint DWM_EC_ENABLECOMPOSITION = 0x01;
        public const uint DWM_EC_DISABLECOMPOSITION = 0x00;

        [DllImport("dwmapi.dll", PreserveSig = false)]
        public static extern int DwmIsCompositionEnabled(out bool enabled);

        [DllImport("dwmapi.dll", PreserveSig = false)]
        public static extern int DwmEnableComposition(uint uCompositeAction);
    }
}
