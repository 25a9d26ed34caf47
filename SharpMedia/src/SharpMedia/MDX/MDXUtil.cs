using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SharpMedia.MDX
{
    public sealed class MDXUtil
    {
        /// <summary>
        /// Counter ticks spent inside Wait/Resume pairs, subtracted from the next frame's elapsed
        /// time so paused time is not reported.
        /// </summary>
        static long lostTime = 0;
        static long tickFreq;
        static bool TimerInitialized = false;
        static int frameCount = 0;
        static double fps = 0, timeElapsed = 0;

        /// <summary>
        /// Let timer wait some time.
        /// </summary>
        /// <remarks>Will call Wait one time and execute, then it will have to be Resumed again, unless Wait is called another time.
        /// This can be useful when we need to freeze the game only long enough to do somehting (like sending a form).</remarks>
        public static void Wait() { if (waitCount == 0) { stoppedSince = Timer_GetCurrentCount(); } waitCount++; }
        static int waitCount = 0;
        /// <summary>
        /// Resume the timer.
        /// </summary>
        /// <remarks>Each call to Wait should be negated by one call to Resume.</remarks>
        public static void Resume() { if (--waitCount == 0 && stoppedSince != 0) { lostTime += Timer_GetCurrentCount() - stoppedSince; stoppedSince = 0; } }

        #region Native methods
        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool QueryPerformanceFrequency(ref long PerformanceFrequency);

        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool QueryPerformanceCounter(ref long PerformanceCount);
        #endregion

        static double elapsed = 0;
        /// <summary>
        /// Elapsed time since the last frame in seconds
        /// </summary>
        public static double TimeElapsed { get { return elapsed; } set { elapsed = value; } }
        public static TimeSpan TimeSpanElapsed { get { return new TimeSpan((long)(TimeElapsed * 10000000)); } }

        /// <summary>
        /// Update the timer values
        /// </summary>
        /// <remarks>Should be called once per frame.</remarks>
        public static void UpdateTimer()
        {
            // The frequency is fetched once, on the first update, so that first frame reports an
            // elapsed time of zero.
            if (!TimerInitialized)
            {
                if (!QueryPerformanceFrequency(ref tickFreq)) throw new ApplicationException("Failed to query for the performance frequency!");
                lastTickCount = Timer_GetCurrentCount();
                TimerInitialized = true;
            }

            long currentCount = Timer_GetCurrentCount();

            elapsed = currentCount - lastTickCount;
            // Compensate for lost time
            if (lostTime > 0)
            {
                // Lost time is measured on the same counter, so the subtraction happens before
                // dividing by tickFreq. Example: 5000 ticks passed with 3000 paused at 1000000
                // ticks per second gives 0.002 s.
                elapsed -= lostTime;
                lostTime = 0;
            }

            // Convert counts to seconds
            elapsed /= tickFreq;
            lastTickCount = currentCount;
        }

        static long lastTickCount;
        /// <summary>
        /// Returns the current count
        /// </summary>
        /// <returns>Performance counter ticks</returns>
        static long Timer_GetCurrentCount()
        {
            long count = 0;
            if (!QueryPerformanceCounter(ref count)) throw new ApplicationException("Failed to query performance counter!");
            return count;
        }

        static long stoppedSince = 0;
        public static double FPS
        {
            get
            {
                // Each read of FPS counts as one frame, so reading it more than once per frame
                // inflates the result.
                timeElapsed += elapsed;
                frameCount++;

                // Example: 60 reads adding up to 1.02 s give 60 / 1.02, about 58.8 fps, and the
                // totals restart.
                if (timeElapsed >= 1.0)  // calculate the FPS every one second
                {
                    fps = frameCount / timeElapsed;
                    timeElapsed = 0.0;
                    frameCount = 0;
                }

                return fps;
            }
        }
        public static long CurrentTickCount { get { return lastTickCount; } }

    }
}
