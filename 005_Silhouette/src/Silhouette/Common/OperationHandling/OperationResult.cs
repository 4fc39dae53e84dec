namespace Silhouette.Common.OperationHandling
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The result of an operation that returns no value. Use the static methods to create one.
    /// </summary>
    public class OperationResult : IOperationResult
    {
        private static readonly OperationError[] NoErrors = new OperationError[0];

        /// <summary>
        /// The constructor is protected, so results come from the static methods or from
        /// subclasses.
        /// </summary>
        protected OperationResult(OperationStatus status, string message, IEnumerable<OperationError> errors)
        {
            this.Status = status;
            this.Message = message;
            // A null list becomes empty and null entries are dropped. The errors are copied, so
            // later changes to the caller's array do not show.
            this.Errors = (errors ?? NoErrors).Where(e => e != null).ToList().AsReadOnly();
        }

        public bool Success
        {
            // Success depends only on Status, never on Errors or Message.
            get { return this.Status == OperationStatus.Success; }
        }

        public bool IsNotOk
        {
            get { return !this.Success; }
        }

        public OperationStatus Status { get; }

        public string Message { get; }

        public IReadOnlyCollection<OperationError> Errors { get; }

        public static OperationResult Ok()
        {
            return new OperationResult(OperationStatus.Success, null, null);
        }

        public static OperationResult NotFound()
        {
            return new OperationResult(OperationStatus.NotFound, null, null);
        }

        public static OperationResult Error(OperationStatus status)
        {
            return new OperationResult(status, null, null);
        }

        public static OperationResult Error(OperationStatus status, string message)
        {
            return new OperationResult(status, message, null);
        }

        public static OperationResult Error(OperationStatus status, OperationError error)
        {
            // A single error is wrapped in an array. A null one is dropped, leaving no errors.
            return new OperationResult(status, null, new[] { error });
        }

        public static OperationResult Error(OperationStatus status, params OperationError[] errors)
        {
            return new OperationResult(status, null, errors);
        }
    }
}
