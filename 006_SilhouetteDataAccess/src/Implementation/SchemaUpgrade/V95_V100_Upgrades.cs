/*
 * Moves a database from schema 95 to 100 by turning one patientRights bit into per-protocol
 * permissions. Every non-deleted staff group with bit 1048576 set is paired with every non-deleted
 * protocol. Each pair gets a StaffGroupProtocolPermission row with rights 7 and modSyncState 1,
 * and the bit is then cleared in all staff groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    internal class V95_V100_Upgrades
    {
        private readonly DatabaseUpgradeItem ctx;

        public V95_V100_Upgrades(DatabaseUpgradeItem ctx)
        {
            if (ctx == null)
                throw new ArgumentNullException("ctx");

            this.ctx = ctx;
        }

        #region Public methods

        public void Run()
        {
            CreateProtocolStaffPermission();
        }

        #endregion

        #region Private methods

        private void CreateProtocolStaffPermission()
        {
            // The join on 1 = 1 is a cross join, so 2 matching groups and 3 protocols give 6
            // pairs. ToList materialises every pair before any insert runs.
            var protocolStaffGroupCombos = ctx.ExecuteQuery(@"select
	                                                            p.id, sg.id
                                                              from
	                                                            staffgroup sg inner join protocol p on 1 = 1
                                                              where
	                                                             ((sg.patientRights & 1048576) <> 0) AND 
                                                               (sg.isDeleted = 0 AND p.isDeleted = 0)").Select(a => new
                                                                                                            {
                                                                                                                ProtocolId = (Guid)a[0],
                                                                                                                StaffGroupId = (Guid)a[1]
                                                                                                            }).ToList();

            foreach (var pmCombo in protocolStaffGroupCombos)
            {
                // The id comes from the text "protocolId|staffGroupId", so each pair gets a stable
                // id.
                var patientMeasurementPermissionId = GuidDeterministic.Create($"{pmCombo.ProtocolId}|{pmCombo.StaffGroupId}");
                var parameters = new Dictionary<string, object>
                                 {
                                     { "@Id", patientMeasurementPermissionId },
                                     { "@ProtocolId", pmCombo.ProtocolId }, { "@StaffGroupId", pmCombo.StaffGroupId },
                                 };

                ctx.ExecuteQuery(@"insert into StaffGroupProtocolPermission(id,protocolFk,staffGroupFk,rights,modSyncState) values (@Id, @ProtocolId, @StaffGroupId, 7, 1)", parameters);
            }

            // Runs after the inserts because the selection depends on this bit. It clears the bit
            // in deleted groups as well.
            ctx.ExecuteNonQuery("update staffgroup set patientRights = (patientRights & ~1048576)");
        }

        #endregion
    }
}
