/*
 * List view that sets item colours itself when selection changes. Selected items get the system
 * highlight colours. Deselected items get the control's back colour, and their text is restyled by
 * the UpdateListItemStyle handler, or set to the default window text colour when none is
 * subscribed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Components
{
    public class PatientListView : ListView
    {
        public PatientListView()
        {
            HideSelection = true;
        }

        public event Action<ListViewItem, Font> UpdateListItemStyle;

        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        {
            if (e.IsSelected)
            {
                e.Item.BackColor = SystemColors.Highlight;
                e.Item.ForeColor = SystemColors.HighlightText;
            }
            else
            {
                // Copied to a local so the null check and the call use the same delegate.
                var updateListItemStyle = UpdateListItemStyle;
                if (updateListItemStyle != null)
                {
                    updateListItemStyle(e.Item, Font);
                }
                else
                {
                    e.Item.ForeColor = SystemColors.WindowText;
                }

                e.Item.BackColor = BackColor;
            }

            base.OnItemSelectionChanged(e);
        }
    }
}
