namespace Silhouette.Common.Util {
	using System;
	using System.Linq;

	/// <summary>
	/// Represents a six-character, upper-case alphanumeric PIN, used in various places.
	/// </summary>
	public sealed class Pin: IEquatable<Pin> {
		/// <summary>
		/// The length of a valid PIN.
		/// </summary>
		public const int Length = 6;
		private readonly string pin;

		/// <summary>
		/// Initializes this PIN with the given candidate.
		/// </summary>
		/// <param name="pin">
		/// A string representing a valid PIN.
		/// </param>
		public Pin(string pin) {
			if (pin == null) throw new ArgumentNullException("pin");
			if (!IsValidFormat(pin)) throw new ArgumentException("Invalid pin.", "pin");
			this.pin = pin;
		}

		/// <summary>
		/// Gets a value indicating whether the provided candidate
		/// is a valid PIN.
		/// </summary>
		/// <param name="candidate">
		/// The candidate value to test, or <see langword="null"/>.
		/// </param>
		/// <returns>
		/// See summary.
		/// </returns>
		public static bool IsValidFormat(string candidate)
		{
			if (string.IsNullOrWhiteSpace(candidate) || candidate.Length != Length) return false;
			// Any non-lower-case letter or digit passes, including non-ASCII ones, so "ABC123" is
			// valid and "abc123" is not.
			if (!candidate.All(c => char.IsLetterOrDigit(c) && !char.IsLower(c))) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Attempts to parse the given value as a PIN. If successful, the value is assigned to the
		/// given output parameter; if not, <see langword="null"/> is assigned.
		/// </summary>
		/// <param name="candidate">
		/// The candidate value to test for PIN-ness, or <see langword="null"/>.
		/// </param>
		/// <param name="pin">
		/// The variable to assign the new <see cref="Pin"/> to, or <see langword="null"/>. Can be
		/// disregarded without worry if this method fails.
		/// </param>
		/// <returns>
		/// See summary.
		/// </returns>
		public static bool TryParse(string candidate, out Pin pin)
		{
			pin = null;
			if (candidate == null) {
				return false;
			}

			// Normalises before validating, so " abc123 " parses as "ABC123", while the
			// constructor would reject "abc123".
			candidate = candidate.Trim().ToUpperInvariant();
			if (!IsValidFormat(candidate)) {
				return false;
			}

			pin = new Pin(candidate);
			return true;
		}

		/// <inheritdoc />
		public static bool operator ==(Pin left, Pin right) {
			// Cast to object so the null test does not call this operator again and recurse.
			if ((object)left == null) return (object)right == null;
			return left.Equals(right);
		}

		/// <summary>The string value of the pin, which may be <see langword="null"/>.</summary>
		public static implicit operator string(Pin pin) {
			if (pin == null) return null;
			return pin.pin;
		}

		/// <inheritdoc />
		public static bool operator !=(Pin left, Pin right) {
			return !(left == right);
		}

		/// <inheritdoc />
		public override bool Equals(object obj) {
			return this.Equals(obj as Pin);
		}

		/// <inheritdoc cref="IEquatable{T}.Equals(T)" />
		public bool Equals(Pin other) {
			if ((object)other == null) return false;
			if ((object)this == (object)other) return true;
			// Ordinal comparison is enough because every stored value is already upper-case.
			return string.Equals(this.pin, other.pin);
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			// The constructor rejects null, so pin is always set here.
			return this.pin.GetHashCode();
		}

		/// <inheritdoc />
		public override string ToString() {
			return this.pin;
		}
	}
}
