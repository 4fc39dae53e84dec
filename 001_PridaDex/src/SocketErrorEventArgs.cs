/*
 * Event data carrying one read-only socket error message.
 */
using System;

namespace PridaDex
{
	public class SocketErrorEventArgs : EventArgs
	{
		private readonly string message;

		public SocketErrorEventArgs(string message)
		{
			this.message = message;
		}

		public string Message
		{
			get { return message; }
		}
	}
}
