using System.IO;

namespace Velravan.Utilities {
    /// <summary>
    /// Raised by DiskMonitor when a volume is found or removed.
    /// </summary>
    public delegate void DeviceChangedEventHandler(object sender, DriveInfo volume);
}
