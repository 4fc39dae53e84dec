/*
 * Applies one schema upgrade step through the given DatabaseUpgradeItem. It replaces the
 * constraint on PatientIdentifierType's name column, adds a fixed staff group and its report
 * permission when that group is absent, and reshapes DevicePatient and Patient columns, in that
 * order.
 */
using Dapper;
using log4net;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation
{
    internal class V160_V161_Upgrades
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(V160_V161_Upgrades));

        private readonly DatabaseUpgradeItem ctx;

        public V160_V161_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        public void Run()
        {
            ctx.ExecuteNonQuery($"alter table PatientIdentifierType drop constraint IX_PatientIdentifierType_name");

            // Only server databases get a nonclustered index on name after the constraint is
            // dropped; others are left without this index.
            if (ctx.IsServer == true)
            {
                ctx.ExecuteNonQuery($"create NONCLUSTERED INDEX IX_PatientIdentifierType_name on PatientIdentifierType( [name] )");
            }

            AddSupportGroupIfDoesntExist();
            UpdateDevicePatients();
        }

        private void UpdateDevicePatients()
        {
            // NOT NULL together with DEFAULT (0) fills existing rows with 0, so the ALTER succeeds
            // on a table that already has data.
            ctx.ExecuteNonQuery("ALTER TABLE DevicePatient ADD addedManually BIT NOT NULL DEFAULT (0)");

            // The foreign key is dropped first because SQL Server won't drop a column that a
            // constraint still references.
            ctx.DropConstraint("DevicePatient", "FK_DevicePatient_StaffUser", "dbo");
            ctx.DropColumn("DevicePatient", "staffUserFk", "dbo");

            // The constraint is located by table and column name, so it can be removed before its
            // column.
            ctx.FindAndDropConstraint("Patient", "addedViaSync");
            ctx.DropColumn("Patient", "addedViaSync", "dbo");
        }

        private void AddSupportGroupIfDoesntExist()
        {
            // The existence check keeps a rerun from inserting a duplicate group id.
            var count = ctx.ExecuteScalar<int>($"SELECT count(*) FROM StaffGroup WHERE id = '627BE3E3-7481-4EBF-8037-5849904C3675'");
            if (count == 0)
            {
                ctx.ExecuteNonQuery($@"INSERT INTO StaffGroup(id, name, description, productRights, patientRights, userRights, groupRights, organizationRights, unitRights, forcePasswordReset) 
                                      VALUES ('627BE3E3-7481-4EBF-8037-5849904C3675', 'GALTETEC Medical Support', 'For use by GALTETEC Medical Support staff', 8191, 208518398, 7, 7, 511, 7, 0)");

                // The permission row is inserted only together with a new group, so a group that
                // already exists keeps its permissions unchanged.
                ctx.ExecuteNonQuery($"INSERT INTO StaffGroupReportPermission(id, reportTypeFk, staffGroupFk, rights) VALUES ('3E711086-B5FA-4375-AF6B-659D1102A0B4', '1EBBD192-1B28-DC11-B27D-0017A4363EE8', '627BE3E3-7481-4EBF-8037-5849904C3675', 1)");
            }
        }
    }
}
