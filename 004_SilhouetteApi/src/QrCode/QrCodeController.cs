/*
 * Serves versioned HTTP GET endpoints under the qrcode route. Each endpoint passes its query
 * values straight to the injected QR code service and turns the service's operation result into an
 * HTTP response through GenerateActionResult. The controller holds no state besides the service,
 * so the endpoints are independent and need no call order. NetworkAndQrCodeDto is the item type
 * the root endpoint declares for its list.
 */
using Microsoft.Web.Http;
using Silhouette.Common.OperationHandling;
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

namespace Silhouette.Api.QrCode
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/qrcode")]
    public class QrCodeController : GaltetecApiController
    {
        private readonly IQrCodeService qrCodeService;

        public QrCodeController(IQrCodeService qrCodeService)
        {
            this.qrCodeService = qrCodeService;
        }

        /// <summary>
        /// The query value s is handed to the service unchanged. The ResponseType attribute only
        /// describes the response as a list of NetworkAndQrCodeDto for API description tooling.
        /// </summary>
        [Route("")]
        [HttpGet]
        [ResponseType(typeof(IList<NetworkAndQrCodeDto>))]
        public IHttpActionResult Get(string s)
        {
            var result = this.qrCodeService.Get(s);

            return this.GenerateActionResult(result);
        }

        [HttpGet]
        [Route("dhcp")]
        public IHttpActionResult Dhcp(string computerIp, string cameraIp, string subnetMask)
        {
            var result = this.qrCodeService.Dhcp(computerIp, cameraIp, subnetMask);
            return this.GenerateActionResult(result);
        }

        [HttpGet]
        [Route("macAddress")]
        public IHttpActionResult MacAddress()
        {
            var result = this.qrCodeService.MacAddress();
            return this.GenerateActionResult(result);
        }

        [HttpGet]
        [Route("ssid")]
        public IHttpActionResult Ssid()
        {
            var result = this.qrCodeService.Ssid();
            return this.GenerateActionResult(result);
        }

        [HttpGet]
        [Route("airplanemode")]
        public IHttpActionResult AirplaneMode()
        {
            var result = this.qrCodeService.AirplaneMode();
            return this.GenerateActionResult(result);
        }
    }

    public class NetworkAndQrCodeDto
    {
        public Guid NetworkConfigurationId { get; set; }
        public string NetworkDescription { get; set; }
        public string EncrypedQrCode { get; set; }
        public bool NetworkIsDefault { get; set; }
    }
}
