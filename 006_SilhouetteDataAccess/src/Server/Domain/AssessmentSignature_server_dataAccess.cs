/*
 * Passes the connection and an optional clock, null when omitted, straight to the inherited
 * assessment-signature data access, and adds no queries.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using NodaTime;

    internal class AssessmentSignature_server_dataAccess : AssessmentSignature_dataAccess, IAssessmentSignature_dataAccess
    {
        public AssessmentSignature_server_dataAccess(IDataAccess connection, IClock clock = null)
            : base(connection, clock)
        { }
    }
}
