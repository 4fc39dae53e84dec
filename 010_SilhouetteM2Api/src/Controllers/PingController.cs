/*
 * Answers connectivity checks. GET returns the server time and application type. POST also returns
 * the latest firmware patch version and checksum for the camera's base version, along with camera
 * settings from persistence. When the application type reports a USB connection, both actions
 * require a browser session registered under the wired session id and otherwise return 401. Under
 * SightVisionView, the posted camera info is also kept in LastPingReceived.Info.
 */
using System;
using System.Web.Http;
using log4net;
using Microsoft.Web.Http;
using Silhouette.Common;
using Silhouette.Common.M2;
using Silhouette.Common.Util;
using Silhouette.M2.Api.CameraUpgrade;
using Silhouette.M2.Api.Services;
using Silhouette.M2.Api.SignalR;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.Controllers
{
    /// <summary>
    /// Controller that can be hit to test connectivity. This controller is accessible by anonymous methods.
    /// </summary>
    [RoutePrefix("Ping")]
    [AllowAnonymous]
    [ApiVersionNeutral]
    public class PingController : ApiController
    {
        private readonly ICameraUpgradeManager upgradeManager;
        private readonly IBrowserSessionManager browserSessionManager;
        private readonly IM2APIPersistence apiPersistence;
        private readonly ApplicationType applicationType;
        private static readonly ILog Log = LogManager.GetLogger(typeof(PingController));

        public PingController(ICameraUpgradeManager upgradeManager, IApplicationTypeResolver applicationTypeResolver,
            IBrowserSessionManager browserSessionManager, IM2APIPersistence apiPersistence)
        {
            this.upgradeManager = upgradeManager ?? throw new ArgumentNullException(nameof(upgradeManager));
            this.browserSessionManager = browserSessionManager ?? throw new ArgumentNullException(nameof(browserSessionManager));
            this.apiPersistence = apiPersistence ?? throw new ArgumentNullException(nameof(apiPersistence));
            // The application type is resolved once, when the controller is constructed, and
            // reused by both actions.
            applicationType = applicationTypeResolver.GetApplicationType();
        }

        [HttpGet]
        [Route("")]
        public IHttpActionResult Get()
        {
            // The out connection id is discarded; only whether the wired session is registered
            // matters.
            if (applicationType.ConnectedByUsb() &&
                !browserSessionManager.TryGetBrowserConnectionId(WiredSessionId.Value, out _))
            {
                Log.DebugFormat("USB connection is unauthorized. Session: {0}", WiredSessionId.Value);
                return Unauthorized();
            }

            return Ok(new { Date = DateTime.UtcNow, ApplicationType = applicationType });
        }

        [HttpPost]
        [Route("")]
        public IHttpActionResult Post(CameraInfoModel cameraInfoModel)
        {
            // A POST with no body binds to null and throws here, rather than returning a
            // validation result.
            if (cameraInfoModel == null) throw new ArgumentNullException(nameof(cameraInfoModel));
            
            // Stays null for non-USB connections. For USB it holds the wired session id itself,
            // not the looked-up connection id.
            string browserConnectionId = null;

            if (applicationType.ConnectedByUsb())
            {
                browserConnectionId = WiredSessionId.Value;
                if (!browserSessionManager.TryGetBrowserConnectionId(WiredSessionId.Value, out _))
                {
                    Log.DebugFormat("USB connection is unauthorized. Session: {0}", WiredSessionId.Value);
                    return Unauthorized();
                }
            }

            // Stays empty when no firmware record exists, so the response carries an empty
            // checksum.
            var checkSum = string.Empty;

            var softwareVersionDto = upgradeManager.GetLatestM2Patch(cameraInfoModel.BaseVersion);

            Common.M2.M2PatchVersion cameraVersion = null;
            if (softwareVersionDto != null)
            {
                // This is the placeholder from CameraUpgradeManager: camera versions exist, but
                // none for this base. The camera gets 400 instead of settings.
                if (softwareVersionDto.Version == "Not found")
                {
                    Log.Warn("There is no firmware patch available on current version of SilhouetteCentral for this camera base version.");
                    return BadRequest("There is no firmware patch available on current version of SilhouetteCentral for this camera base version.");
                }

                // The Version string goes to M2PatchVersion, and its Base and Patch fill the
                // result. With no firmware both stay null, through the ?. below.
                cameraVersion = new M2PatchVersion(softwareVersionDto.Version);
                checkSum = softwareVersionDto.FileHash;
            }
            else
            {
                Log.Debug("No Firmware images available for cameras");
            }

            //assign device settings
            var settingsDto = apiPersistence.GetCameraSettings();

            var pingResult = new CameraSettingsModel
            {
                BrowserConnectionId = browserConnectionId,
                Checksum = checkSum,
                Date = SystemTime.UtcNow.Invoke(),
                BaseVersion = cameraVersion?.Base,
                PatchVersion = cameraVersion?.Patch,
                ApplicationType = applicationType,
                CameraSettings = settingsDto,
            };

            // Only SightVisionView records the last ping; other application types leave
            // LastPingReceived untouched.
            if (applicationType == ApplicationType.SightVisionView)
            {
                LastPingReceived.Info = cameraInfoModel;
            }

            return Ok(pingResult);
        }
    }
}
