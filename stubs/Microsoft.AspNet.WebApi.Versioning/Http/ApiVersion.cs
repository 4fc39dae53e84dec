// Stand-in for Microsoft.AspNet.WebApi.Versioning (package not served): an API version such as
// "4.0", "4", "2018-01-01" or "1.0-beta". A missing minor version counts (and prints) as 0.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Web.Http
{
    public class ApiVersion : IEquatable<ApiVersion>, IComparable<ApiVersion>
    {
        private static readonly Regex Pattern = new Regex(
            @"^(?:(?<group>\d{4}-\d{2}-\d{2})(?:\.(?<major>\d+)(?:\.(?<minor>\d+))?)?|(?<major>\d+)(?:\.(?<minor>\d+))?)(?:-(?<status>[A-Za-z][A-Za-z0-9]*))?$",
            RegexOptions.CultureInvariant);

        public ApiVersion(int majorVersion, int minorVersion)
            : this(null, majorVersion, minorVersion, null)
        {
        }

        public ApiVersion(DateTime groupVersion)
            : this(groupVersion, null, null, null)
        {
        }

        public ApiVersion(DateTime? groupVersion, int? majorVersion, int? minorVersion, string status)
        {
            if (majorVersion < 0) throw new ArgumentOutOfRangeException(nameof(majorVersion));
            if (minorVersion < 0) throw new ArgumentOutOfRangeException(nameof(minorVersion));
            GroupVersion = groupVersion?.Date;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            Status = string.IsNullOrEmpty(status) ? null : status;
        }

        /// <summary>1.0, the version of a controller that declares none.</summary>
        public static ApiVersion Default { get; } = new ApiVersion(1, 0);

        public DateTime? GroupVersion { get; }

        public int? MajorVersion { get; }

        public int? MinorVersion { get; }

        public string Status { get; }

        public static ApiVersion Parse(string text)
        {
            if (!TryParse(text, out var version))
            {
                throw new FormatException("The specified API version '" + text + "' is invalid.");
            }
            return version;
        }

        public static bool TryParse(string text, out ApiVersion version)
        {
            version = null;
            var match = Pattern.Match(text ?? string.Empty);
            if (!match.Success) return false;
            DateTime? group = null;
            if (match.Groups["group"].Success)
            {
                if (!DateTime.TryParseExact(match.Groups["group"].Value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return false;
                group = date;
            }
            int? major = null;
            int? minor = null;
            if (match.Groups["major"].Success)
            {
                if (!int.TryParse(match.Groups["major"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var value)) return false;
                major = value;
            }
            if (match.Groups["minor"].Success)
            {
                if (!int.TryParse(match.Groups["minor"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var value)) return false;
                minor = value;
            }
            version = new ApiVersion(group, major, minor, match.Groups["status"].Success ? match.Groups["status"].Value : null);
            return true;
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            if (GroupVersion.HasValue)
            {
                text.Append(GroupVersion.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            if (MajorVersion.HasValue)
            {
                if (text.Length > 0) text.Append('.');
                text.Append(MajorVersion.Value.ToString(CultureInfo.InvariantCulture)).Append('.').Append((MinorVersion ?? 0).ToString(CultureInfo.InvariantCulture));
            }
            if (Status != null)
            {
                text.Append('-').Append(Status);
            }
            return text.ToString();
        }

        public bool Equals(ApiVersion other)
        {
            return other != null && CompareTo(other) == 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ApiVersion);
        }

        public override int GetHashCode()
        {
            return (GroupVersion?.GetHashCode() ?? 0) ^ ((MajorVersion ?? 0) * 397) ^ (MinorVersion ?? 0) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Status ?? string.Empty);
        }

        /// <summary>By group version, then major, then minor; a version without a status is above one with a status.</summary>
        public int CompareTo(ApiVersion other)
        {
            if (other == null) return 1;
            var result = Nullable.Compare(GroupVersion, other.GroupVersion);
            if (result == 0) result = (MajorVersion ?? 0).CompareTo(other.MajorVersion ?? 0);
            if (result == 0) result = (MinorVersion ?? 0).CompareTo(other.MinorVersion ?? 0);
            if (result == 0)
            {
                if (Status == null) result = other.Status == null ? 0 : 1;
                else result = other.Status == null ? -1 : string.Compare(Status, other.Status, StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }

        public static bool operator ==(ApiVersion left, ApiVersion right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(ApiVersion left, ApiVersion right) => !(left == right);
    }
}
