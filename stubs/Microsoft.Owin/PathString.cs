// Stand-in for Microsoft.Owin (package not served): a request path (unescaped, starting with '/').
using System;

namespace Microsoft.Owin
{
    public struct PathString : IEquatable<PathString>
    {
        public static readonly PathString Empty = new PathString(string.Empty);

        public PathString(string value)
        {
            if (!string.IsNullOrEmpty(value) && value[0] != '/')
            {
                throw new ArgumentException("The path in 'value' must start with '/'.", nameof(value));
            }
            Value = value;
        }

        public string Value { get; }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        /// <summary>The path escaped for use in a URI (each segment escaped, '/' kept).</summary>
        public string ToUriComponent()
        {
            if (!HasValue) return string.Empty;
            var segments = Value.Split('/');
            for (var i = 0; i < segments.Length; i++) segments[i] = Uri.EscapeDataString(segments[i]);
            return string.Join("/", segments);
        }

        public bool StartsWithSegments(PathString other)
        {
            return StartsWithSegments(other, out _);
        }

        /// <summary>True when this path is <paramref name="other"/> or continues it at a '/'; gives what follows.</summary>
        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            var value1 = Value ?? string.Empty;
            var value2 = other.Value ?? string.Empty;
            if (value1.StartsWith(value2, StringComparison.OrdinalIgnoreCase)
                && (value1.Length == value2.Length || value1[value2.Length] == '/'))
            {
                remaining = new PathString(value1.Substring(value2.Length));
                return true;
            }
            remaining = Empty;
            return false;
        }

        public PathString Add(PathString other)
        {
            return new PathString((Value ?? string.Empty) + other.Value);
        }

        public bool Equals(PathString other)
        {
            return string.Equals(Value ?? string.Empty, other.Value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is PathString other && Equals(other);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Value ?? string.Empty);
        }

        public static bool operator ==(PathString left, PathString right) => left.Equals(right);

        public static bool operator !=(PathString left, PathString right) => !left.Equals(right);

        public static PathString operator +(PathString left, PathString right) => left.Add(right);

        public override string ToString()
        {
            return ToUriComponent();
        }
    }
}
