/*
 * Exposes fiducial types under the versioned route v{version}/fiducial for API version 4.0. Each
 * action passes its input straight to IFiducialTypeService and turns the returned result into an
 * HTTP response with GenerateActionResult, so status codes and error shapes come from that
 * inherited method. Only the write actions (create, update, make-default and delete) carry the
 * licensed-resource and organisation-rights attributes; the two reads have none.
 */
namespace Silhouette.Api.StructureFromMotion
{
	using System;
	using System.Collections.Generic;
	using System.Web.Http;
	using System.Web.Http.Description;

	using Microsoft.Web.Http;

	using Silhouette.Api.Security.Authorization;
	using Silhouette.Common.OperationHandling;
	using Silhouette.DataAccess;
	using Silhouette.DataAccess.Domain;

	[ApiVersion("4.0")]
	[RoutePrefix("v{version:apiVersion}/fiducial")]
	public class FiducialTypeController : GaltetecApiController
	{
		private readonly IFiducialTypeService fiducialTypeService;

		public FiducialTypeController(IFiducialTypeService fiducialTypeService)
		{
			this.fiducialTypeService = fiducialTypeService ?? throw new ArgumentNullException(nameof(fiducialTypeService));
		}

		/// <summary>
		/// includeDisabled is a simple type, so Web API binds it from the query string, and the
		/// service decides what it filters.
		/// </summary>
		[HttpGet]
		[Route("")]
		[ResponseType(typeof(IList<FiducialTypeDto>))]
		public IHttpActionResult Get(bool includeDisabled)
		{
			var result = this.fiducialTypeService.GetAll(includeDisabled);

			return this.GenerateActionResult(result);
		}

		/// <summary>
		/// The {id} template separates this lookup from the list route, even though both use GET.
		/// </summary>
		[HttpGet]
		[Route("{id}")]
		[ResponseType(typeof(FiducialTypeDto))]
		public IHttpActionResult Get(Guid id)
		{
			var result = this.fiducialTypeService.Get(id);

			return this.GenerateActionResult(result);
		}

		[HttpPost]
		[Route("")]
		[AuthorizeLicensedResource(LicensedFeature.Analysis, LicensedFeature.Documentation)]
		[AuthorizeSilhouetteRights(OrganizationRights.NewFeaturesBeta)]
		[ResponseType(typeof(FiducialTypeDto))]
		public IHttpActionResult Create([FromBody] FiducialTypeDto fiducialTypeDto)
		{
			var result = this.fiducialTypeService.Create(fiducialTypeDto);

			return this.GenerateActionResult(result);
		}

		/// <summary>
		/// The id comes from the route and the DTO from the body, and both are handed to the
		/// service unchanged.
		/// </summary>
		[HttpPut]
		[Route("{id}")]
		[AuthorizeLicensedResource(LicensedFeature.Analysis, LicensedFeature.Documentation)]
		[AuthorizeSilhouetteRights(OrganizationRights.NewFeaturesBeta)]
		[ResponseType(typeof(FiducialTypeDto))]
		public IHttpActionResult Update(Guid id, [FromBody] FiducialTypeDto fiducialUpdateDto)
		{
			var result = this.fiducialTypeService.Update(id, fiducialUpdateDto);

			return this.GenerateActionResult(result);
		}

		/// <summary>
		/// The extra "make-default" segment keeps this PUT from clashing with Update on "{id}".
		/// </summary>
		[HttpPut]
		[Route("{id}/make-default")]
		[AuthorizeLicensedResource(LicensedFeature.Analysis, LicensedFeature.Documentation)]
		[AuthorizeSilhouetteRights(OrganizationRights.NewFeaturesBeta)]
		[ResponseType(typeof(FiducialTypeDto))]
		public IHttpActionResult MakeDefault(Guid id)
		{
			var result = this.fiducialTypeService.MakeDefault(id);

			return this.GenerateActionResult(result);
		}

		/// <summary>
		/// Declared with a void response type, so API descriptions show no body for a successful
		/// delete.
		/// </summary>
		[HttpDelete]
		[Route("{id}")]
		[AuthorizeLicensedResource(LicensedFeature.Analysis, LicensedFeature.Documentation)]
		[AuthorizeSilhouetteRights(OrganizationRights.NewFeaturesBeta)]
		[ResponseType(typeof(void))]
		public IHttpActionResult Delete(Guid id)
		{
			var result = this.fiducialTypeService.Delete(id);

			return this.GenerateActionResult(result);
		}
	}
}
