/*
 * Handles password checking and byte array comparison. The first CheckPassword unpacks a stored
 * HashedPassword and hands its parts to the second, which rebuilds a HashedPassword from bytes,
 * salt and version and lets PasswordHelper.Validate decide.
 */
using System;
using Silhouette.Security.Cryptography;

namespace Silhouette.DataAccess
{
  public static class Security
  {
    public const PasswordVersion CurrentPasswordHashVersion = PasswordVersion.Two;

    //
    // Validates a plain and unsalted password against a hashed password digest.
    //
    public static bool CheckPassword(String password, HashedPassword existingPassword)
    {
      // A missing stored password always fails.
      if (existingPassword == null)
      {
        return false;
      }

      return CheckPassword(password, existingPassword.Password, existingPassword.PasswordVersion, existingPassword.Salt);
    }

    //
    // Validates a plain and unsalted password against a hashed password digest.
    //
    public static bool CheckPassword(String password, byte[] existingPasswordBytes, PasswordVersion passwordVersion, byte[] passwordSalt)
    {
      if ((password == null) || (existingPasswordBytes == null))
      {
        return false;
      }

      // Only the first 256 characters are checked, so a 300-character password and its
      // 256-character prefix validate the same way.
      if (password.Length > 256)
      {
        password = password.Substring(0, 256);
      }

      return PasswordHelper.Validate(password, new HashedPassword(existingPasswordBytes, passwordSalt, passwordVersion));
    }

    public static Boolean BytesEqual(Byte[] ba1, Byte[] ba2)
    {
      // Null arrays or arrays of different length compare unequal; otherwise bytes are compared in
      // order, stopping at the first difference.
      if ((ba1 == null) || (ba2 == null) || (ba1.Length != ba2.Length))
      {
        return false;
      }

      var length = ba1.Length;
      for (var i = 0; i < length; i++)
      {
        if (ba1[i] != ba2[i])
          return false;
      }
      return true;
    }
  }
}
