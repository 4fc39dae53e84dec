namespace Silhouette.Reports.SingleAssessment
{
    /// <summary>
    /// Create a mutable wrapper around a basic value, such that a value can be passed by reference
    /// </summary>
    public sealed class Mutable<T>
    {
        /// <summary>
        /// Changes made through this setter are seen by every holder of this same instance.
        /// Assigning a plain T to a Mutable variable creates a new wrapper instead, leaving the
        /// shared one unchanged.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Constructs an instance of the <see cref="Mutable{T}"/> class.
        /// </summary>
        /// <param name="x">The <typeparamref name="T"/> to create the <see cref="Mutable{T}"/> instance with.</param>
        public Mutable(T x)
        {
            // For a reference type T, the caller's object itself is held.
            Value = x;
        }

        /// <summary>
        /// Implicitly converts a <typeparamref name="T"/> into an <see cref="Mutable{T}"/> instance.
        /// </summary>
        /// <param name="x">The <typeparamref name="T"/> to convert.</param>
        /// <returns>A new <see cref="Mutable{T}"/> instance that wraps the given <typeparamref name="T"/> value.</returns>
        public static implicit operator Mutable<T>(T x) => new Mutable<T>(x);

        /// <summary>
        /// Returns a string representation of the mutable value.
        /// </summary>
        /// <returns>The string representation of the mutable value.</returns>
        public override string ToString() => Value.ToString();
    }
}
