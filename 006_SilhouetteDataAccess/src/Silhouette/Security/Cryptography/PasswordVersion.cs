namespace Silhouette.Security.Cryptography
{
    /// <summary>
    /// The hashing scheme a stored password was made with. The number is stored with the password,
    /// so existing numbers must not change.
    /// </summary>
    public enum PasswordVersion
    {
        /// <summary>A salted SHA-256 digest.</summary>
        One = 1,

        /// <summary>A PBKDF2 (HMAC-SHA1) key derived from the password and salt.</summary>
        Two = 2
    }
}
