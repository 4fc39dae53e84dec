using System;
using System.Security.Cryptography;
using System.Text;

namespace Silhouette.Security.Cryptography
{
    /// <summary>
    /// Makes and checks salted password digests for each PasswordVersion.
    /// </summary>
    public static class PasswordHelper
    {
        private const int SaltLength = 16;
        private const int KeyLength = 32;
        /// <summary>
        /// Digest reads these constants, not values stored with the password. Changing Iterations
        /// or KeyLength changes every version Two digest, and existing passwords would stop
        /// validating.
        /// </summary>
        private const int Iterations = 10000;

        /// <summary>
        /// Hashes the password under a new random salt.
        /// </summary>
        public static HashedPassword Hash(string password, PasswordVersion passwordVersion)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));

            // Each call draws a new salt, so hashing the same password twice gives two different
            // digests.
            var salt = new byte[SaltLength];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            return new HashedPassword(Digest(password, salt, passwordVersion), salt, passwordVersion);
        }

        /// <summary>
        /// True when the password gives the stored digest under the stored salt and scheme.
        /// </summary>
        public static bool Validate(string password, HashedPassword hashedPassword)
        {
            // No input ever validates against a missing or empty digest, such as the one in
            // HashedPassword.Empty.
            if (password == null || hashedPassword?.Password == null || hashedPassword.Password.Length == 0)
            {
                return false;
            }

            byte[] digest = Digest(password, hashedPassword.Salt ?? new byte[0], hashedPassword.PasswordVersion);

            // Every byte is compared, so the time taken does not tell where a mismatch is.
            int difference = digest.Length ^ hashedPassword.Password.Length;
            // Starting from the XOR of the lengths makes a length mismatch fail even when the
            // shorter array matches the start of the longer one.
            for (int i = 0; i < Math.Min(digest.Length, hashedPassword.Password.Length); i++)
            {
                difference |= digest[i] ^ hashedPassword.Password[i];
            }

            return difference == 0;
        }

        private static byte[] Digest(string password, byte[] salt, PasswordVersion passwordVersion)
        {
            switch (passwordVersion)
            {
                case PasswordVersion.One:
                    using (var sha256 = SHA256.Create())
                    {
                        // The input is the salt bytes followed by the UTF-8 password bytes, and
                        // stored digests depend on that order. For example, a 16-byte salt with
                        // "ab" hashes 18 bytes into a 32-byte digest.
                        byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
                        var input = new byte[salt.Length + passwordBytes.Length];
                        Buffer.BlockCopy(salt, 0, input, 0, salt.Length);
                        Buffer.BlockCopy(passwordBytes, 0, input, salt.Length, passwordBytes.Length);
                        return sha256.ComputeHash(input);
                    }

                case PasswordVersion.Two:
                    using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations))
                    {
                        return pbkdf2.GetBytes(KeyLength);
                    }

                default:
                    // TryCreate refuses undefined versions, so only a constructor or Hash call
                    // with an unknown number gets here.
                    throw new ArgumentOutOfRangeException(nameof(passwordVersion), passwordVersion, "Unknown password version.");
            }
        }
    }
}
