namespace Silhouette.Common.Crypto
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Encrypts with AES256-CBC, then authenticates with HMAC-SHA256 (encrypt-then-MAC).
    /// An optional non-secret payload is prepended to the message and covered by the tag.
    /// Message layout: non-secret payload | IV | cipher text | tag.
    /// </summary>
    public static class AESThenHMAC
    {
        #region Constants
        public static readonly int BlockBitSize = 128;
        public static readonly int KeyBitSize = 256;
        #endregion

        /// <summary>
        /// One generator is shared by all callers, and NewKey locks it around each use.
        /// </summary>
        private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();

        /// <summary>
        /// A new random key of <see cref="KeyBitSize"/> bits.
        /// </summary>
        public static byte[] NewKey()
        {
            // 256 bits give a 32-byte key, the size both key checks demand.
            var key = new byte[KeyBitSize / 8];
            lock (Random)
            {
                Random.GetBytes(key);
            }

            return key;
        }

        /// <summary>
        /// The text is encoded as UTF-8 and the result as base64. Null or empty text throws rather
        /// than encrypting nothing.
        /// </summary>
        public static string SimpleEncrypt(string secretMessage, byte[] cryptKey, byte[] authKey, byte[] nonSecretPayload = null)
        {
            if (string.IsNullOrEmpty(secretMessage))
            {
                throw new ArgumentException("Secret Message Required!", "secretMessage");
            }

            byte[] plainText = Encoding.UTF8.GetBytes(secretMessage);
            byte[] cipherText = SimpleEncrypt(plainText, cryptKey, authKey, nonSecretPayload);
            return Convert.ToBase64String(cipherText);
        }

        /// <summary>
        /// Returns null when the message fails authentication.
        /// </summary>
        public static string SimpleDecrypt(string encryptedMessage, byte[] cryptKey, byte[] authKey, int nonSecretPayloadLength = 0)
        {
            if (string.IsNullOrWhiteSpace(encryptedMessage))
            {
                throw new ArgumentException("Encrypted Message Required!", "encryptedMessage");
            }

            // Text that is not valid base64 throws a FormatException instead of returning null.
            byte[] cipherText = Convert.FromBase64String(encryptedMessage);
            byte[] plainText = SimpleDecrypt(cipherText, cryptKey, authKey, nonSecretPayloadLength);
            return plainText == null ? null : Encoding.UTF8.GetString(plainText);
        }

        public static byte[] SimpleEncrypt(byte[] secretMessage, byte[] cryptKey, byte[] authKey, byte[] nonSecretPayload = null)
        {
            if (authKey == null || authKey.Length != KeyBitSize / 8)
            {
                throw new ArgumentException(String.Format("Key needs to be {0} bit!", KeyBitSize), "authKey");
            }

            // Non-secret payload, IV and cipher text, as the unauthenticated scheme writes them.
            byte[] message = AESNoAuthentication.SimpleEncrypt(secretMessage, cryptKey, nonSecretPayload);

            using (var hmac = new HMACSHA256(authKey))
            using (MemoryStream finalStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(finalStream))
            {
                binaryWriter.Write(message);
                // The tag covers payload, IV and cipher text, and goes last, where SimpleDecrypt
                // reads it.
                binaryWriter.Write(hmac.ComputeHash(message));
                binaryWriter.Flush();
                return finalStream.ToArray();
            }
        }

        /// <summary>
        /// Returns null when the message is too short or its tag does not match.
        /// </summary>
        public static byte[] SimpleDecrypt(byte[] encryptedMessage, byte[] cryptKey, byte[] authKey, int nonSecretPayloadLength = 0)
        {
            if (cryptKey == null || cryptKey.Length != KeyBitSize / 8)
            {
                throw new ArgumentException(String.Format("CryptKey needs to be {0} bit!", KeyBitSize), "cryptKey");
            }

            if (authKey == null || authKey.Length != KeyBitSize / 8)
            {
                throw new ArgumentException(String.Format("AuthKey needs to be {0} bit!", KeyBitSize), "authKey");
            }

            if (encryptedMessage == null || encryptedMessage.Length == 0)
            {
                throw new ArgumentException("Encrypted Message Required!", "encryptedMessage");
            }

            using (var hmac = new HMACSHA256(authKey))
            {
                int tagLength = hmac.HashSize / 8;
                int ivLength = BlockBitSize / 8;

                // The shortest message accepted is payload, a 16-byte IV, one 16-byte cipher block
                // and a 32-byte tag. With no payload that is 64 bytes.
                if (encryptedMessage.Length < nonSecretPayloadLength + ivLength + tagLength + ivLength)
                {
                    return null;
                }

                byte[] sentTag = new byte[tagLength];
                Array.Copy(encryptedMessage, encryptedMessage.Length - tagLength, sentTag, 0, tagLength);
                // The tag covers everything before it, payload included, so a changed payload also
                // gives null.
                byte[] calcTag = hmac.ComputeHash(encryptedMessage, 0, encryptedMessage.Length - tagLength);

                // Compare every byte so the time taken does not tell where the tags differ.
                int compare = 0;
                for (int i = 0; i < tagLength; i++)
                {
                    compare |= sentTag[i] ^ calcTag[i];
                }

                if (compare != 0)
                {
                    return null;
                }

                // Only an authenticated message reaches decryption. nonSecretPayloadLength must be
                // the payload length given when encrypting.
                byte[] message = new byte[encryptedMessage.Length - tagLength];
                Array.Copy(encryptedMessage, message, message.Length);
                return AESNoAuthentication.SimpleDecrypt(message, cryptKey, nonSecretPayloadLength);
            }
        }
    }
}
