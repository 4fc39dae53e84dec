/*
 * Serves the default patient shortlist criteria over versioned HTTP routes. GET reads the stored
 * defaults and PUT replaces them; both hand the work to the injected service and turn its
 * operation result into a response with GenerateActionResult. Only the PUT carries a rights
 * attribute, which requires MaintainShortList.
 */
using System;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.PatientShortlistCriteria
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/patientshortlistcriteria")]
    public class PatientShortlistCriteriaController : GaltetecApiController
    {
        private readonly IPatientShortlistCriteriaService patientShortlistCriteriaService;
        private readonly Silhouette.Shared.Security.IClaimsPrincipalProvider claimsPrincipalProvider;

        public PatientShortlistCriteriaController(
            IPatientShortlistCriteriaService patientShortlistCriteriaService,
            Silhouette.Shared.Security.IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.patientShortlistCriteriaService = patientShortlistCriteriaService ?? throw new ArgumentNullException(nameof(patientShortlistCriteriaService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }

        /* Default Endpoints */
        [HttpGet]
        [Route("default")]
        public IHttpActionResult GetForDefault()
        {
            var result = patientShortlistCriteriaService.GetDefaultShortlistCriteria();
            return GenerateActionResult(result);
        }

        /// <summary>
        /// Range checks on the day values happen in the service, which returns a validation failure
        /// instead of saving. Units in the body is ignored here, because only the three day values
        /// are passed on when the defaults are saved.
        /// </summary>
        [HttpPut]
        [Route("default")]
        [AuthorizeSilhouetteRights(OrganizationRights.MaintainShortList)]
        public IHttpActionResult PutForDefaults(PatientShortlistCriteriaDto input)
        {
            var result = patientShortlistCriteriaService.SaveDefaultShortlistCriteria(input);
            return GenerateActionResult(result);
        }
    }

    /// <summary>
    /// Holds the three day windows, plus unit ids that the service fills only for one user's own
    /// criteria. For the defaults, Units comes from the mapper alone.
    /// </summary>
    public class PatientShortlistCriteriaDto
    {
        public int AssignedToUnitWithinDays { get; set; }
        public int PinsExpireAfterDays { get; set; }
        public int ViewedWithinDays { get; set; }
        public Guid[] Units { get; set; }
    }
}
