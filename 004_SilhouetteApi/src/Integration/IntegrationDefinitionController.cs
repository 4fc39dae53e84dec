/*
 * Serves every integration definition as one zip download. It fills an in-memory stream through
 * IIntegrationDefinitionService and, on success, returns it as an attachment named
 * IntegrationDefinitions.zip; on failure the operation result is turned into the response instead.
 */
using System;
using System.IO;
using Microsoft.Web.Http;
using System.Net.Http;
using System.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.DataAccess;

namespace Silhouette.Api.Integration;

[ApiVersion("4.0"), RoutePrefix("v{version:apiVersion}/integrationdefinition")]
[AuthorizeLicensedResource(LicensedFeature.Integration)]
public class IntegrationDefinitionController : GaltetecApiController
{
    private readonly IIntegrationDefinitionService definitionService;

    public IntegrationDefinitionController(IIntegrationDefinitionService definitionService)
    {
        this.definitionService = definitionService ?? throw new ArgumentNullException(nameof(definitionService));
    }

    [HttpGet, Route("")]
    public HttpResponseMessage GetDefinitions()
    {
        var ms = new MemoryStream();
        var result = definitionService.GetAssessmentDefinitions(ms); 
        // Writing the archive leaves the stream positioned at its end, so it is rewound for the
        // attachment to be read from the first byte.
        ms.Seek(0, SeekOrigin.Begin);

        return result.Success ? GetResponseWithAttachment(ms, "IntegrationDefinitions.zip") : CreateHttpResponseMessage(result);
    }
}
