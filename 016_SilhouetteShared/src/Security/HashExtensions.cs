/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the digest as Base64. Null, empty or
 * whitespace-only input returns an empty string instead.
 */
namespace Silhouette.Shared.Security
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public static class HashExtensions
    {
        public static string Sha256(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }
            using (SHA256 sha256 = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(input);
                var hash = sha256.ComputeHash(bytes);

                // The 32-byte digest always encodes to a 44-character Base64 string.
                return Convert.ToBase64String(hash);
            }
        }
    }
}
