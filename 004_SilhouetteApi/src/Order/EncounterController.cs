/*
 * Exposes encounters over versioned HTTP routes: GET by id reads one encounter and POST creates
 * one. Each action hands the work to the encounter service and turns the service's operation
 * result into an HTTP response through GenerateActionResult.
 */
using Microsoft.Web.Http;
using Silhouette.Common.OperationHandling;
using System;
using System.Web.Http;
using System.Web.Http.Description;

namespace Silhouette.Api.Order
{
	[ApiVersion("4.0")]
	[RoutePrefix("v{version:apiVersion}/encounter")]
	public class EncounterController : GaltetecApiController
	{
		private readonly IEncounterService encounterService;

		public EncounterController(IEncounterService encounterService)
		{
			this.encounterService = encounterService ?? throw new ArgumentNullException(nameof(encounterService));
		}

		[HttpGet]
		[Route("{id}")]
		[ResponseType(typeof(EncounterDto))]
		public IHttpActionResult Get(Guid id)
		{
			var result = encounterService.Get(id);
			return GenerateActionResult(result);
		}

		[HttpPost]
		[Route("")]
		[ResponseType(typeof(EncounterDto))]
		public IHttpActionResult Post([FromBody]EncounterDto encounter)
		{
			// A request with no body binds to null and gets a 400 response before the service is
			// called.
			if (encounter == null)
			{
				return BadRequest();
			}

			var result = encounterService.CreateEncounter(encounter);
			return GenerateActionResult(result);
		}
	}
}
