/*
 * Encrypts and decrypts with AES-256 in CBC mode with PKCS7 padding and attaches no authentication
 * tag. The string overloads convert text through UTF-8 and Base64 and pass the work to the
 * byte-array overloads. Both byte-array overloads get the same cipher settings from NewAesManaged.
 * Encryption writes the caller's payload, then a fresh random 16-byte IV, then the ciphertext,
 * back to back with no length prefixes. Decryption therefore needs the payload length to find
 * where the IV and ciphertext start.
 */
namespace Silhouette.Common.Crypto
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// This only handles encryption.
    /// An optional non-secret payload is prepended to the encrypted message.
    /// </summary>
    public static class AESNoAuthentication
    {
        #region Constants
        /// <summary>
        /// 128 bits sets both the AES block size and the IV length, which is 16 bytes.
        /// </summary>
        public static readonly int BlockBitSize = 128;
        /// <summary>
        /// Keys must be exactly 256 bits, that is 32 bytes; both byte-array methods reject any
        /// other length with ArgumentException.
        /// </summary>
        public static readonly int KeyBitSize = 256;
        #endregion

        /// <summary>
        /// Example: a 5-character ASCII message gives 5 UTF-8 bytes, padded to one 16-byte block.
        /// With no payload the result is 16 IV bytes plus 16 ciphertext bytes, which is 32 bytes or
        /// 44 Base64 characters.
        /// </summary>
        public static string SimpleEncrypt(string secretMessage, byte[] cryptKey, byte[] nonSecretPayload = null)
        {
            if (string.IsNullOrEmpty(secretMessage))
            {
                throw new ArgumentException("Secret Message Required!", "secretMessage");
            }

            byte[] plainText = Encoding.UTF8.GetBytes(secretMessage);
            byte[] cipherText = SimpleEncrypt(plainText, cryptKey, nonSecretPayload);
            return Convert.ToBase64String(cipherText);
        }

        /// <summary>
        /// Callers must pass the payload length used at encryption. Whitespace-only input is
        /// rejected here, and input that is not Base64 makes FromBase64String throw
        /// FormatException.
        /// </summary>
        public static string SimpleDecrypt(string encryptedMessage, byte[] cryptKey, int nonSecretPayloadLength = 0)
        {
            if (string.IsNullOrWhiteSpace(encryptedMessage))
            {
                throw new ArgumentException("Encrypted Message Required!", "encryptedMessage");
            }

            byte[] cipherText = Convert.FromBase64String(encryptedMessage);
            byte[] plainText = SimpleDecrypt(cipherText, cryptKey, nonSecretPayloadLength);
            return plainText == null ? null : Encoding.UTF8.GetString(plainText);
        }

        public static byte[] SimpleEncrypt(byte[] secretMessage, byte[] cryptKey, byte[] nonSecretPayload = null)
        {
            //User Error Checks
            if (cryptKey == null || cryptKey.Length != KeyBitSize / 8)
            {
                throw new ArgumentException(String.Format("Key needs to be {0} bit!", KeyBitSize), "cryptKey");
            }

            if (secretMessage == null || secretMessage.Length < 1)
            {
                throw new ArgumentException("Secret Message Required!", "secretMessage");
            }

            //non-secret payload optional
            nonSecretPayload = nonSecretPayload ?? new byte[] { };

            // Both are filled inside the using blocks and read after the AES object is disposed.
            byte[] cipherText;
            byte[] iv;

            using (AesManaged aesAlg = NewAesManaged())
            {
                //Use random IV
                aesAlg.GenerateIV();
                iv = aesAlg.IV;

                // The key is supplied on each call, so the key the algorithm object holds itself
                // is not used.
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(cryptKey, iv))
                using (MemoryStream cipherStream = new MemoryStream())
                {
                    // Disposing the CryptoStream writes the final padded block, so cipherStream is
                    // read only after this block closes.
                    using (CryptoStream cryptoStream = new CryptoStream(cipherStream, encryptor, CryptoStreamMode.Write))
                    using (BinaryWriter binaryWriter = new BinaryWriter(cryptoStream))
                    {
                        //Encrypt Data
                        binaryWriter.Write(secretMessage);
                    }

                    // MemoryStream.ToArray still returns the data after the CryptoStream has
                    // closed the stream.
                    cipherText = cipherStream.ToArray();
                }
            }

            //Assemble encrypted message
            using (MemoryStream finalCipherStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(finalCipherStream))
            {
                //Prepend non-secret payload if any
                binaryWriter.Write(nonSecretPayload);

                //Prepend IV
                binaryWriter.Write(iv);

                //Write cipherText
                binaryWriter.Write(cipherText);

                // With a 4-byte payload and a 5-byte message, the array is 4 + 16 + 16 = 36 bytes.
                return finalCipherStream.ToArray();
            }
        }

        /// <summary>
        /// A message shorter than the payload length plus 16 makes Array.Copy throw before any
        /// decryption happens.
        /// </summary>
        public static byte[] SimpleDecrypt(byte[] encryptedMessage, byte[] cryptKey, int nonSecretPayloadLength = 0)
        {
            //Basic Usage Error Checks
            if (cryptKey == null || cryptKey.Length != KeyBitSize / 8)
            {
                throw new ArgumentException(String.Format("CryptKey needs to be {0} bit!", KeyBitSize), "cryptKey");
            }

            if (encryptedMessage == null || encryptedMessage.Length == 0)
            {
                throw new ArgumentException("Encrypted Message Required!", "encryptedMessage");
            }

            using (AesManaged aesAlg = NewAesManaged())
            {
                //Grab IV from message
                var iv = new byte[BlockBitSize / 8];
                // The IV comes right after the payload; the payload bytes are skipped and never
                // checked.
                Array.Copy(encryptedMessage, nonSecretPayloadLength, iv, 0, iv.Length);

                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(cryptKey, iv))
                using (MemoryStream plainTextStream = new MemoryStream())
                {
                    // Padding is checked and stripped when this stream is disposed, so a wrong key
                    // or damaged data usually throws CryptographicException there.
                    using (CryptoStream decryptStream = new CryptoStream(plainTextStream, decryptor, CryptoStreamMode.Write))
                    using (BinaryWriter binaryWriter = new BinaryWriter(decryptStream))
                    {
                        //Decrypt Cipher Text from Message
                        binaryWriter.Write(
                            encryptedMessage,
                            nonSecretPayloadLength + iv.Length,
                            encryptedMessage.Length - nonSecretPayloadLength - iv.Length);
                    }

                    //Return Plain Text
                    return plainTextStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Create a new <see cref="AesManaged"/> instance with the required settings configured.
        /// </summary>
        private static AesManaged NewAesManaged()
        {
            // Encryption and decryption must use these same settings; changing any of them leaves
            // earlier ciphertext unreadable.
            return new AesManaged
            {
                KeySize = KeyBitSize,
                BlockSize = BlockBitSize,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
        }
    }
}
