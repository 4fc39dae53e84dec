/*
 * SDR upload steps, which SDRController calls in order: GetSdr parses the lowercased headers,
 * IsImageDuplicate checks the same headers, and Create saves the parsed DTO with the body bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Silhouette.Common.OperationHandling;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.Validator;

namespace Silhouette.M2.Api.Services
{
    public interface ISdrService
    {
        Task<IOperationResult<RawImageViewModel>> Create(SdrDto sdr, byte[] contentByteArray);

        IOperationResult<SdrDto> GetSdr(Dictionary<string, string> headers);

        bool IsImageDuplicate(Dictionary<string, string> headers);
    }
}
