/*
 * Holds a pair of key byte arrays, one for encryption and one for authentication, and converts
 * them to and from a protected string. ToString writes the two as Base64 joined by '|' and passes
 * that through TwoWayStringEncryption. The string constructor reverses those steps, so a ToString
 * result rebuilds the same keys.
 */
namespace Silhouette.Common.Crypto
{
    using System;
    using Silhouette.Common.Util;

    public class AESThenHMACEncryptionKey
    {
        /// <summary>
        /// The two keys come from separate NewKey calls.
        /// </summary>
        public static AESThenHMACEncryptionKey Generate()
        {
            return new AESThenHMACEncryptionKey(AESThenHMAC.NewKey(), AESThenHMAC.NewKey());
        }

        /// <summary>
        /// The AES256-CBC / HMACSHA256 key we use when encrypting strings.
        /// </summary>
        public static readonly AESThenHMACEncryptionKey Default = new AESThenHMACEncryptionKey(
            Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA="),
            Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA="));

        private readonly byte[] crypt;
        private readonly byte[] auth;
        private AESThenHMACEncryptionKey(byte[] crypt, byte[] auth)
        {
            this.crypt = crypt;
            this.auth = auth;
        }

        public AESThenHMACEncryptionKey(string details)
        {
            if (details == null)
            {
                throw new ArgumentNullException("details");
            }

            // Base64 never contains '|', so a valid string splits into exactly two parts; any
            // other count is rejected.
            string[] split = TwoWayStringEncryption.DecryptString(details).Split(new[] { '|' });
            if (split.Length != 2)
            {
                throw new ArgumentException("Invalid input");
            }

            this.crypt = Convert.FromBase64String(split[0]);
            this.auth = Convert.FromBase64String(split[1]);
        }

        /// <summary>
        /// Returns the stored array itself, so a caller who changes it alters this key.
        /// </summary>
        public byte[] Crypt { get { return this.crypt; } }

        public byte[] Auth { get { return this.auth; } }

        public override string ToString()
        {
            string cryptPart = Convert.ToBase64String(this.crypt);
            string authPart = Convert.ToBase64String(this.auth);
            string details = string.Format("{0}|{1}", cryptPart, authPart);
            return TwoWayStringEncryption.EncryptString(details);
        }
    }
}
