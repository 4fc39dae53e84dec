/*
 * Saves and loads PersistedTokens as JSON encrypted with ProtectedData under the current user's
 * scope. Each write uses the 16 bytes of a new Guid as extra entropy and stores them reversed
 * ahead of the ciphertext. A read takes the first 16 bytes, reverses them back, and passes them to
 * Unprotect with the rest.
 */
namespace Silhouette.Connect.Authentication
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Newtonsoft.Json;

    public class TokenPersistenceService : ITokenPersistenceService
    {
        /// <summary>
        /// Must equal the byte length of a Guid, since ReadPersistedTokens splits the stored bytes
        /// at this offset.
        /// </summary>
        private const int SizeOfEntropy = 16;
        private readonly IStorageProvider secureStorageProvider;

        public TokenPersistenceService(IStorageProvider secureStorageProvider)
        {
            this.secureStorageProvider = secureStorageProvider ?? throw new ArgumentNullException(nameof(secureStorageProvider));
        }

        public void PersistTokens(PersistedTokens tokens)
        {
            // Generate additional entropy
            var entropy = Guid.NewGuid().ToByteArray();
            // The whole JSON is encrypted, and the same entropy must be supplied again to decrypt
            // it.
            var encryptedTokens = ProtectedData.Protect(SerializeToUtf8Bytes(tokens), entropy, DataProtectionScope.CurrentUser);

            this.secureStorageProvider.Write(Enumerable.Reverse(entropy).Concat(encryptedTokens).ToArray()); // Prefix the data with the entropy - it's not a secret
        }

        public PersistedTokens ReadPersistedTokens()
        {
            var fileBytes = this.secureStorageProvider.Read();
            if (fileBytes == null)
            {
                return null;
            }

            // Reversing here undoes the reversal made when writing; any change to the stored
            // entropy or data makes Unprotect throw.
            var entropy = fileBytes.Take(SizeOfEntropy).Reverse().ToArray();
            var data = fileBytes.Skip(SizeOfEntropy).ToArray();

            return ReadTokens(entropy, data);
        }

        public void ClearPersistedTokens()
        {
            this.secureStorageProvider.Clear();
        }

        private static PersistedTokens ReadTokens(byte[] entropy, byte[] encryptedData)
        {
            var protectedData = ProtectedData.Unprotect(encryptedData, entropy, DataProtectionScope.CurrentUser);
            return DeserializeFromUtf8Bytes<PersistedTokens>(protectedData);
        }

        private static byte[] SerializeToUtf8Bytes(object obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }

        private static T DeserializeFromUtf8Bytes<T>(byte[] bytes)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
        }
    }
}
