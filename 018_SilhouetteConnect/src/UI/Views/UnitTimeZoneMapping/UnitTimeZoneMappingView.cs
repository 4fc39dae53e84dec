using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NodaTime;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Properties;
using Silhouette.Connect.UI.Components;
using Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion;

namespace Silhouette.Connect.UI.Views.UnitTimeZoneMapping
{
    /// <summary>
    /// Shown when the database upgrade needs to know the time zone of each unit. The user picks one per unit; saving
    /// writes the mapping file the upgrade reads and goes back to the start-up view, which runs the upgrade again.
    /// </summary>
    public class UnitTimeZoneMappingView : ShellView
    {
        private readonly IDateTimeZoneProvider dateTimeZoneProvider;
        private readonly DataGridView grid;
        private readonly NinePatchButton btnSave;
        private IReadOnlyList<UnitListItem> units = Array.Empty<UnitListItem>();

        public UnitTimeZoneMappingView(IDateTimeZoneProvider dateTimeZoneProvider)
        {
            this.dateTimeZoneProvider = dateTimeZoneProvider ?? throw new ArgumentNullException(nameof(dateTimeZoneProvider));

            Title = "Unit time zones";
            BackColor = Color.White;

            var message = new Label
            {
                Dock = DockStyle.Top,
                Height = 48,
                Text = "Choose the time zone of each unit. The database upgrade needs them to convert the stored times.",
            };

            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Unit", ReadOnly = true });
            // ValueMember makes each cell's value the time zone's Id, which BtnSave_Click reads as
            // a string.
            grid.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "Time zone", DisplayMember = nameof(TimeZoneListItem.Name), ValueMember = nameof(TimeZoneListItem.Id) });
            grid.CellValueChanged += (sender, e) => UpdateSaveButton();
            // A combo box cell only raises CellValueChanged once its edit is committed. Committing
            // on every dirty change lets the Save button update as soon as a zone is picked.
            grid.CurrentCellDirtyStateChanged += (sender, e) => grid.CommitEdit(DataGridViewDataErrorContexts.Commit);

            btnSave = new NinePatchButton { Text = Resources.OkButtonLabel, Style = ButtonStyle.Blue, Size = new Size(160, 48), Image = Resources.icon_yes, DisabledImage = Resources.icon_yes_disabled };
            btnSave.Click += BtnSave_Click;
            var btnExit = new NinePatchButton { Text = Resources.ExitButtonLabel, Style = ButtonStyle.Grey, Size = new Size(160, 48), Image = Resources.icon_exit_small, DisabledImage = Resources.icon_exit_small_disabled };
            btnExit.Click += (sender, e) => Shell.ExitApplication();

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 64, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(btnSave);
            buttons.Controls.Add(btnExit);

            // The grid must be added first so that it docks last and fills what the top label and
            // the bottom buttons leave.
            Controls.Add(grid);
            Controls.Add(message);
            Controls.Add(buttons);

            AcceptButton = btnSave;
            CancelButton = btnExit;
        }

        public override bool RequiresExitConfirmation => false;

        protected override void OnDisplayingToUser(object obj)
        {
            base.OnDisplayingToUser(obj);
            try
            {
                // The repository is built each time the view is shown, using the connection string
                // at that moment.
                var repository = new UnitTimeZoneRepository(MachineSettings.Instance.DatabaseConnectionString, dateTimeZoneProvider);
                // Index 1 is the time zone column, the second one added in the constructor.
                var timeZoneColumn = (DataGridViewComboBoxColumn)grid.Columns[1];
                // The choices are set before any row is added so that the combo cells have a list
                // to draw from.
                timeZoneColumn.DataSource = repository.GetTimeZones().ToList();
                units = repository.GetUnits();

                // Clearing stops the rows from doubling when the view is shown again.
                grid.Rows.Clear();
                foreach (UnitListItem unit in units)
                {
                    // A null zone leaves the row unchosen, which keeps Save disabled until every
                    // unit has a zone.
                    grid.Rows.Add(unit.Name, null);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Unable to list the units and time zones", exception);
                this.ErrorMessageBox(Resources.UnitTimeZoneMappingFileNotPresent, Resources.MessageBoxTitleError);
                // Any failure to read units or zones ends the application. The return skips
                // UpdateSaveButton on a grid that may be half filled.
                Shell.ExitApplication();
                return;
            }

            UpdateSaveButton();
        }

        private void UpdateSaveButton()
        {
            // Save is enabled only when every row holds a chosen Id. With no units, All of an
            // empty sequence is true, so Save is enabled and saves an empty list.
            btnSave.Enabled = grid.Rows.Cast<DataGridViewRow>().All(row => row.Cells[1].Value is string);
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // This relies on row i holding unit i. The rows were added in the order of units, and
            // none can be added or deleted.
            var mappings = units.Select((unit, index) => new DataAccess.Implementation.SchemaUpgrade.TimezoneConversion.UnitTimeZoneMapping(unit.Id, (string)grid.Rows[index].Cells[1].Value)).ToList();
            new UnitTimeZoneMappingService(DirectoryManager.CommonProgramDataFolder).SaveMappings(mappings);
            Shell.MoveToPreviousView();
        }
    }
}
