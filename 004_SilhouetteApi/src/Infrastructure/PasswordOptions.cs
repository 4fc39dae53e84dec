/*
 * Plain settable options: two boolean password flags and integer minimum and maximum lengths, with
 * no checks of their own.
 */
namespace Silhouette.Api.Infrastructure
{
    public class PasswordOptions
    {
        public bool MustContainAlphaAndNumeric { get; set; }
        public bool MustNotMatchUser { get; set; }

        public int MinLength { get; set; }

        public int MaxLength { get; set; }
    }
}
