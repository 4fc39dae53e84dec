/*
 * Exposes POST v{version}/sync/patientviewlogs for API version 4.0. A missing body is rejected
 * with 400. Otherwise the batch goes to the synchronisation service and the action returns 200,
 * even when some entries failed and were only logged.
 */
using System.Web.Http;

using Microsoft.Web.Http;

namespace Silhouette.Api.Sync
{
	[ApiVersion("4.0")]
	[RoutePrefix("v{version:apiVersion}/sync")]
	public class SyncController : GaltetecApiController
	{
		private readonly IApiSynchronisationService apiSynchronisationService;

		public SyncController(IApiSynchronisationService apiSynchronisationService)
		{
			this.apiSynchronisationService = apiSynchronisationService ?? throw new System.ArgumentNullException(nameof(apiSynchronisationService));
		}

		[HttpPost]
		[Route("patientviewlogs")]
		public IHttpActionResult PostViewLogs([FromBody] PatientViewLogsDto logs)
		{
			if (logs == null)
			{
				return BadRequest();
			}

			this.apiSynchronisationService.SyncPatientViewLogs(logs);

			return Ok();
		}
	}
}
