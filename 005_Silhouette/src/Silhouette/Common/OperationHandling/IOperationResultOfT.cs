namespace Silhouette.Common.OperationHandling
{
    /// <summary>
    /// The generic version of an <see cref="IOperationResult"/> which is the result of a successful (or attempted/failed) call to the backend.
    /// </summary>
    public interface IOperationResult<out T> : IOperationResult
    {
        /// <summary>
        /// The result of the call. May be null even in success cases.
        /// </summary>
        T Result { get; }

        /// <summary>
        /// Additional metadata about the results of the operation.
        /// </summary>
        string ETag { get; }

        /// <summary>
        /// True if the ETag is set.
        /// </summary>
        bool HasETag { get; }
    }
}
