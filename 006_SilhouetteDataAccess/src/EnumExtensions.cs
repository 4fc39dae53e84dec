using System;
using System.Text.RegularExpressions;

namespace Silhouette.DataAccess
{
  public static class EnumExtensions
  {
    /// <summary>
    /// Converts a camel-cased string to an english phrase, eg enum.Value to "Enum Value".
    /// </summary>
    /// <param name="item">Item to expand.</param>
    /// <returns>Formatted string.</returns>
    public static String GetReadName(this Enum item)
    {
      // Converts only plain mixed-case names. "Value" stays as is, "RSA" is left alone, and
      // "EnumValue" becomes "Enum Value".
      var result = item.ToString();
      if (Regex.IsMatch(result, "[^a-zA-Z0-9]") || result.Length <= 3 ||
          Regex.IsMatch(result, "^[A-Z]+$")) // if enum string contains non-alphanumeric chars or is <= 3 in length or is all upper case (eg RSA)
        return result; // then don't convert it to a readname.
      else
        return Regex.Replace(result, @"(\B[A-Z])", " $1"); // insert spaces before each Capital inside the enum name.
    }
  }
}
