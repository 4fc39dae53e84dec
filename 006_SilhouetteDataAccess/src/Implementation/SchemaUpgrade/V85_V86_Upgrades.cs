/*
 * Moves a database from schema 85 to 86 by turning one patientRights bit into explicit report
 * permissions. Each staff group with bit 32768 set gets three staffGroupReportPermission rows, one
 * per fixed report type id, with rights 7 and modSyncState 1. The bit is then cleared in every
 * staff group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    internal class V85_V86_Upgrades
    {
        private readonly DatabaseUpgradeItem ctx;

        public V85_V86_Upgrades(DatabaseUpgradeItem ctx)
        {
            if (ctx == null)
                throw new ArgumentNullException("ctx");

            this.ctx = ctx;
        }

        #region Public methods

        public void Run()
        {
            CreateReportPermissions();
        }

        #endregion

        #region Private methods

        private void CreateReportPermission(Guid reportTypeId, Guid staffGroupId)
        {
            // The row id comes from the text "reportTypeId|staffGroupId", so the same pair always
            // maps to the same id.
            var reportPermissionId = GuidDeterministic.Create(string.Format("{0}|{1}", reportTypeId, staffGroupId));

            ctx.ExecuteQuery("insert into staffGroupReportPermission(id,reportTypeFk,staffGroupFk,rights,modSyncState) values (@Id, @ReportTypeId, @StaffGroupId, 7, 1)", 
                             new Dictionary<string, object> { { "@Id", reportPermissionId }, { "@ReportTypeId", reportTypeId }, { "@StaffGroupId", staffGroupId } });
        }

        private void CreateReportPermissions()
        {
            var staffGroups = from staffGroup in ctx.ExecuteQuery("select sg.id from staffgroup sg where (sg.patientRights & 32768) <> 0")
                              select (Guid)staffGroup[0];

            foreach (var staffGroupId in staffGroups)
            {
                // Permissions for Standard/Summary Reports
                CreateReportPermission(new Guid("1ebbd192-1b28-dc11-b27d-0017a4363ee8"), staffGroupId);

                // Permissions for Detail Report
                CreateReportPermission(new Guid("3AE406C0-ED5D-4FA4-8535-604B9C2C79D0"), staffGroupId);

                // Permissions for Picture Log
                CreateReportPermission(new Guid("9b1e129b-1b28-dc11-b27d-0017a4363ee8"), staffGroupId);
            }

            // Clears bit 32768 only after the inserts, because the query above selects groups by
            // that bit. For example, 32769 becomes 1.
            ctx.ExecuteNonQuery("update staffGroup set patientRights = (patientRights & ~32768)");
        }

        #endregion
    }
}
