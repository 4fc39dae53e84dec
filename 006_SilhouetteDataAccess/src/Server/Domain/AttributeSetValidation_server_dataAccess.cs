/*
 * Server-side attribute-set-validation data access that hands the data access object to its base
 * class and inherits every query from it.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using Silhouette.Common;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class AttributeSetValidation_server_dataAccess : AttributeSetValidation_dataAccess, IAttributeSetValidation_dataAccess
    {
        public AttributeSetValidation_server_dataAccess(IDataAccess dataAccess)
            : base(dataAccess)
        {}
    }
}
