/*
 * Turns a string into one usable folder or file name by replacing every invalid path or file name
 * character with an underscore.
 */
namespace Silhouette.Api.DataArchive
{
    using System.IO;
    using System.Linq;

    public static class DataArchiveTaskUtil
    {
        private static char[] InvalidCharacters { get; } = Path.GetInvalidPathChars().Concat(Path.GetInvalidFileNameChars()).Distinct().ToArray();

        public static string ReplaceInvalidCharacters(string filename)
        {
            // Splitting on each invalid character and joining with "_", e.g. "a/b" becomes "a_b".
            return string.Join("_", filename.Split(InvalidCharacters));
        }
    }
}
