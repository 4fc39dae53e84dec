using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// A list of patients with a filter box above it. Typing in the box shows only the patients whose name,
    /// identifier or unit contain the text; with check boxes shown, patients are picked by checking them.
    /// </summary>
    public class PatientFilterControl : UserControl
    {
        private readonly TextBox txtFilter;
        private readonly PatientListView lvPatients;
        private PatientDetailsEx[] patients = Array.Empty<PatientDetailsEx>();
        /// <summary>
        /// Set while the control changes checks itself, so ItemChecked raises no event per item.
        /// One event with a null patient follows instead.
        /// </summary>
        private bool reloading;

        public PatientFilterControl()
        {
            txtFilter = new TextBox { Dock = DockStyle.Top };
            txtFilter.TextChanged += (sender, e) => ReloadList();

            lvPatients = new PatientListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
            };
            lvPatients.Columns.Add("Name", 220);
            lvPatients.Columns.Add("ID", 120);
            lvPatients.Columns.Add("Unit", 140);
            lvPatients.ItemChecked += LvPatients_ItemChecked;

            // Docking works from the last added control first, so the filter box, added after the
            // list, takes the top and the list fills the rest.
            Controls.Add(lvPatients);
            Controls.Add(txtFilter);
        }

        public event EventHandler<PatientEventArgs> PatientSelectionChanged;

        /// <summary>
        /// The patients of the list; never null. Setting it shows the new list.
        /// </summary>
        public PatientDetailsEx[] Patients
        {
            get => patients;
            set
            {
                // null becomes an empty array, so Patients is never null.
                patients = value ?? Array.Empty<PatientDetailsEx>();
                ReloadList();
            }
        }

        public bool AllowMultiSelect
        {
            get => lvPatients.MultiSelect;
            set => lvPatients.MultiSelect = value;
        }

        public bool ShowCheckboxes
        {
            get => lvPatients.CheckBoxes;
            set => lvPatients.CheckBoxes = value;
        }

        /// <summary>
        /// Copied to an array, so a caller enumerating it is not affected when the items are
        /// rebuilt.
        /// </summary>
        public IEnumerable<PatientDetailsEx> CheckedPatients =>
            lvPatients.Items.Cast<ListViewItem>().Where(item => item.Checked).Select(item => (PatientDetailsEx)item.Tag).ToArray();

        public int CheckedPatientCount => lvPatients.CheckedItems.Count;

        public void CheckAllPatients() => SetAllChecked(true);

        public void UncheckAllPatients() => SetAllChecked(false);

        /// <summary>
        /// Shows the patients that match the filter, keeping the checks of those still shown.
        /// </summary>
        public void ReloadList()
        {
            // Checked ids are read before the items are cleared. A patient hidden by the filter
            // comes back unchecked when shown again.
            var checkedIds = new HashSet<Guid>(CheckedPatients.Select(patient => patient.Id));
            // Surrounding spaces are ignored, and an empty filter shows every patient.
            var filter = txtFilter.Text.Trim();

            reloading = true;
            // Stops the list from redrawing for each added item.
            lvPatients.BeginUpdate();
            try
            {
                lvPatients.Items.Clear();
                // Sorted by display name, so the order does not follow the order of Patients.
                foreach (var patient in patients.Where(patient => Matches(patient, filter)).OrderBy(patient => patient.DisplayName))
                {
                    var item = new ListViewItem(new[] { patient.DisplayName, patient.DomainId ?? string.Empty, patient.UnitName ?? string.Empty })
                    {
                        Tag = patient,
                        Checked = checkedIds.Contains(patient.Id),
                    };
                    lvPatients.Items.Add(item);
                }
            }
            finally
            {
                // In finally, so a failure while filling still leaves the list drawing and check
                // events enabled.
                lvPatients.EndUpdate();
                reloading = false;
            }

            // Raised even when no check changed. The null patient tells handlers to reread the
            // whole selection.
            PatientSelectionChanged?.Invoke(this, new PatientEventArgs(null));
        }

        private static bool Matches(PatientDetailsEx patient, string filter)
        {
            if (filter.Length == 0)
            {
                return true;
            }

            // A null identifier or unit never matches, and matching ignores case under the current
            // culture. For example, "smi" matches "Smith, Anna".
            return new[] { patient.DisplayName, patient.DomainId, patient.UnitName }
                .Any(value => value != null && value.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        private void SetAllChecked(bool isChecked)
        {
            reloading = true;
            try
            {
                foreach (ListViewItem item in lvPatients.Items)
                {
                    item.Checked = isChecked;
                }
            }
            finally
            {
                reloading = false;
            }

            PatientSelectionChanged?.Invoke(this, new PatientEventArgs(null));
        }

        private void LvPatients_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (!reloading)
            {
                // Tag always holds the PatientDetailsEx set when the item was built.
                PatientSelectionChanged?.Invoke(this, new PatientEventArgs((PatientDetailsEx)e.Item.Tag));
            }
        }
    }
}
