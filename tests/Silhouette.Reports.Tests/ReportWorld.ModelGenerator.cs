using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Reports.SingleAssessment;

namespace Silhouette.Reports.Tests
{
    internal sealed partial class ReportWorld
    {
        /// <summary>
        /// Each read builds a new generator from the world's stubs and the real system clock.
        /// </summary>
        public ModelGenerator ModelGenerator => new ModelGenerator(
            SystemClock.Instance,
            new Silhouette.DataAccess.TextTemplateBuilder(Loader, Calculator, Stub.Of<IAssessmentRepository>(), PatientNotes),
            new PatientDemographicService(Loader, PatientNotes));
    }
}
