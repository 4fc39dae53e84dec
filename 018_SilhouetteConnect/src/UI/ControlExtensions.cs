using System;
using System.Net.Sockets;
using System.Security.Principal;
using System.Windows.Forms;

namespace Silhouette.Connect.UI
{
	public static class ControlExtensions
	{
		/// <summary>
		/// Execute a method with no parameters or return value on the
		/// UI thread, without blocking. Return immediately if the calling
		/// thread is already the UI thread.
		/// </summary>
		public static void BeginInvokeIfRequired(this Control control, Action action)
		{
			// On the UI thread the action runs synchronously before returning, rather than being
			// queued.
			if (control.InvokeRequired)
			{
				control.BeginInvoke(action);
			}
			else
			{
				action();
			}
		}
	}
}
