/*
 * Server-side attribute-set data access that passes the data access object to its base class and
 * adds no members of its own.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using Silhouette.Common;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class AttributeSet_server_dataAccess : AttributeSet_dataAccess, IAttributeSet_dataAccess
    {
        public AttributeSet_server_dataAccess(IDataAccess dataAccess)
            : base(dataAccess)
        {
        }
    }
}
