/*
 * Fires a timeout once a set time has passed since the last trigger, and each Trigger restarts the
 * wait. Trigger raises FirstTrigger when idle and ReTriggered when already running. Update must be
 * polled: it raises TimeOut once DateTime.Now is more than Time past the last trigger, then
 * returns to idle. Stop goes idle at once, optionally raising TimeOut.
 */
using System;

namespace Velravan.SimpleHUD
{
	public class TripTrigger
	{
		public TripTrigger(TimeSpan time)
		{
			this.time = time;

		}
		event EventHandler timeOut;
		public event EventHandler TimeOut
		{
			add { timeOut += value; }
			remove { timeOut -= value; }
		}

		event EventHandler firstTrigger;
		public event EventHandler FirstTrigger
		{
			add { firstTrigger += value; }
			remove { firstTrigger -= value; }
		}

		event EventHandler reTriggered;
		public event EventHandler ReTriggered
		{
			add { reTriggered += value; }
			remove { reTriggered -= value; }
		}

		TimeSpan time;
		public TimeSpan Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}

		DateTime lastTrigger = DateTime.MinValue;
		public bool Triggered
		{
			get
			{
				return lastTrigger != DateTime.MinValue;
			}
		}
		public void Trigger()
		{
			if (lastTrigger == DateTime.MinValue && firstTrigger != null)
			{
				firstTrigger(this, EventArgs.Empty);
			}
			if (lastTrigger != DateTime.MinValue && reTriggered != null)
			{
				reTriggered(this, EventArgs.Empty);
			}


			lastTrigger = DateTime.Now;
		}

		public void Update()
		{
			// DateTime.MinValue marks idle; with no TimeOut handler attached, the trigger never
			// expires here.
			if (lastTrigger == DateTime.MinValue || timeOut == null)
			{
				return;
			}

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
			{
				timeOut(this, EventArgs.Empty);
			}
		}
	}
}
