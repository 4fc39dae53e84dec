namespace Silhouette.Common.OperationHandling
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The result of an operation that returns a value of type <typeparamref name="T"/>. Use the static methods to create one.
    /// </summary>
    public class OperationResult<T> : IOperationResult<T>
    {
        private static readonly OperationError[] NoErrors = new OperationError[0];

        protected OperationResult(OperationStatus status, T result, string eTag, string message, IEnumerable<OperationError> errors)
        {
            this.Status = status;
            this.Result = result;
            this.ETag = eTag;
            this.Message = message;
            // Null errors become empty, null entries are dropped and the list is copied.
            this.Errors = (errors ?? NoErrors).Where(e => e != null).ToList().AsReadOnly();
        }

        public bool Success
        {
            get { return this.Status == OperationStatus.Success; }
        }

        public bool IsNotOk
        {
            get { return !this.Success; }
        }

        public OperationStatus Status { get; }

        public string Message { get; }

        public IReadOnlyCollection<OperationError> Errors { get; }

        public T Result { get; }

        public string ETag { get; }

        public bool HasETag
        {
            // An empty ETag still counts; only null means none.
            get { return this.ETag != null; }
        }

        public static OperationResult<T> Ok(T result, string eTag = null)
        {
            // Ok without an eTag gives HasETag false.
            return new OperationResult<T>(OperationStatus.Success, result, eTag, null, null);
        }

        /// <summary>
        /// The caller's copy is current: no result, only the ETag it was checked against.
        /// </summary>
        public static OperationResult<T> NotModified(string eTag)
        {
            // Result is default(T), which is null for reference types and zero for value types, so
            // check Status before reading it.
            return new OperationResult<T>(OperationStatus.NotModified, default(T), eTag, null, null);
        }

        /// <summary>
        /// The change conflicts with the stored state; <paramref name="result"/> carries that state.
        /// </summary>
        public static OperationResult<T> Conflict(T result, params OperationError[] errors)
        {
            // This is the only failure that carries a result; Success is still false.
            return new OperationResult<T>(OperationStatus.Conflict, result, null, null, errors);
        }

        public static OperationResult<T> Error(OperationStatus status)
        {
            // Error results carry default(T) and no ETag.
            return new OperationResult<T>(status, default(T), null, null, null);
        }

        public static OperationResult<T> Error(OperationStatus status, string message)
        {
            return new OperationResult<T>(status, default(T), null, message, null);
        }

        public static OperationResult<T> Error(OperationStatus status, OperationError error)
        {
            return new OperationResult<T>(status, default(T), null, null, new[] { error });
        }

        public static OperationResult<T> Error(OperationStatus status, params OperationError[] errors)
        {
            return new OperationResult<T>(status, default(T), null, null, errors);
        }
    }
}
