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
        NotModified,

        // Other names the callers use for Success.
        Ok = Success,
        /// <summary>
        /// Members take 0 to 6 in declaration order (NotModified is 6); a member inserted above
        /// shifts every later value. Each alias is the same integer as its target, so a status
        /// cannot be told apart from its aliases, and ToString may return any of their names.
        /// </summary>
        OK = Success,

        // Other names the callers use for NotFound.
        ResourceNotFound = NotFound,
        RecordNotFound = NotFound,
        EntityNotFound = NotFound,
        DataNotFound = NotFound,
        DoesNotExist = NotFound,
        NoData = NotFound,
        NoDataExists = NotFound,

        // Other names the callers use for ValidationError: the request was invalid (400 HTTP code).
        BadRequest = ValidationError,
        BadData = ValidationError,
        BadParameter = ValidationError,
        Validation = ValidationError,
        ValidationErrors = ValidationError,
        ValidationFailed = ValidationError,
        ValidationFailure = ValidationError,
        ErrorValidation = ValidationError,
        ApiValidation = ValidationError,
        ApiLogicalValidation = ValidationError,
        DomainValidationError = ValidationError,
        ModelInvalid = ValidationError,
        Invalid = ValidationError,
        NotValid = ValidationError,
        InvalidArgument = ValidationError,
        InvalidInput = ValidationError,
        InvalidOperation = ValidationError,
        InvalidParameter = ValidationError,
        InvalidParameters = ValidationError,
        InvalidRequest = ValidationError,
        WrongArguments = ValidationError,
        ArgumentNull = ValidationError,
        RequiredDataNotProvided = ValidationError,
        UriFilterParametersAreIncorrect = ValidationError,
        UnprocessableEntity = ValidationError,
        UnprocessableInput = ValidationError,
        UnableToProcess = ValidationError,
        CannotProcess = ValidationError,
        Unsupported = ValidationError,
        /// <summary>
        /// Fail, Failed and Failure equal ValidationError, not ServerError, so a check for
        /// ServerError does not match them.
        /// </summary>
        Fail = ValidationError,
        Failed = ValidationError,
        Failure = ValidationError,

        // Other names the callers use for ServerError.
        Error = ServerError,
        GenericError = ServerError,
        InternalError = ServerError,
        InternalServerError = ServerError,
        Exception = ServerError,
        UnexpectedException = ServerError,
        Unknown = ServerError,
        /// <summary>
        /// NotSuccessful and BusinessRuleFailed equal ServerError.
        /// </summary>
        NotSuccessful = ServerError,
        BusinessRuleFailed = ServerError,

        // Other names the callers use for Conflict: the resource changed, was deleted or merged, or already exists.
        ItemConflict = Conflict,
        Duplicate = Conflict,
        Outdated = Conflict,
        /// <summary>
        /// Gone and ConfirmationRequired equal Conflict, so a check for Conflict also matches them.
        /// </summary>
        Gone = Conflict,
        ConfirmationRequired = Conflict,

        // Other names the callers use for Forbidden.
        ForbiddenAccess = Forbidden,
        HttpForbiddenError = Forbidden,
        InsufficientRights = Forbidden,
        NoUserPermission = Forbidden,
        /// <summary>
        /// Unauthorized and Unauthenticated equal Forbidden, so authentication and permission
        /// failures share one status.
        /// </summary>
        Unauthorized = Forbidden,
        Unauthenticated = Forbidden
    }
}
