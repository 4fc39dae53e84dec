/*
 * Moves a database from schema 94 to 95 by having ctx.FindAndDropIndex remove the ViewLog index it
 * locates through ViewLogControlFk.
 */
using System;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    internal class V94_V95_Upgrades
    {
        private readonly DatabaseUpgradeItem ctx;

        public V94_V95_Upgrades(DatabaseUpgradeItem ctx)
        {
            // A null context fails here, at construction, rather than later in Run.
            if (ctx == null)
                throw new ArgumentNullException("ctx");

            this.ctx = ctx;
        }

        #region Public methods

        public void Run()
        {
            ctx.FindAndDropIndex("ViewLog", "ViewLogControlFk");
        }

        #endregion
    }
}
