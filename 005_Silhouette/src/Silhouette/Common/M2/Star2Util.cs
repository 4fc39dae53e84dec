using System;
using System.IO;
using System.Security.Cryptography;

namespace Silhouette.Common.M2
{
    /// <summary>
    /// Helpers for the Star2 camera's patch files.
    /// </summary>
    public static class Star2Util
    {
        /// <summary>
        /// Returns the MD5 of the file as 32 lowercase hex characters with no separators.
        /// </summary>
        public static string CalculateMd5HashOfFileContents(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException("filename");
            }

            using (var fileStream = File.OpenRead(filename))
            {
                using (var md5 = MD5.Create())
                {
                    byte[] hashBytes = md5.ComputeHash(fileStream);
                    return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }
    }
}
