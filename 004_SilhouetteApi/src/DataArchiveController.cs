/*
 * Lists data archives on a version 4.0 route. The class-level attribute limits every action to
 * callers with the admin data-migration product right. GetAll first checks the DataArchive
 * environment switch. When it is off, it answers with a CannotProcess error result without calling
 * the service. When it is on, it returns the service's list through GenerateActionResult.
 * DataArchiveRequest just carries an archive name, an instance name and unit ids.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using log4net;
using Microsoft.Web.Http;
using Silhouette.Api.DataArchive;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/dataarchive")]
    [AuthorizeSilhouetteRights(ProductRights.CanAccessAdminDataMigration)]
    public class DataArchiveController : GaltetecApiController
    {
        private readonly IDataArchiveService dataArchiveService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public DataArchiveController(IDataArchiveService dataArchiveService, IClaimsPrincipalProvider claimsPrincipalProvider)
        {
            this.dataArchiveService = dataArchiveService ?? throw new ArgumentNullException(nameof(dataArchiveService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        }

        [HttpGet]
        [Route("")]
        public IHttpActionResult GetAll()
        {
            if (!EnvironmentVariable.DataArchive.Enabled)
            {
                // GenerateActionResult decides which HTTP status CannotProcess becomes. The error
                // is tagged "Data Archive" with a message saying the feature is off.
                var result = OperationResult.Error(OperationStatus.CannotProcess,
                            new OperationError("Data Archive", "Data Archiving feature is not enabled."));
                return base.GenerateActionResult(result);
            }
            else
            {
                IOperationResult<IList<DataArchiveDto>> result = dataArchiveService.GetAll();
                return GenerateActionResult(result);
            }
        }
    }

    public class DataArchiveRequest
    {
        public string ArchiveName { get; set; }
        public string InstanceName { get; set; }
        public List<Guid> UnitIds { get; set; }
    }
}
