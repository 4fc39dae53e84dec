/*
 * Exposes versioned HTTP endpoints for listing, reading, creating, updating and deleting camera
 * network settings. Each action checks the request shape, passes the work to the injected
 * ICameraNetworkService, and turns the returned operation result into an HTTP response with
 * GenerateActionResult. The single-item read and all write actions require the Admin organization
 * right. The paged list action has no such attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using OperationHandling = Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin;

[ApiVersion("4.0")]
[RoutePrefix("v{version:apiVersion}/cameranetwork")]
public class CameraNetworkController : GaltetecApiController
{
    /// <summary>
    /// Injected service that does every lookup, validation and write. The constructor rejects null
    /// so no action has to check it.
    /// </summary>
    private readonly ICameraNetworkService cameraNetworkService;

    public CameraNetworkController(ICameraNetworkService cameraNetworkService)
    {
        this.cameraNetworkService = cameraNetworkService ?? throw new ArgumentNullException(nameof(cameraNetworkService));
    }

    [HttpGet]
    [Route("")]
    [ResponseType(typeof(IList<CameraNetworkDto>))]
    public IHttpActionResult Get(int page = 0, int pageSize = Constants.DefaultPageSize)
    {
        var result = cameraNetworkService.Get(page, pageSize);

        // On success the page is returned with paging data. The count passed is the size of the
        // fetched page, so a page holding 7 items reports 7. A failed result is mapped to its
        // error response instead.
        return result.Success
            ? this.PagedOk(result.Result, page, pageSize, result.Result.Count)
            : this.GenerateActionResult(result);
    }

    [HttpGet]
    [Route("{id}")]
    [AuthorizeSilhouetteRights(OrganizationRights.Admin)]
    public IHttpActionResult Get(Guid id)
    {
        var result = cameraNetworkService.Get(id);
        return this.GenerateActionResult(result);
    }

    [HttpPost]
    [Route("")]
    [AuthorizeSilhouetteRights(OrganizationRights.Admin)]
    [ResponseType(typeof(CameraNetworkDto))]
    public IHttpActionResult Post(CameraNetworkDto cameraNetwork)
    {
        // A missing or unreadable body binds as null. Answering Invalid here keeps the service
        // from being called with no network.
        if (cameraNetwork == null)
        {
            var operationError = OperationHandling.OperationResult.Error(OperationStatus.Invalid,
                new OperationError(nameof(CameraNetworkDto), "A Camera network must be provided."));
            return GenerateActionResult(operationError);
        }

        // New networks get their id from the repository, so a body that already carries an Id is
        // rejected rather than silently ignored.
        if (cameraNetwork.Id.HasValue)
        {
            var operationError = OperationHandling.OperationResult.Error(OperationStatus.Invalid,
                new OperationError(nameof(CameraNetworkDto.Id), $"Please do not provide an Id when saving a new camera network. Use Put to update."));
            return GenerateActionResult(operationError);
        }

        var result = cameraNetworkService.Create(cameraNetwork);
        return this.GenerateActionResult(result);
    }

    [HttpPut]
    [Route("{id}")]
    [AuthorizeSilhouetteRights(OrganizationRights.Admin)]
    [ResponseType(typeof(CameraNetworkDto))]
    public IHttpActionResult Put(Guid id, CameraNetworkDto cameraNetwork)
    {
        // The same three body checks run in order before any service call: the body must be
        // present, it must have an Id, and that Id must match the route.
        if (cameraNetwork == null)
        {
            var operationError = OperationHandling.OperationResult.Error(OperationStatus.Invalid,
                new OperationError(nameof(CameraNetworkDto), "A Camera Network must be provided."));
            return GenerateActionResult(operationError);
        }

        if (!cameraNetwork.Id.HasValue)
        {
            var operationError = OperationHandling.OperationResult.Error(OperationStatus.Invalid,
                new OperationError(nameof(CameraNetworkDto.Id), $"An Id must be provided to update a camera network."));
            return GenerateActionResult(operationError);
        }

        // The service updates by the body's Id, not the route value. This check makes sure a PUT
        // to one URL cannot change a different network.
        if (cameraNetwork.Id.Value != id)
        {
            var operationError = OperationHandling.OperationResult.Error(OperationStatus.Invalid,
                new OperationError(nameof(CameraNetworkDto.Id), $"The Id in the body must match the Id in the route."));
            return GenerateActionResult(operationError);
        }

        var result = cameraNetworkService.Update(cameraNetwork);
        return this.GenerateActionResult(result);
    }

    [HttpDelete]
    [Route("{id}")]
    [AuthorizeSilhouetteRights(OrganizationRights.Admin)]
    public IHttpActionResult Delete(Guid id)
    {
        // The service answers NotFound for an unknown id and Invalid when its validator objects.
        // Otherwise it deletes and returns a plain success.
        var result = cameraNetworkService.Delete(id);
        return GenerateActionResult(result);
    }
}
