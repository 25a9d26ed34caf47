/*
 * Two restartable one-shot timers. Each raises FirstTrigger when armed from idle, ReTriggered when
 * armed while already running, and TimeOut once the delay passes with no new trigger. TripTrigger
 * counts down by the spans passed to Update, while TimedTrigger<T> measures the wall clock from
 * its last trigger. Both notice expiry only when Update is called, and both use a sentinel value
 * to mean disarmed.
 */
using System;

namespace SharpMedia
{
	public class TripTrigger
	{
		event EventHandler timeOut;
		event EventHandler firstTrigger;
		event EventHandler reTriggered;

		public event EventHandler TimeOut
		{
			add
			{
				timeOut += value;
			}
			remove
			{
				timeOut -= value;
			}
		}

		public event EventHandler FirstTrigger
		{
			add
			{
				firstTrigger += value;
			}
			remove
			{
				firstTrigger -= value;
			}
		}

		public event EventHandler ReTriggered
		{
			add
			{
				reTriggered += value;
			}
			remove
			{
				reTriggered -= value;
			}
		}

		TimeSpan time;
		/// <summary>
		/// MaxValue marks the disarmed state. Any other value is the time left before TimeOut.
		/// </summary>
		TimeSpan timeLeft = TimeSpan.MaxValue;

		public TimeSpan Time { get { return time; } set { time = value; } }

		public bool Triggered { get { return timeLeft != TimeSpan.MaxValue; } }

		public TripTrigger(TimeSpan time)
		{
			this.time = time;
		}

		public void Trigger()
		{
			if (timeLeft == TimeSpan.MaxValue && firstTrigger != null)
				firstTrigger(this, EventArgs.Empty);

			if (timeLeft != TimeSpan.MaxValue && reTriggered != null)
				reTriggered(this, EventArgs.Empty);

			// Each trigger restarts the full countdown, so with Time at 3s a trigger at 1s left
			// pushes expiry back to 3s.
			timeLeft = time;
		}

		public void Update(TimeSpan ts)
		{
			// With no TimeOut subscriber the countdown does not advance.
			if (timeLeft == TimeSpan.MaxValue || timeOut == null)
				return;

			timeLeft -= ts;

			// With Time at 2s and Update(0.5s) on each call, the time left goes 1.5, 1, 0.5, 0,
			// and the fourth call fires.
			if (timeLeft <= TimeSpan.Zero)
			{
				// Disarm before raising TimeOut so a handler that calls Trigger reTriggered-arms cleanly
				// and gets FirstTrigger rather than ReTriggered.
				timeLeft = TimeSpan.MaxValue;
				timeOut(this, EventArgs.Empty);
			}
		}

		public void Stop(bool triggerTimeOut)
		{
			timeLeft = TimeSpan.MaxValue;

			// TimeOut is raised here even if the trigger was not armed.
			if (triggerTimeOut && timeOut != null)
				timeOut(this, EventArgs.Empty);
		}
	}

	public class TimedTrigger<T>
	{
		event EventHandler timeOut;
		event EventHandler firstTrigger;
		event EventHandler reTriggered;

		public event EventHandler TimeOut
		{
			add
			{
				timeOut += value;
			}
			remove
			{
				timeOut -= value;
			}
		}

		public event EventHandler FirstTrigger
		{
			add
			{
				firstTrigger += value;
			}
			remove
			{
				firstTrigger -= value;
			}
		}

		public event EventHandler ReTriggered
		{
			add
			{
				reTriggered += value;
			}
			remove
			{
				reTriggered -= value;
			}
		}

		T stateVar;
		TimeSpan time;
		/// <summary>
		/// MinValue means disarmed. Otherwise it holds the wall-clock time of the last trigger.
		/// </summary>
		DateTime lastTrigger = DateTime.MinValue;

		public TimeSpan Time { get { return time; } set { time = value; } }
		/// <summary>
		/// Setting the state also arms or restarts the timer, whereas Reset changes it without
		/// triggering.
		/// </summary>
		public T StateVar { get { return stateVar; } set { stateVar = value; Trigger(); } }

		public bool Triggered { get { return lastTrigger != DateTime.MinValue; } }

		public TimedTrigger(T state, TimeSpan time)
		{
			stateVar = state;
			this.time = time;
		}

		public void Reset(T resetState)
		{
			stateVar = resetState;
		}

		public void Trigger()
		{
			if (lastTrigger == DateTime.MinValue && firstTrigger != null)
				firstTrigger(this, EventArgs.Empty);

			if (lastTrigger != DateTime.MinValue && reTriggered != null)
				reTriggered(this, EventArgs.Empty);

			lastTrigger = DateTime.Now;
		}

		public void Update()
		{
			if (lastTrigger == DateTime.MinValue || timeOut == null)
				return;

			// Expiry needs strictly more than Time since the last trigger and is only checked as
			// often as Update runs.
			if (DateTime.Now.Subtract(lastTrigger) > time)
			{
				lastTrigger = DateTime.MinValue;
				timeOut(this, EventArgs.Empty);
			}
		}

		public void Stop(bool triggerTimeOut)
		{
			lastTrigger = DateTime.MinValue;

			if (triggerTimeOut && timeOut != null)
				timeOut(this, EventArgs.Empty);
		}
	}
}
