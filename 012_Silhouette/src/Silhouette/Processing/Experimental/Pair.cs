using System;

namespace Silhouette.Processing.Experimental
{
	/// <summary>
	/// Represents an object composed of a pair of T values.
	/// </summary>
	/// <typeparam name="T">Type stored in the pair</typeparam>
	internal struct Pair<T> : IEquatable<Pair<T>>
	{
		private readonly T first;
		private readonly T second;

		/// <summary>
		/// Initializes a new instance of the <see cref="Pair{T}"/> struct.
		/// </summary>
		/// <param name="first">The first.</param>
		/// <param name="second">The second.</param>
		public Pair(T first, T second)
		{
			this.first = first;
			this.second = second;
		}

		/// <summary>
		/// Gets the first of pair values.
		/// </summary>
		public T First
		{
			get { return first; }
		}

		/// <summary>
		/// Gets the second of pair values.
		/// </summary>
		public T Second
		{
			get { return second; }
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// XOR is symmetric, so (a,b) and (b,a) hash alike, matching the unordered Equals. Any
			// pair with equal halves hashes to 0, and a null half throws here.
			return first.GetHashCode() ^ second.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			// If parameter is null return false.
			if (object.ReferenceEquals(obj, null))
			{
				return false;
			}

			// If parameter cannot be cast to Point return false.
			if (this.GetType() != obj.GetType())
			{
				// A boxed pair of another T fails this check, so a Pair<int> never equals a
				// Pair<long>.
				return false;
			}

			return Equals((Pair<T>)obj);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		public bool Equals(Pair<T> other)
		{
			// Order is ignored: Pair(1,2) equals Pair(2,1). Equals is called on other's halves, so
			// a null half in other throws.
			if (other.first.Equals(this.first) && other.second.Equals(this.second))
			{
				return true;
			}

			return other.first.Equals(this.second) && other.second.Equals(this.first);
		}
	}
}
