/*
 * Hides the mouse cursor over a form while the mouse sits idle and shows it again on mouse
 * activity. Moves, clicks, presses and releases on the form all call Trigger on a TripTrigger
 * built with a one-second span. Its FirstTrigger handler shows the cursor and its TimeOut handler
 * hides it, and both record the state in CursorHidden. The owner must call Update with elapsed
 * time so the trigger can advance, and Dispose to detach from the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SharpMedia.Input
{
	public class MouseHider:IDisposable
	{
		Form form;

		public event MouseEventHandler MouseMoved;

		public bool CursorHidden { get; private set; }

		Point cursorPosition;

		public MouseHider(Form form)
		{
			this.form = form;
			form.MouseMove+=new MouseEventHandler(MouseMove);
			CursorHidden = true;

			mouseTrigger.TimeOut += delegate(object a, EventArgs c)
			{
				Cursor.Hide();
				CursorHidden = true;
			};

			mouseTrigger.FirstTrigger += delegate(object a, EventArgs c)
			{
				Cursor.Show();
				CursorHidden = false;
			};
			// The cursor starts hidden, matching CursorHidden set above, until the first mouse
			// activity.
			Cursor.Hide();

			form.MouseClick += form_MouseClick;
			form.MouseDown += form_MouseDown;
			form.MouseUp += form_MouseUp;

		}

		void form_MouseUp(object sender, MouseEventArgs e)
		{
			mouseTrigger.Trigger();
		}
		void form_MouseDown(object sender, MouseEventArgs e)
		{
			mouseTrigger.Trigger();
		}
		void form_MouseClick(object sender, MouseEventArgs e)
		{
			mouseTrigger.Trigger();
		}
		#region IDisposable Members

		public void Dispose()
		{
			form.MouseMove-=new MouseEventHandler(MouseMove);
			form.MouseClick -= form_MouseClick;
			form.MouseDown -= form_MouseDown;
			form.MouseUp -= form_MouseUp;
			mouseTrigger.Stop(true);
			disposed = true;
		}

		#endregion

		void MouseMove(object o, MouseEventArgs me)
		{
			// Only a real change of position counts, so a MouseMove repeated at the same point
			// neither restarts the trigger nor raises MouseMoved.
			if (me.Location != cursorPosition)
			{
				mouseTrigger.Trigger();
			
				cursorPosition = me.Location;
				if (MouseMoved != null)
					MouseMoved(this, me);
			}
			cursorPosition = me.Location;

		}

		TripTrigger mouseTrigger = new TripTrigger(new TimeSpan(0, 0, 1));

		bool disposed;

		public void Update(TimeSpan ts)
		{
			// After Dispose the trigger has been stopped, so Update returns at once.
			if (disposed) return;
			Point dPos = form.PointToClient(Cursor.Position);
			mouseTrigger.Update(ts);
			if (dPos != cursorPosition)
			{
				dPos = cursorPosition;
			}
		}
	}
}
