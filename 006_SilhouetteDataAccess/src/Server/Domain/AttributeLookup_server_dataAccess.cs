/*
 * Server-side attribute-lookup data access that gives its base class the data access object and
 * adds no queries of its own.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using Silhouette.Common;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;


    internal class AttributeLookup_server_dataAccess : AttributeLookup_dataAccess, IAttributeLookup_dataAccess
    {
        public AttributeLookup_server_dataAccess(IDataAccess dataAccess)
            : base(dataAccess)
        {}
    }
}
