namespace Silhouette.Common.OperationHandling
{
    /// <summary>
    /// An error attached to an <see cref="IOperationResult"/>: the field (or input) it concerns and an end user message.
    /// </summary>
    public class OperationError
    {
        public OperationError(string field, string message)
            : this(field, message, null)
        {
        }

        public OperationError(string field, string message, object data)
        {
            this.Field = field;
            this.Message = message;
            this.Data = data;
        }

        /// <summary>
        /// An error that concerns no field, with the status a result made from it carries.
        /// </summary>
        public OperationError(OperationStatus errorCode, string message)
            : this(null, message, null)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// The name of the field or input the error concerns. May be empty.
        /// </summary>
        public string Field { get; }

        /// <summary>
        /// An end user message describing the error.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The offending value, if any.
        /// </summary>
        public object Data { get; }

        /// <summary>
        /// The status the error stands for, if it was made with one.
        /// </summary>
        public OperationStatus? ErrorCode { get; }

        /// <summary>
        /// A failed result that carries this error, with its status (an error made without one gives a server error).
        /// </summary>
        public OperationResult ToResult()
        {
            return OperationResult.Error(this.ErrorCode ?? OperationStatus.ServerError, this);
        }
    }
}
