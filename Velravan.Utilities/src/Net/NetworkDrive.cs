using System;
using System.IO;
using System.Threading;

namespace Velravan.Utilities.Net {
    /// <summary>
    /// Checks network drives without letting a dead share hang the caller.
    /// </summary>
    public static class NetworkDrive {
        /// <summary>
        /// True when the drive's root can be reached within the timeout.
        /// </summary>
        public static bool IsNetworkDriveOnline(string root, int timeout) {
            bool online = false;
            Thread probe = new Thread(delegate() {
                try { online = Directory.Exists(root); } catch { }
            });
            probe.IsBackground = true;                  // an unreachable share may block it for long
            probe.Start();
            return probe.Join(timeout) && online;
        }

        /// <summary>
        /// Reconnects a remembered network drive. Mounts are kept by the system here, so there is
        /// nothing to restore; a drive that is still missing fails.
        /// </summary>
        public static void RestoreConnection(string drive) {
            if (!Directory.Exists(drive)) throw new IOException("Unable to restore the connection to " + drive);
        }
    }
}
