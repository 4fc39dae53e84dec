/*
 * Server-side assessment-type data access that hands the connection to its base class and inherits
 * all of its queries.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class AssessmentType_server_dataAccess : AssessmentType_dataAccess, IAssessmentType_dataAccess
    {
        public AssessmentType_server_dataAccess(IDataAccess connection)
            : base(connection)
        { }
    }
}
