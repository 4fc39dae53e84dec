using System;

namespace Silhouette.Security.Cryptography
{
    /// <summary>
    /// A stored password: the digest, the salt it was made with and the scheme that made it.
    /// </summary>
    public class HashedPassword
    {
        /// <summary>
        /// A password with no digest, which no input validates against.
        /// </summary>
        public static readonly HashedPassword Empty = new HashedPassword(new byte[0], new byte[0], PasswordVersion.Two);

        public HashedPassword(byte[] password, byte[] salt, PasswordVersion passwordVersion)
        {
            Password = password;
            Salt = salt;
            PasswordVersion = passwordVersion;
        }

        public byte[] Password { get; }

        public byte[] Salt { get; }

        public PasswordVersion PasswordVersion { get; }

        /// <summary>
        /// Builds a stored password from row values. Fails when the digest is missing or the
        /// version is not a known scheme.
        /// </summary>
        public static bool TryCreate(byte[] password, byte[] salt, PasswordVersion passwordVersion, out HashedPassword result)
        {
            if (password == null || password.Length == 0 || !Enum.IsDefined(typeof(PasswordVersion), passwordVersion))
            {
                result = null;
                return false;
            }

            result = new HashedPassword(password, salt ?? new byte[0], passwordVersion);
            return true;
        }
    }
}
