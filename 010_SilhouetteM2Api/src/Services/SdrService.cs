/*
 * Validates and stores raw SDR image uploads and tells website clients about new captures. GetSdr
 * picks a validation strategy from the imagetype header and returns its errors as WrongArguments;
 * otherwise it parses the headers into an SdrDto. Create then saves that DTO with its bytes
 * through the persistence layer. For Sdr-type images only, it also pushes the saved result to the
 * website context. IsImageDuplicate checks the filename header's GUID against the stored images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using log4net;

using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.SignalR;
using Silhouette.M2.Api.Validator;

namespace Silhouette.M2.Api.Services
{
    public class SdrService : ISdrService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SdrService));
        private readonly IM2APIPersistence silhouetteStarPersistence;
        private readonly IWebsiteContext websiteContext;

        public SdrService(IM2APIPersistence silhouetteStarPersistence, IWebsiteContext websiteContext)
        {
            this.silhouetteStarPersistence = silhouetteStarPersistence ?? throw new ArgumentNullException(nameof(silhouetteStarPersistence));
            this.websiteContext = websiteContext ?? throw new ArgumentNullException(nameof(websiteContext));
        }

        public async Task<IOperationResult<RawImageViewModel>> Create(SdrDto sdr, byte[] contentByteArray)
        {
            if (sdr is null)
            {
                return OperationResult<RawImageViewModel>.Error(OperationStatus.WrongArguments, "Missing SDR");
            }

            Log.Info($"Received SDR Id: '{sdr.SdrId}'");
            // The persistence result is returned unchanged whatever its status, so callers see
            // ConfirmationRequired and errors directly.
            var imageResult = await silhouetteStarPersistence.SaveImageAsync(sdr, contentByteArray);

            if (imageResult.Success)
            {
                Log.Info($"Successfully saved SDR Id: '{sdr.SdrId}'");
                // Lite and LitePlus images are saved, but no capture notification is sent for
                // them.
                if (sdr.ImageType.Equals(ImageType.Sdr))
                {
                    Log.Info($"Notifying clients of received image({sdr.SdrId})");
                    await websiteContext.NotifyImageCapture(imageResult.Result);
                }
            }
            else if (imageResult.Status != OperationStatus.ConfirmationRequired)
            {
                // Reached for failures other than ConfirmationRequired. That status goes back to
                // the caller without an error being logged.
                Log.Error($"Failed to save the SDR to the database. Id: {sdr.SdrId}  Status: {imageResult.Status.ToString()}  Error: {imageResult.Message}");
            }

            return imageResult;
        }

        public IOperationResult<SdrDto> GetSdr(Dictionary<string, string> headers)
        {
            if (headers is null)
            {
                return OperationResult<SdrDto>.Error(OperationStatus.WrongArguments, "Missing Header values");
            }

            // Make sure we have a valid SDR
            headers.TryGetValue(SdrHeader.ImageType, out var imageType);
            // An imagetype header that is present but not recognised makes GetImageType throw here
            // rather than produce a WrongArguments result. A missing header leaves imageType null,
            // which maps to Sdr.
            var strategy = GetSdrValidationStrategy(imageType);
            var saveSdrErrors = strategy.CanSaveSdr(headers);
            if (saveSdrErrors.Any())
            {
                return OperationResult<SdrDto>.Error(OperationStatus.WrongArguments, saveSdrErrors.ToArray());
            }

            // GetSdrFromHeaders throws on missing or malformed required headers, and it is reached
            // here only for header sets that passed CanSaveSdr.
            var sdr = GetSdrFromHeaders(headers);

            return OperationResult<SdrDto>.Ok(sdr);
        }

        public bool IsImageDuplicate(Dictionary<string, string> headers)
        {
            // The filename header holds the same GUID that GetSdrFromHeaders stores as SdrId. A
            // missing or non-GUID value throws here.
            var sdrId = Guid.Parse(headers[SdrHeader.Filename]);
            return silhouetteStarPersistence.DoesImageExistInDatabase(sdrId);
        }

        private SdrDto GetSdrFromHeaders(Dictionary<string, string> headers)
        {
            headers.TryGetValue(SdrHeader.ImageType, out var imageTypeHeader);
            var imageType = ImageTypeHelper.GetImageType(imageTypeHeader);

            // With InvariantCulture, the / in the creation-date format matches a literal slash
            // whatever the server's regional settings are.
            var sdr = new SdrDto
            {
                StaffUserId = Guid.Parse(headers[SdrHeader.StaffUserId]),
                CreationDate = DateTime.ParseExact(headers[SdrHeader.CreationDate], "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
                SdrId = Guid.Parse(headers[SdrHeader.Filename]),
                ImageType = imageType,
            };

            // PatientId is optional; without that header it keeps the DTO's default value.
            if (headers.ContainsKey(SdrHeader.PatientId))
            {
                sdr.PatientId = Guid.Parse(headers[SdrHeader.PatientId]);
            }

            return sdr;
        }

        private ISdrValidationStrategy GetSdrValidationStrategy(string imageType)
        {
            ImageType imageTypeEnum = ImageTypeHelper.GetImageType(imageType);
            // Sdr uses the star strategy, and both Lite variants share the lite strategy.
            return imageTypeEnum switch
            {
                ImageType.Sdr => new StarValidationStrategy(silhouetteStarPersistence),
                ImageType.Lite or ImageType.LitePlus => new LiteValidationStrategy(silhouetteStarPersistence),
                _ => throw new ArgumentException("Unsupported image type", nameof(imageType)),
            };
        }
    }
}
