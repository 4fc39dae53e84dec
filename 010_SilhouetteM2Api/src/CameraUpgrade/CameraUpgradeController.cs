/*
 * Streams the firmware cab file for a camera base version. The upgrade manager picks the latest
 * patch record, persistence maps its cab name to a path on disk, and the file is returned as an
 * octet stream. A missing record and a missing file both log an error and return a bare 500, so
 * the response alone does not show which one failed.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using log4net;
using Microsoft.Web.Http;
using Silhouette.M2.Api.Dtos;

namespace Silhouette.M2.Api.CameraUpgrade
{
    [RoutePrefix("CameraUpgrade")]
    [AllowAnonymous]
    [ApiVersionNeutral]
    public class CameraUpgradeController : ApiController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CameraUpgradeController));

        public CameraUpgradeController(IM2APIPersistence persistence, ICameraUpgradeManager upgradeManager)
        {
            this.persistence = persistence;
            this.upgradeManager = upgradeManager;
        }

        private readonly IM2APIPersistence persistence;
        private readonly ICameraUpgradeManager upgradeManager;

        [HttpGet]
        [Route("")]
        public HttpResponseMessage Get(string baseImageVersion)
        {
            // Null comes back for a null or empty baseImageVersion, and also when no camera patch
            // records exist at all.
            var softwareVersionDto = upgradeManager.GetLatestM2Patch(baseImageVersion);
            if (softwareVersionDto == null)
            {
                Log.Error("No firmware upgrade available.");
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
            
            var imageFilePath = persistence.GetCabInstallPath(softwareVersionDto.CabName);
            if (!File.Exists(imageFilePath))
            {
                Log.Error("Firmware image path not found. Tried: " + imageFilePath);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

            var response = new HttpResponseMessage(HttpStatusCode.OK);
            // FileShare.Read lets several downloads of the same image have the file open at the
            // same time.
            var fileStream = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // StreamContent takes over the stream, and disposing the response disposes it after
            // sending, so closing it here would cut off the download.
            response.Content = new StreamContent(fileStream); //don't dispose
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            return response;
        }
    }
}
