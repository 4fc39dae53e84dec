/*
 * Exposes units over a versioned HTTP route for reading one unit, listing them by filter, counting
 * them, creating, updating and deleting. Each action passes its input to the injected unit service
 * and turns the operation result into a response. Create and update first check the request body
 * themselves and answer with a validation error before the service is called.
 */
using System;
using System.Collections.Generic;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.Dtos;
using System.Web.Http;
using System.Web.Http.Description;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/unit")]
    public class UnitController : GaltetecApiController
    {
        private readonly IUnitService unitService;

        public UnitController(IUnitService unitService)
        {
            this.unitService = unitService ?? throw new ArgumentNullException(nameof(unitService));
        }

        [HttpGet]
        [Route("{id}")]
        [ResponseType(typeof(UnitDto))]
        [AuthorizeSilhouetteRights(UnitRights.View)]
        public IHttpActionResult Get(Guid id)
        {
            var result = unitService.Get(id);
            return GenerateActionResult(result);
        }

        [HttpGet]
        [ResponseType(typeof(IReadOnlyList<UnitDto>))]
        [Route("")]
        public IHttpActionResult Get(UnitListFilter filter = UnitListFilter.All)
        {
            var result = unitService.Get(filter);
            return GenerateActionResult(result);
        }

        [HttpGet]
        [Route("unitcount")]
        [AuthorizeSilhouetteRights(UnitRights.View)]
        public IHttpActionResult GetUnitCount()
        {
            var result = unitService.Count();
            return GenerateActionResult(result);
        }

        [HttpPost]
        [ResponseType(typeof(UnitDto))]
        [Route("")]
        [AuthorizeSilhouetteRights(UnitRights.CanManage)]
        public IHttpActionResult Post([FromBody] UnitDto unit)
        {
            // A missing or unreadable body binds to null, so this check comes before any field is
            // read.
            if (unit == null)
            {
                var error = OperationResult.Error(OperationStatus.ValidationError,
                    new OperationError("UnitDto", "A Unit must be provided."));
                return GenerateActionResult(error);
            }

            // An id in the body is refused here, and the caller is pointed to Put for updates.
            if (unit.Id != null)
            {
                var error = OperationResult.Error(OperationStatus.ValidationError,
                    new OperationError("Id",
                        "Please do not provide an Id when saving a new unit. Use Put to update."));
                return GenerateActionResult(error);
            }

            var result = unitService.Create(unit);
            return GenerateActionResult(result);
        }

        [HttpPut]
        [ResponseType(typeof(UnitDto))]
        [Route("{id}")]
        [AuthorizeSilhouetteRights(UnitRights.CanManage)]
        public IHttpActionResult Put(Guid id, [FromBody] UnitDto unit)
        {
            if (unit == null)
            {
                var error = OperationResult.Error(OperationStatus.ValidationError,
                    new OperationError("UnitDto", "A Unit must be provided."));
                return GenerateActionResult(error);
            }

            // Update needs the body's id; the service is given only the body.
            if (unit.Id == null)
            {
                var error = OperationResult.Error(OperationStatus.ValidationError,
                    new OperationError("Id", "An Id must be provided to update a Unit."));
                return GenerateActionResult(error);
            }

            var result = unitService.Update(unit);
            return GenerateActionResult(result);
        }

        [HttpDelete]
        [Route("{id}")]
        [AuthorizeSilhouetteRights(UnitRights.CanManage)]
        public IHttpActionResult Delete(Guid id)
        {
            // The service's result, success or failure, is passed straight back through
            // GenerateActionResult.
            var result = unitService.Delete(id);
            return GenerateActionResult(result);
        }

    }
}
