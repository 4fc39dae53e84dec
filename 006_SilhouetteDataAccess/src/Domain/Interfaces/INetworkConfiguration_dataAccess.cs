/*
 * Adds a full listing and a lookup by description to the network configuration row base.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface INetworkConfiguration_dataAccess : IDataAccessBase<NetworkConfiguration_rowdata>
	{
        List<NetworkConfiguration_rowdata> SelectAll();

        /// <summary>
        /// Returns a NetworkConfiguration, not the row type that SelectAll yields.
        /// </summary>
        NetworkConfiguration SelectByDescription(string description);
	}
}
