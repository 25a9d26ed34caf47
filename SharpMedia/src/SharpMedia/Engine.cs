/*
 * Describes the host window: its sizes, window mode, mouse, elapsed frame time, cursor and topmost
 * state, and pausing through Wait and Resume.
 */
using System;
using Velravan.SimpleHUD;

namespace SharpMedia
{
    public interface Engine
    {

        SizeS WindowSize { get; set; }
        SizeS CurrentSize { get; }

        WindowMode Windowed { get; set; }

        PointS MousePosition { get; }

        void Reset();

        void Wait();
        void Resume();

        TimeSpan TimeElapsed { get; }

        bool IsCursorHidden { get; }

        void Close();

        bool StayOnTop { get; set; }
    }
}
