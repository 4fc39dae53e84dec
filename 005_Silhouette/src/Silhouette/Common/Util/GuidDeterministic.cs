namespace Silhouette.Common.Util
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Ids worked out from a key, so that the same key always gives the same id (a name-based, version 5 UUID of the
    /// key's UTF-8 text).
    /// </summary>
    public static class GuidDeterministic
    {
        public static Guid Create(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            byte[] hash;
            using (var sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(key));
            }

            var bytes = new byte[16];
            Array.Copy(hash, bytes, 16);

            // Version 5 and the RFC 4122 variant, in the big-endian layout the hash is read in.
            bytes[6] = (byte)((bytes[6] & 0x0F) | 0x50);
            bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);

            // Guid's byte constructor takes the first three fields little-endian.
            Array.Reverse(bytes, 0, 4);
            Array.Reverse(bytes, 4, 2);
            Array.Reverse(bytes, 6, 2);
            return new Guid(bytes);
        }
    }
}
