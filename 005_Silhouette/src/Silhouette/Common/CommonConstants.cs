/*
 * Holds the character that separates values in a multi-select string.
 */
namespace Silhouette.Common
{
    public static class CommonConstants
    {
        public const char MultiSelectDelimiter = ';';
    }
}
