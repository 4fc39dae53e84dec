/*
 * Parses a hyphen-separated version string into a base timestamp and a patch timestamp, keeping
 * both the text pieces and their parsed DateTime values. The constructor checks everything and
 * throws on bad input, so every instance holds two valid dates. Equality, hashing and ToString all
 * use the full original string.
 */
using System;

namespace Silhouette.Common.M2
{
    public class M2PatchVersion
    {
        private const string DateFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// Joins the pieces with a hyphen and reuses the string parser, so an argument that itself
        /// contains a hyphen changes the part count.
        /// </summary>
        public M2PatchVersion(string baseVersion, string patchVersion) : this($"{baseVersion}-{patchVersion}") { }

        public M2PatchVersion(string version)
        {
            if (version is null) throw new ArgumentNullException(nameof(version));

            var parts = version.Split('-');

            // With three parts the first is skipped, so "x-A-B" gives Base A and Patch B. Any
            // other count throws.
            if (parts.Length == 3)
            {
                Base = parts[1];
                Patch = parts[2];
            }
            else if (parts.Length == 2)
            {
                Base = parts[0];
                Patch = parts[1];
            }
            else
            {
                throw new FormatException("Invalid version format");
            }

            // Keeps the whole input, so a skipped leading part still affects equality.
            Version = version;
            if (DateTime.TryParseExact(Base, DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var bp))
            {
                BaseDate = bp;
            }
            else
            {
                throw new FormatException("Invalid version format");
            }

            if (DateTime.TryParseExact(Patch, DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var pp))
            {
                PatchDate = pp;
            }
            else
            {
                throw new FormatException("Invalid version format");
            }
        }

        public string Version { get;  }
        public string Patch { get;  }
        public string Base { get;  }
        public DateTime PatchDate { get;  }
        public DateTime BaseDate { get;  }

        /// <summary>
        /// Two nulls are equal, and one null never equals an instance.
        /// </summary>
        public static bool operator ==(M2PatchVersion a, M2PatchVersion b)
        {
            if (a is object && b is object) return a.Equals(b);
            if (a is null && b is null) return true;
            return false;
        }

        public static bool operator !=(M2PatchVersion a, M2PatchVersion b) => !(a == b);

        public override bool Equals(object obj) => Equals(obj as M2PatchVersion);

        public bool Equals(M2PatchVersion other) {
            if (other is null) return false;
            // Ordinal, case-sensitive comparison, matching GetHashCode.
            return string.Equals(Version, other.Version);
        }

        public override int GetHashCode() {
            return Version.GetHashCode();
        }

        public override string ToString()
        {
            return Version;
        }
    }
}
