/*
 * Builds encrypted, tab-separated text for QR codes. Get makes one Configure payload per network
 * configuration, and the other public methods each make a single-action payload. Every payload
 * starts with the integer value of an ActionType and goes through EncryptText, which picks its key
 * from ApiSettings.IsConnect. Get also reads the signed-in staff user's settings so it can flag
 * the network they last used as the default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Silhouette.Api.QrCode.Dtos;
using Silhouette.Common.Crypto;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.QrCode
{
    public class QrCodeService : IQrCodeService {
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly NodaTime.IClock clock;
        private readonly IStaffUserRepository staffUserRepository;

        public QrCodeService(IClaimsPrincipalProvider claimsPrincipalProvider, NodaTime.IClock clock, IStaffUserRepository staffUserRepository)
        {
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new System.ArgumentNullException(nameof(claimsPrincipalProvider));
            this.clock = clock ?? throw new System.ArgumentNullException(nameof(clock));
            this.staffUserRepository = staffUserRepository ?? throw new System.ArgumentNullException(nameof(staffUserRepository));
        }

        /// <summary>
        /// One QR code per camera network, each carrying the session; the network the signed-in
        /// user last used is marked as the default.
        /// </summary>
        public IOperationResult<IList<NetworkAndQrCodeDto>> Get(string sessionId) {
            System.Guid? staffUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            // If there is no staff user id, or the user has no settings, lastNetwork stays null;
            // comparing a network id with null is then false, so no network is marked default.
            System.Guid? lastNetwork = staffUserId.HasValue ? staffUserRepository.GetUserSettings(staffUserId.Value)?.LastNetwork : null;

            // Each configuration returned by NetworkConfiguration.Select() yields one DTO, and
            // each DTO has its own encrypted payload.
            IList<NetworkAndQrCodeDto> networks = NetworkConfiguration.Select()
                .Select(network => new NetworkAndQrCodeDto
                {
                    NetworkConfigurationId = network.Id,
                    NetworkDescription = network.Row.networkDescription,
                    EncrypedQrCode = GetEncryptedQrCodeText(sessionId, network),
                    NetworkIsDefault = network.Id == lastNetwork
                })
                .ToList();

            // The result is always Ok, even when there are no network configurations and the list
            // is empty.
            return OperationResult<IList<NetworkAndQrCodeDto>>.Ok(networks);
        }

        public IOperationResult<string> Dhcp(string computerIp, string cameraIp, string subnetMask) {
            var dataToEncrypt = $"{(int)ActionType.UseDhcp}\t{computerIp}\t{cameraIp}\t{subnetMask}";
            return OperationResult<string>.Ok(EncryptText(dataToEncrypt));
        }

        public IOperationResult<string> MacAddress() {
            // This payload is only the action code, with no further fields.
            var dataToEncrypt = $"{(int)ActionType.ConfigureMacAddress}";
            return OperationResult<string>.Ok(EncryptText(dataToEncrypt));
        }

        public IOperationResult<string> Ssid() {
            var dataToEncrypt = $"{(int)ActionType.ConfigureSsid}";
            return OperationResult<string>.Ok(EncryptText(dataToEncrypt));
        }

        public IOperationResult<string> AirplaneMode() {
            var dataToEncrypt = $"{(int)ActionType.SetAirplaneModeOff}";
            return OperationResult<string>.Ok(EncryptText(dataToEncrypt));
        }

        private static string EncryptText(string plainText) {
            // When ApiSettings.IsConnect is true the default key is used; otherwise the key comes
            // from the QR code environment setting.
            var key = ApiSettings.IsConnect
                ? AESThenHMACEncryptionKey.Default
                : EnvironmentVariable.QrCode.EncryptionKey;

            // Only the Crypt part of the chosen key is passed to the encryption.
            return AESNoAuthentication.SimpleEncrypt(plainText, key.Crypt);
        }

        private string GetEncryptedQrCodeText(string sessionId, NetworkConfiguration networkConfig) {
            // The field order is fixed: action code, network type, SSID, network key, root URL,
            // proxy URL, session id, then a UTC tick count.
            var networkConfigData = $"{(int)ActionType.Configure}\t" +
                $"{networkConfig.Row.networkType}\t" +
                $"{networkConfig.Row.networkSSID}\t" +
                $"{TwoWayStringEncryption.DecryptString(networkConfig.Row.networkKey)}\t" +
                $"{EnvironmentVariable.RootUrl}\t" +
                $"{EnvironmentVariable.ProxyUrl}\t" +
                $"{sessionId}\t" +
                $"{clock.GetCurrentInstant().ToDateTimeUtc().Ticks}";
            return EncryptText(networkConfigData);
        }
    }
}
