/*
 * Manages stored camera network configurations: paged listing, lookup by id or description,
 * create, update, delete and count. Create and Update treat null inputs as empty, trim them and
 * validate them before writing. Create requires a key, while Update keeps the stored key when the
 * new one is blank. Both return a fresh read by id after saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class CameraNetworkRepository : ICameraNetworkRepository
    {
        /// <summary>
        /// Lengths are checked on trimmed text. A description or SSID of 256 characters fails,
        /// while 255 passes.
        /// </summary>
        private const int DescriptionMaxLength = 255;
        private const int SSIDMaxLength = 255;
        /// <summary>
        /// Keys from 8 to 63 characters inclusive are accepted: a 7-character key is too short and
        /// a 64-character key is too long.
        /// </summary>
        private const int KeyMinLength = 8;
        private const int KeyMaxLength = 63;

        public List<NetworkConfiguration> Get(int offset, int fetch)
        {
            // Paging is applied to NetworkConfiguration.Select() in the order it returns rows. An
            // offset past the end gives an empty list, and so does a fetch of 0.
            List<NetworkConfiguration> networks =
                NetworkConfiguration.Select()
                    .Skip(offset)
                    .Take(fetch)
                    .ToList();
            return networks;
        }

        public NetworkConfiguration Get(Guid id)
        {
            // Only Guid.Empty is rejected here. For any other id, the result of Load is returned
            // as is, and FindNetwork is where a null result becomes an error.
            if (id == Guid.Empty)
            {
                throw new ArgumentException($"A {nameof(NetworkConfiguration)} Id is required.");
            }

            return NetworkConfiguration.Load(id);
        }

        public NetworkConfiguration Get(string description)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentNullException(nameof(description));
            }

            // The description is trimmed before the lookup, so " Ward " is searched as "Ward".
            return NetworkConfiguration.SelectByDescription(description.Trim());
        }

        public NetworkConfiguration Create(string description, NetworkType type, string ssid, string key)
        {
            // Null becomes an empty string before trimming, so the validators never receive null
            // and report blank input with their own messages.
            string descriptionSafe = (description ?? string.Empty).Trim();
            string ssidSafe = (ssid ?? string.Empty).Trim();
            string keySafe = (key ?? string.Empty).Trim();

            ValidateDescription(descriptionSafe);
            ValidateSSID(ssidSafe);
            // Create runs both key checks: ValidateKey rejects a blank key, then ValidateKeyLength
            // checks its length.
            ValidateKey(keySafe);
            ValidateKeyLength(keySafe);

            // The trimmed key goes to CreateNew as it is, whereas Update encrypts the key itself
            // before writing it to the row.
            NetworkConfiguration network = NetworkConfiguration.CreateNew(
                descriptionSafe,
                type,
                ssidSafe,
                keySafe);
            network.Save();

            return Get(network.Id);
        }

        public NetworkConfiguration Update(Guid id, string description, NetworkType type, string ssid, string key)
        {
            string descriptionSafe = (description ?? string.Empty).Trim();
            string ssidSafe = (ssid ?? string.Empty).Trim();
            string keySafe = (key ?? string.Empty).Trim();

            ValidateDescription(descriptionSafe);
            ValidateSSID(ssidSafe);
            // ValidateKey is not called, so a blank key is allowed here and leaves the stored key
            // unchanged.
            ValidateKeyLength(keySafe);

            // Validation runs before this lookup, so bad input is reported even when the id does
            // not exist; a missing record then throws InvalidOperationException.
            NetworkConfiguration network = FindNetwork(id);
            network.Row.networkDescription = descriptionSafe;
            network.Row.networkType = (int)type;
            network.Row.networkSSID = ssidSafe;
            if (!string.IsNullOrWhiteSpace(keySafe))
            {
                // Only a non-blank key is encrypted with TwoWayStringEncryption and written;
                // otherwise networkKey keeps its current value.
                network.Row.networkKey = TwoWayStringEncryption.EncryptString(keySafe);
            }
            network.Save();

            return Get(network.Id);
        }

        public void Delete(Guid id)
        {
            // Deleting a missing id throws through FindNetwork rather than doing nothing.
            NetworkConfiguration network = FindNetwork(id);
            network.Delete();
        }

        public int Count()
        {
            return NetworkConfiguration.Count();
        }

        private NetworkConfiguration FindNetwork(Guid id)
        {
            NetworkConfiguration network = Get(id);

            if (network == null)
                throw new InvalidOperationException($"Unable to find a camera network record with the Id {id}");

            return network;
        }

        private void ValidateDescription(string description)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentNullException(nameof(description),
                    "A description is required.");
            }

            if (description.Trim().Length > DescriptionMaxLength)
            {
                throw new ArgumentException("The Network's description is too long.");
            }
        }

        private void ValidateSSID(string ssid)
        {
            if (string.IsNullOrWhiteSpace(ssid))
            {
                throw new ArgumentNullException(nameof(ssid), "An SSID is required.");
            }

            if (ssid.Trim().Length > SSIDMaxLength)
            {
                throw new ArgumentException("The Network's SSID is too long.");
            }
        }

        private void ValidateKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key), "A key is required.");
            }
        }

        private void ValidateKeyLength(string key)
        {
            // Blank keys pass this check so that Update can leave the key unchanged. Create relies
            // on ValidateKey, which runs first, to reject a blank key.
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            string keySafe = key.Trim();

            if (keySafe.Length < KeyMinLength)
            {
                throw new ArgumentException("The Network's key is too short.");
            }

            if (keySafe.Length > KeyMaxLength)
            {
                throw new ArgumentException("The Network's key is too long.");
            }
        }
    }
}
