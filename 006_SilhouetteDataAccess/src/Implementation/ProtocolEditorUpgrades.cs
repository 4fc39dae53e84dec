/*
 * Adds editor node position columns to the ProtocolItem and Protocol tables and a first-step
 * reference column to Protocol, then fills that reference for every existing protocol and finally
 * makes it NOT NULL. All work goes through the supplied upgrade context, and the steps must run in
 * this order because the column has to exist and be filled before it can refuse nulls. A
 * protocol's start item is the first item returned that has no incoming flow. If any protocol has
 * no such item, the run throws before the column is changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation
{
    class ProtocolEditorUpgrades
    {
        private readonly DatabaseUpgradeItem ctx;

        public ProtocolEditorUpgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        public void Run()
        {
            // add columns to ProtocolItem and Protocol tables
            ctx.ExecuteNonQuery(@"ALTER TABLE ProtocolItem ADD
                                editorNodeX int NOT NULL DEFAULT(0),
                                editorNodeY int NOT NULL DEFAULT(0)");

            // firstProtocolStepFk is added as nullable because existing rows have no value yet; it
            // only becomes NOT NULL after the loop below has set it for each protocol.
            ctx.ExecuteNonQuery(@"ALTER TABLE Protocol ADD
                                firstProtocolStepFk uniqueidentifier NULL,
                                editorStartNodeX int NOT NULL DEFAULT(0),
                                editorStartNodeY int NOT NULL DEFAULT(0)");

            // fill in the missing node positions
            var rows = ctx.ExecuteQuery("select id from protocol");
            foreach (var row in rows)
            {
                var id = (Guid)row[0];

                // get all the items for each protocol
                var items = ctx.ExecuteQuery("select id from protocolitem where protocolfk = @id", 
                    new Dictionary<string, object>() { { "@id", id } });

                // Guid.Empty means no start item has been found. It stays that way when the
                // protocol has no items, or when every item has an incoming flow (for example a
                // loop A→B→A).
                Guid initial = Guid.Empty;
                foreach (var item in items)
                {
                    var itemId = (Guid)item[0];

                    // choose first one that doesn't have an incoming node
                    var incoming = ctx.ExecuteScalar<int>("select count(*) from protocolflow where protocolItemToFk = @id", 
                        new Dictionary<string, object>() { { "@id", itemId } });

                    // The item query has no ORDER BY, so when several items lack incoming flows,
                    // the one chosen depends on the order the database returns rows in.
                    if (incoming == 0)
                    {
                        initial = itemId;
                        break;
                    }

                }
                if (initial != Guid.Empty)
                {
                    // set the first step for each protocol to the initial node, if we found one
                    ctx.ExecuteNonQuery("update protocol set firstProtocolStepFk = @stepId where id = @id",
                        new Dictionary<string, object>() { { "@id", id }, { "@stepid", initial } } );
                }
                else
                {
                    // Throwing here aborts Run before the final ALTER, so no protocol is left
                    // without a start step.
                    throw new ApplicationException(string.Format("Cannot find start item for protcol '{0}'", id));
                }

            }

            // change column to NOT NULL
            ctx.ExecuteNonQuery("alter table Protocol alter column firstProtocolStepFk uniqueidentifier NOT NULL");
        }
    }
}
