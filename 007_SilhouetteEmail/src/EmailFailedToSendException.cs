using System;
using System.Net.Mail;

namespace Silhouette.Email
{
    /// <summary>
    /// The exception that is thrown when an email fails to send.
    /// </summary>
    [Serializable]
    public class EmailFailedToSendException : Exception
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="EmailFailedToSendException"/> class.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception.
        /// If the innerException parameter is not a null reference, the current exception is raised in a
        /// catch block that handles the inner exception.
        /// </param>
        /// <param name="emailId">
        /// The id of the email that failed to send.
        /// </param>
        /// <param name="smtpStatusCode">
        /// The SMTP status code.
        /// </param>
        public EmailFailedToSendException(
            string message,
            Exception innerException,
            Guid emailId,
            SmtpStatusCode smtpStatusCode)
            : base(message, innerException)
        {
            // These values are kept apart from the message so retry handling can read the status
            // code without parsing text.
            this.EmailId = emailId;
            // EmailSender uses GeneralFailure when the cause is not an SmtpException, and that
            // code is classed as permanent.
            this.SmtpStatusCode = smtpStatusCode;
        }

        /// <summary>
        /// Gets the id of the email.
        /// </summary>
        public Guid EmailId { get; }

        /// <summary>
        /// Gets the <see cref="SmtpStatusCode"/>.
        /// </summary>
        public SmtpStatusCode SmtpStatusCode { get; }

        /// <inheritdoc />
        public override string Message
            => base.Message
               + $", {nameof(this.EmailId)}: '{this.EmailId}', {nameof(this.SmtpStatusCode)}: '{this.SmtpStatusCode}'";
    }
}
