/*
 * Server-side attribute-type data access that passes the data access object to its base class and
 * adds no members of its own.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using Silhouette.Common;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class AttributeType_server_dataAccess : AttributeType_dataAccess, IAttributeType_dataAccess
    {
        public AttributeType_server_dataAccess(IDataAccess dataAccess)
            : base(dataAccess)
        {
        }
    }
}
