/*
 * Accepts device-measured images over version 4.0 POST routes that come in pairs. One route takes
 * a JSON creation DTO for a 2D or 3D image and passes it to the image service. The other takes the
 * raw request body bytes for an image capture GUID and passes them to the second service. Each
 * action turns the service's operation result into an HTTP response through the base controller's
 * GenerateActionResult.
 */
using System;
using System.Timers;
using System.Net.Http;
using System.Web.Http;
using System.Threading.Tasks;
using Microsoft.Web.Http;
using System.Web.Http.Description;
using log4net;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Infrastructure;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Image
{
	[ApiVersion("4.0")]
	[RoutePrefix("v{version:apiVersion}/devicemeasuredimage")]
	public class DeviceMeasuredImageController : GaltetecApiController
	{
		private readonly IDeviceMeasuredImageService deviceMeasuredImageService;
		private readonly ISdrService sdrService;

		private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceMeasuredImageController));

		public DeviceMeasuredImageController(IDeviceMeasuredImageService deviceMeasuredImageService, ISdrService sdrService)
		{
			// Both dependencies are checked here, so a missing registration fails when the
			// controller is constructed rather than on its first request.
			this.deviceMeasuredImageService = deviceMeasuredImageService ?? throw new ArgumentNullException(nameof(deviceMeasuredImageService));
			this.sdrService = sdrService ?? throw new ArgumentNullException(nameof(sdrService));
		}

		[Route("measured2dimage")]
		[HttpPost]
		public IHttpActionResult Post2D([FromBody]Device2DImageCreationDto input)
		{
			// A missing body binds to null; it is rejected as a validation error on the "input"
			// field without calling the service.
			if (input == null)
				return GenerateActionResult(
					OperationResult.Error(
						OperationStatus.ValidationError,
						new OperationError("input", "2D image creation data must be provided.")
					)
				);
			
			var result = deviceMeasuredImageService.Create(input);
			return GenerateActionResult(result);
		}

		/// <summary>
		/// The guid constraint means a segment that is not a GUID does not match this route at all.
		/// </summary>
		[Route("measured2dimage/{imageCaptureId:guid}")]
		[HttpPost]
		public async Task<IHttpActionResult> Post2DImage(Guid imageCaptureId, [RawHttpRequestBody]byte[] jpgContent)
		{
			// This save is awaited, unlike the 3D save below, which is called synchronously.
			IOperationResult result = await this.sdrService.SaveDevice2DImageFile(imageCaptureId, jpgContent);
			
			return GenerateActionResult(result);
		}

		[Route("measured3dimage")]
		[HttpPost]
		public IHttpActionResult Post3D([FromBody]Device3DImageCreationDto input)
		{
			if (input == null)
				return GenerateActionResult(
					OperationResult.Error(
						OperationStatus.ValidationError,
						new OperationError("input", "3D image creation data must be provided.")
					)
				);

			var result = this.deviceMeasuredImageService.Create(input);
			return GenerateActionResult(result);
		}

		[Route("measured3dimage/{imageCaptureId:guid}")]
		[HttpPost]
		public IHttpActionResult Post3DImage(Guid imageCaptureId, [RawHttpRequestBody]byte[] jpgContent)
		{
			IOperationResult result = this.sdrService.SaveDevice3DImageFile(imageCaptureId, jpgContent);

			return GenerateActionResult(result);
		}
	}
}
