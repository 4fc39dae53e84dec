/*
 * Holds the settings of one exception filter as plain get/set properties with no logic of its own.
 * A new filter starts active, with the unchanged dialog type, an empty class name and message, the
 * unhandled exception type and the fhtNorteRen handler type.
 */
namespace PridaDex
{
    public class EurekaExceptionFilter
    {
        private bool __Active = true;
        public bool Active
        {
            get { return __Active; }
            set { __Active = value; }
        }
        private FilterDialogType __DialogType = FilterDialogType.fdtUnchanged;
        public FilterDialogType DialogType
        {
            get { return __DialogType; }
            set { __DialogType = value; }
        }
        /// <summary>
        /// Defaults to an empty string rather than null, as does ExceptionMessage.
        /// </summary>
        private string __ExceptionClassName = "";
        public string ExceptionClassName
        {
            get { return __ExceptionClassName; }
            set { __ExceptionClassName = value; }
        }
        private string __ExceptionMessage = "";
        public string ExceptionMessage
        {
            get { return __ExceptionMessage; }
            set { __ExceptionMessage = value; }
        }
        private FilterExceptionType __ExceptionType = FilterExceptionType.fetUnhandled;
        public FilterExceptionType ExceptionType
        {
            get { return __ExceptionType; }
            set { __ExceptionType = value; }
        }
        private FilterHandlerType __HandlerType = FilterHandlerType.fhtNorteRen;
        public FilterHandlerType HandlerType
        {
            get { return __HandlerType; }
            set { __HandlerType = value; }
        }
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value.
        /// </summary>
        private FilterActionType __ActionType;
        public FilterActionType ActionType
        {
            get { return __ActionType; }
            set { __ActionType = value; }
        }
    }
}
