/*
 * Exposes POST and PUT on the versioned patientnotes route for PatientNotesDto bodies, requiring
 * the patient Create and Update rights respectively. Both actions hand the body straight to
 * IPatientService and turn its operation result into the HTTP response with GenerateActionResult;
 * no request checks are made here.
 */
using System;
using System.Web.Http;
using log4net;
using Microsoft.Web.Http;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Patient;
using Silhouette.Api.Security.Authorization;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Assessment
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/patientnotes")]
    public class PatientNotesController : GaltetecApiController
    {
        private readonly IPatientService patientService;

        public PatientNotesController(IPatientService patientService)
        {
            this.patientService = patientService ?? throw new ArgumentNullException(nameof(patientService));
        }

        [Route("")]
        [HttpPost]
        [AuthorizeSilhouetteRights(PatientRights.Create)]
        public IHttpActionResult Post(PatientNotesDto patientNote)
        {
            // Null bodies and note validation are not checked here and rest with the service.
            var result = patientService.Create(patientNote);
            return GenerateActionResult(result);
        }

        [AuthorizeSilhouetteRights(PatientRights.Update)]
        [Route("")]
        [HttpPut]
        public IHttpActionResult Put(PatientNotesDto patientNote)
        {
            var result = patientService.Update(patientNote);
            return GenerateActionResult(result);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(PatientNotesController));
    }
}
