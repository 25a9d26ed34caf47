using System;

namespace SharpMedia
{
	/// <summary>
	/// Counts down by the elapsed time the caller passes to Update, e.g. Time 2s with Update(500ms)
	/// times out on the fourth call.
	/// </summary>
	public class TripTrigger
	{
		event EventHandler tm;
		event EventHandler ft;
		event EventHandler re;

		public event EventHandler TimeOut
		{
			add
			{
				tm += value;
			}
			remove
			{
				tm -= value;
			}
		}

		public event EventHandler FirstTrigger
		{
			add
			{
				ft += value;
			}
			remove
			{
				ft -= value;
			}
		}

		public event EventHandler ReTriggered
		{
			add
			{
				re += value;
			}
			remove
			{
				re -= value;
			}
		}

		TimeSpan time;
		/// <summary>
		/// MaxValue marks the idle state; any other value means armed.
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
			if (timeLeft == TimeSpan.MaxValue && ft != null)
				ft(this, EventArgs.Empty);

			if (timeLeft != TimeSpan.MaxValue && re != null)
				re(this, EventArgs.Empty);

			// Each call restarts the full countdown, so triggers spaced closer than Time never
			// time out.
			timeLeft = time;
		}

		public void Update(TimeSpan ts)
		{
			// With no TimeOut handler the countdown is never decremented, so the trigger stays
			// armed until one is added or Stop is called.
			if (timeLeft == TimeSpan.MaxValue || tm == null)
				return;

			timeLeft -= ts;

			if (timeLeft <= TimeSpan.Zero)
			{
				// Disarm before raising TimeOut so a handler that calls Trigger re-arms cleanly
				// and gets FirstTrigger rather than ReTriggered.
				timeLeft = TimeSpan.MaxValue;
				tm(this, EventArgs.Empty);
			}
		}

		public void Stop(bool triggerTimeOut)
		{
			timeLeft = TimeSpan.MaxValue;

			if (triggerTimeOut && tm != null)
				tm(this, EventArgs.Empty);
		}
	}

	public class TimedTrigger<T>
	{
		event EventHandler tm;
		event EventHandler ft;
		event EventHandler re;

		public event EventHandler TimeOut
		{
			add
			{
				tm += value;
			}
			remove
			{
				tm -= value;
			}
		}

		public event EventHandler FirstTrigger
		{
			add
			{
				ft += value;
			}
			remove
			{
				ft -= value;
			}
		}

		public event EventHandler ReTriggered
		{
			add
			{
				re += value;
			}
			remove
			{
				re -= value;
			}
		}

		T stateVar;
		TimeSpan time;
		/// <summary>
		/// MinValue marks the idle state.
		/// </summary>
		DateTime lastTrigger = DateTime.MinValue;

		public TimeSpan Time { get { return time; } set { time = value; } }
		/// <summary>
		/// Setting the state counts as a trigger; Reset changes it without triggering.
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
			if (lastTrigger == DateTime.MinValue && ft != null)
				ft(this, EventArgs.Empty);

			if (lastTrigger != DateTime.MinValue && re != null)
				re(this, EventArgs.Empty);

			lastTrigger = DateTime.Now;
		}

		public void Update()
		{
			if (lastTrigger == DateTime.MinValue || tm == null)
				return;

			// Strictly greater, so exactly Time elapsed does not yet time out.
			if (DateTime.Now.Subtract(lastTrigger) > time)
			{
				lastTrigger = DateTime.MinValue;
				tm(this, EventArgs.Empty);
			}
		}

		public void Stop(bool triggerTimeOut)
		{
			lastTrigger = DateTime.MinValue;

			if (triggerTimeOut && tm != null)
				tm(this, EventArgs.Empty);
		}
	}
}
