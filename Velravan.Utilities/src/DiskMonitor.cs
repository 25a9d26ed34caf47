using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Velravan.Utilities {
    /// <summary>
    /// An implementation of a disk device tracker.
    /// 
    /// This implementation is somewhat laxed in its need to listen for device changes. Instead of relying on the details of a window message, the drives are rescanned
    /// whenever a device change message arrives or the network changes. It was found that sometimes Windows wouldn't send out the device change window message until the
    /// subst was modified again, so every such notification simply triggers a full rescan.
    /// </summary>
    public class DiskMonitor : IDisposable, IMessageFilter {
        public static int WM_DEVICECHANGE = 0x219;      // Device Message Type

        public event DeviceChangedEventHandler DiskRemoved;         // A event to fire when a new disk is removed
        public event DeviceChangedEventHandler DiskFound;           // and when a disk is added

        private Dictionary<string, DriveInfo> volumes = new Dictionary<string, DriveInfo>();    // Tracked volumes

        private DriveType[] acceptedTypes = new DriveType[] { DriveType.Network, DriveType.Fixed, DriveType.CDRom };

        private Thread worker;               // Threaded extension
        private AutoResetEvent wakeUp = new AutoResetEvent(false);   // Wakes the worker for another pass
        private EventHandler exitHandler;
        private bool loaded = false;
        private bool kill = false;
        private bool hooked = false;            // Hook status

        /// <summary>
        /// Creates a new disk filter
        /// </summary>
        /// <param name="types">The types of drives to monitor. If none are provided, network, fixed and CD-ROM drives are monitored.</param>
        public DiskMonitor(params DriveType[] types) {
            // With no arguments, params yields an empty array and the defaults are kept. An
            // explicit null would throw here.
            if (types.Length > 0) {
                acceptedTypes = types;                                                  // Set our types
            }

            DisksUpdated();                                                         // Check now

            // This static event and the NetworkChange subscriptions hold references to this
            // instance, so the finalizer cannot run while they are attached.
            exitHandler = delegate(object sender, EventArgs ea) { Dispose(); };
            Application.ApplicationExit += exitHandler;                                             // Self destruct on program exit

            if (Array.IndexOf(acceptedTypes, DriveType.Network) > -1) {                             // If we plan to track network devices, we need to monitor for network errors that also polls for changes
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(this.NetworkChange_NetworkAddressChanged);
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(this.NetworkChange_NetworkAvailabilityChanged);
            }
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e) {
            // Only a loss of availability triggers a rescan. Regaining the network is picked up
            // through the address-change event or a device message.
            if (!e.IsAvailable && !kill) {     // Only check for these errors because on busy networks, changes are sometimes not detected by windows
                DisksUpdated();
            }
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e) {
            if (!kill) {                // If the object is already gone, no use in checking
                DisksUpdated();
            }
        }

        /// <summary>
        /// Hook the window message pump on to .Run
        /// </summary>
        public void InsertHook() {
            if (!hooked) {                      // Check for hook status. Only hooked for singular instance -- won't hook and complain unless this is done
                Application.AddMessageFilter(this);
            }

            // Repeated calls add the filter only once, and RemoveHook likewise removes it once.
            hooked = true;
        }

        /// <summary>
        /// Remove the hook. Usually never necessary due to application exit/dispose calls.
        /// </summary>
        public void RemoveHook() {
            if (hooked) {                       // Only attempt to remove if we have a reason to believe there's a message hook running
                Application.RemoveMessageFilter(this);
            }

            hooked = false;
        }

        /// <summary>
        /// Clean Up
        /// </summary>
        public void Dispose() {
            RemoveHook();                           // Remove Message Hook
            Application.ApplicationExit -= exitHandler;

            // The worker checks kill before each pass. The Set below wakes it if it is blocked in
            // WaitOne, so the loop can exit.
            kill = true;                            // Cause worker thread to terminate

            if (worker != null && worker.IsAlive) {
                wakeUp.Set();                          // Ping thread again if it's waiting or about to
            }

            // Unsubscribe network events to prevent leaks
            if (Array.IndexOf(acceptedTypes, DriveType.Network) != -1) {
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            }
        }

        /// <summary>
        /// Disk Monitor Destructor
        /// </summary>
        ~DiskMonitor() {
            Dispose();
        }

        private void DisksUpdated() {
            if (kill) return;

            // The loop only ends after kill is set, and kill is checked above, so in practice a
            // thread is only created on the first call.
            if (worker == null || worker.ThreadState == ThreadState.Stopped) {                                    // If we don't have a thread yet, create one
                worker = new Thread(FindDisks);             // Thread
                worker.IsBackground = true;                  // terminate with application (if it forgot to DiskMonitor.Dispose)
                worker.Start();                              // Run
            } else {
                wakeUp.Set();                                  // Ping the thread if it's already here
            }
        }

        /// <summary>
        /// Thread function
        /// </summary>
        private void FindDisks() {
            // Each pass starts with every tracked key marked, and a drive is unmarked only if it
            // is still listed, of an accepted type, online (for network drives) and ready.
            // Whatever stays marked is reported as removed, so an empty optical drive or an
            // unreachable share counts as gone and is reported as found again once it is ready.
            while (!kill) {                         // Terminate at will
                string[] drives = Environment.GetLogicalDrives();       // enumerate disks
                List<string> marked = new List<string>();
                marked.AddRange(volumes.Keys);

                foreach (string drive in drives) {
                    DriveInfo dinfo = new DriveInfo(drive);

                    if (Array.IndexOf(acceptedTypes, dinfo.DriveType) != -1) {      // sees if we are on a list of accepted types
                        // The online check runs before IsReady, so an unreachable share is skipped
                        // without touching DriveInfo.IsReady.
                        if (dinfo.DriveType != DriveType.Network || Net.NetworkDrive.IsNetworkDriveOnline(dinfo.RootDirectory.FullName, 1000)) {     // Not the best solution, but oddly the only way to properly handle network drives
                            if (dinfo.IsReady) {
                                if (!volumes.ContainsKey(drive)) {      // Haven't seen this disk before
                                    volumes.Add(drive, dinfo);              // Track this disk

                                    // The first pass, started from the constructor, fills the
                                    // table silently because loaded is still false. Events only
                                    // fire from the second pass on, and they run on the worker
                                    // thread, not the UI thread.
                                    if (DiskFound != null && loaded && !kill) {
                                        DiskFound(this, dinfo);                  // Tell them who's been added
                                    }
                                }

                                marked.Remove(drive);           // We still have this disk
                            }
                        }
                    }
                }

                // Detect removed devices
                foreach (string drive in marked) {
                    if (DiskRemoved != null && loaded && !kill) {
                        DiskRemoved(this, volumes[drive]);      // Tell them who's been removed
                    }

                    volumes.Remove(drive);      // Remove device from volumes
                }

                if (!loaded)
                    loaded = true;

                // Signals that arrive during a scan leave the AutoResetEvent set, so exactly one
                // more pass follows. Several signals before the wait collapse into a single
                // rescan.
                wakeUp.WaitOne();                  // Wait until event is triggered again
            }
        }

        /// <summary>
        /// Message pump handler
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public bool PreFilterMessage(ref Message m) {
            if (m.Msg == WM_DEVICECHANGE) {         // A device was added, removed or changed
                DisksUpdated();
            }

            // Returning false lets the message continue to other filters and the target window.
            return false;
        }
    }
}
