/*
 * A counted handshake between worker threads and one controlling thread. WaitForLock registers a
 * waiter and blocks until Lock sets locked. Each WorkDone removes one waiter, and when the count
 * reaches zero it clears locked and raises Unlocked.
 */
using System;
using System.Threading;

namespace SharpMedia
{
    public class InterfaceLock
    {
        public object lockObject = new object();

        private int locks = 0;
        private bool locked = false;

        public event EventHandler Unlocked;

        public bool WaitingForLock { get { return locks > 0 && !locked; } }

        public bool IsLocked { get { lock (lockObject) { return locked; } } }

        public void WaitForLock()
        {
            Monitor.Enter(lockObject);
            locks++;
            while (!locked)
            {
                Monitor.Wait(lockObject);
            }
            Monitor.Exit(lockObject);
        }

        public void WorkDone()
        {
            lock (lockObject)
            {
                locks--;
                if (locks == 0)
                {
                    locked = false;
                    // Handlers run while lockObject is still held, inside the same critical
                    // section that wakes the other threads.
                    if (Unlocked != null) Unlocked(this, null);
                }
                Monitor.PulseAll(lockObject);
            }
        }

        public void Lock()
        {
            Monitor.Enter(lockObject);
            locked = true;
            Monitor.PulseAll(lockObject);
            Monitor.Exit(lockObject);
        }
    }
}
