namespace Silhouette.Common.OperationHandling
{
    using System.Collections.Generic;

    /// <summary>
    /// Describes the result of some operation. The operation is assumed to originate from our WCF services, but does not need to be.
    /// </summary>
    public interface IOperationResult
    {
        /// <summary>
        /// True if the operation was successful, else false.
        /// </summary>
        bool Success { get; }

        /// <summary>
        /// True if the operation was not successful.
        /// </summary>
        bool IsNotOk { get; }

        /// <summary>
        /// The status that was returned by the operation. This roughly corresponds to a HTTP status code.
        /// </summary>
        OperationStatus Status { get; }

        /// <summary>
        /// An end user message describing the status and what further actions need to be taken (if any).
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Any attached errors that occurred. May be an empty set.
        /// </summary>
        IReadOnlyCollection<OperationError> Errors { get; }
    }
}
