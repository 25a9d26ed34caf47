/*
 * Event data that pairs a HUDCommands value with an optional payload object; both stay writable
 * after construction, and the one-argument constructor leaves Tag at null.
 */
using System;
using Velravan.Media;
using Velravan.Utilities;
using Velravan.SimpleHUD;

namespace SharpMedia
{
	public class CommandEventArgs : EventArgs
	{
		private HUDCommands command;
		private object tag;

		public HUDCommands Command
		{
			get { return command; }
			set { command = value; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public CommandEventArgs(HUDCommands command, object tag)
		{
			this.command = command;
			this.tag = tag;
		}

		public CommandEventArgs(HUDCommands command)
		{
			this.command = command;
		}
	}
}
