/*
 * Exposes Admin-only HTTP endpoints to read and replace the Star2 scanner timer settings under the
 * star2timers route. Both actions hand off to IScannerSettingsService and turn its operation
 * result into an HTTP response.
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
[RoutePrefix("v{version:apiVersion}/star2timers")]
public class ScannerSettingsController : GaltetecApiController
{
    private readonly IScannerSettingsService scannerService;

    public ScannerSettingsController(IScannerSettingsService networkService)
    {
        scannerService = networkService ?? throw new ArgumentNullException(nameof(networkService));
    }

    [HttpGet]
    [Route("")]
    [AuthorizeSilhouetteRights(OrganizationRights.Admin)]
    [ResponseType(typeof(Star2TimersDto))]
    public IHttpActionResult Get()
    {
        // Missing or unparsable stored values come back as the service's defaults, so this read
        // does not fail on bad configuration.
        var timersResp = scannerService.GetTimers();

        return GenerateActionResult(timersResp);
    }

    [HttpPut]
    [Route("")]
    [AuthorizeSilhouetteRights(OrganizationRights.Admin)]
    [ResponseType(typeof(Star2TimersDto))]
    public IHttpActionResult Put([FromBody] Star2TimersDto star2TimersDto)
    {
        // A missing body is answered as Invalid before the service is called.
        if (star2TimersDto == null)
        {
            var operationError = OperationHandling.OperationResult.Error(OperationStatus.Invalid,
                new OperationError(nameof(CameraNetworkDto), "A Star2 Timers must be provided."));
            return GenerateActionResult(operationError);
        }

        // A successful update returns the timers as read back from the configuration store after
        // writing.
        var result = scannerService.Update(star2TimersDto);
        return GenerateActionResult(result);
    }
}
