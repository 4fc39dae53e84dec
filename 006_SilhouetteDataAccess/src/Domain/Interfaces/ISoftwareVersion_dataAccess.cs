/*
 * Declares data access for software version rows, adding to the base operations a lookup filtered
 * by the DeviceType enum from Silhouette.Common.
 */
using System.Collections.Generic;
using Silhouette.Common;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ISoftwareVersion_dataAccess : IDataAccessBase<SoftwareVersion_rowdata>
    {
        List<SoftwareVersion_rowdata> SelectByDeviceType(DeviceType deviceType);
    }
}
