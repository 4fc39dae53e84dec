namespace Silhouette.Common.OperationHandling
{
    /// <summary>
    /// Represents the status of an operation to a backend service.
    /// 
    /// Used by the service layer to share information about the status of the underlying request.
    /// </summary>
    public enum OperationStatus
    {
        /// <summary>
        /// The request was successful (2xx HTTP codes)
        /// </summary>
        Success = 0,

        /// <summary>
        /// The request was unsuccessful because the resource requested was not found (404 HTTP code)
        /// </summary>
        NotFound,

        /// <summary>
        /// The request was syntactically and/or semantically invalid (400 HTTP code). Error contains the reason
        /// </summary>
        ValidationError,

        /// <summary>
        /// The request was unsuccessful because an exception was thrown (500 HTTP code)
        /// </summary>
        ServerError,

        /// <summary>
        /// The request was unsuccessful because there was a conflict modifying the resource.
        /// </summary>
        Conflict,

        /// <summary>
        /// The request failed because the server determined it was not 'safe' to execute.
        /// </summary>
        Forbidden,

        /// <summary>
        /// The request found the resource in its cache so did not attempt to retrieve it.
        /// </summary>
        NotModified
    }
}
