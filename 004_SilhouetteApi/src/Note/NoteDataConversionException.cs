using System;

namespace Silhouette.Api.Note
{
    /// <summary>
    /// The exception thrown when note data could not be converted from the supplied values.
    /// </summary>
    public sealed class NoteDataConversionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Exception">Exception</see> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="note">The note the exception relates to.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
        public NoteDataConversionException(NoteValidationData note, Exception innerException)
            : base(null, innerException)
        {
            // The note is kept so the caller can validate it individually before rethrowing.
            Note = note;
        }

        /// <summary>
        /// Gets the note the exception relates to.
        /// </summary>
        /// <value>
        /// The note.
        /// </value>
        public NoteValidationData Note { get; }
    }
}
