/*
 * Converts the screen mouse position into the list box's client coordinates to find the item under
 * the cursor; the index is -1 and the item null when nothing is hit.
 */
using System.Windows.Forms;

namespace Silhouette.Connect.UI
{
	public static class ListBoxExtensions
	{
		public static T GetItemFromMousePosition<T>(this ListBox listbox) where T : class
		{
			int index = GetIndexFromMousePosition(listbox);
			if (index != -1) return listbox.Items[index] as T;
			return default(T);
		}

		public static int GetIndexFromMousePosition(this ListBox listbox)
		{
			System.Drawing.Point point = Control.MousePosition;
			System.Drawing.Point client = listbox.PointToClient(point);
			int index = listbox.IndexFromPoint(client);
			return index;
		}
	}
}
