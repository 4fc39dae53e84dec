/*
 * Returns network and QR code data for a session id, plus single string values for DHCP, MAC
 * address, SSID and airplane mode.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.QrCode
{
    public interface IQrCodeService
    {
        IOperationResult<IList<NetworkAndQrCodeDto>> Get(string sessionId);

        IOperationResult<string> Dhcp(string computerIp, string cameraIp, string subnetMask);

        IOperationResult<string> MacAddress();

        IOperationResult<string> Ssid();

        IOperationResult<string> AirplaneMode();
    }
}
