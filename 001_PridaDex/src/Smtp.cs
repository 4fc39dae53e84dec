/*
 * Sends a plain-text email with base64 file attachments to each address in a list, speaking SMTP
 * through EurekaSmtpClient. SendMail splits the recipients and, for each one, either resolves the
 * domain's MX hosts or uses the given host. SendSingleAddressEmail then tries each host in turn
 * through TrySendSingleAddressEmail, which handles the greeting, optional STARTTLS and login, and
 * the MIME message. Progress and status events fire along the way, and status text is read from
 * the ExceptionData that SendMail stores first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Windows.Forms;
using PridaDex;

namespace PridaDex
{
	#region ChangeStateDelegate

	/// <summary>
	/// Carries the status text raised through StatusChanged.
	/// </summary>
	public class StatusChangedEventArgs : EventArgs
	{
		private readonly string status;

		public StatusChangedEventArgs(string status)
		{
			this.status = status;
		}

		public string Status
		{
			get { return status; }
		}
	}

	#endregion

	public class Smtp
	{
		/// <summary>
		/// One shared instance serves every Smtp object; the Utility methods shown keep no state.
		/// </summary>
		private static readonly Utility Utility = new Utility();

        /// <summary>
        /// Set at the start of each SendMail call and read by SmtpStatusToString whenever a status
        /// is raised.
        /// </summary>
        private ExceptionData ExceptData;

		#region ProgressBarEvents

        public event EventHandler<ProgressBarEventArgs> DataSent;
        public event EventHandler<ProgressBarEventArgs> EmailServerProcessed;
        public event EventHandler<ProgressBarEventArgs> RecipientProcessed;
		
		#endregion

		#region ChangeStateEvent

        public event EventHandler<StatusChangedEventArgs> StatusChanged;

		#endregion

		#region Send report

		/// <summary>
		/// Returns true when at least one recipient was sent to, and false for an empty list. With
		/// asServer, each message goes straight to the recipient's MX hosts with no login;
		/// otherwise every recipient goes through host with userID and password. Exceptions are
		/// rethrown, and Completed is raised in every case.
		/// </summary>
		public bool SendMail(bool asServer, string loggedUser, string from, string host, int port, string userID, string password,
            string mailTo, string subject, string body, string[] attachments, List<string> customAttachments, ProxySocket proxy,
		    bool useSsl, ExceptionData exceptData)
		{
            ExceptData = exceptData;

			if (subject == null)
				throw new ArgumentNullException("subject");

			ChangeStatus(SmtpStatus.Init, null, null);

			string[] hosts;
			bool result = false;

			// %NAME% environment references in the subject and body are expanded before sending.
			subject = Utility.ExpandEnvVars(subject);
			body = Utility.ExpandEnvVars(body);

			List<string> mailToList = new List<string>();
            // Recipients are split on commas and semicolons, trimmed, and empty entries are
            // dropped; for example, "a@x; b@y,," gives two addresses.
            Utility.ExtractList(mailTo, ref mailToList, new [] { ',', ';' }, false, false);
			try
			{
				// Recipient progress runs from 0 to Count: it is raised once before the first
				// recipient and once after each one.
				RaiseNewRecipientEvent(0, mailToList.Count);
				for (int i = 0; i < mailToList.Count; i++)
				{
					if (asServer)
					{
						ChangeStatus(SmtpStatus.MxRecordResolving, null, mailToList[i]);
						MailServerNameResolver mailResolver = new MailServerNameResolver();
						// The MX lookup for the recipient's domain supplies the host list for this
						// recipient.
						hosts = mailResolver.GetMXServersFromEmail(mailToList[i], 30000);

						// The parameters themselves are overwritten, so credentials stay cleared
						// for every later recipient too.
						userID = password = "";
					}
				    else
					{
					    hosts = new string[1];
						hosts[0] = host;
					}

                    // |= makes the overall result true if any recipient succeeded, and later
                    // failures do not clear it.
                    result |= SendSingleAddressEmail(loggedUser, from, hosts, port, userID, password, mailToList[i], subject, body, attachments, 
					                                 customAttachments, proxy, useSsl);
                    RaiseNewRecipientEvent(i + 1, mailToList.Count);
				}

				return result;
			}
			catch (Exception ex)
			{
				result = false;
                throw ex;
			}
			finally
			{
                ChangeStatus(SmtpStatus.Completed, null, null);
			}
		}

		private bool SendSingleAddressEmail(string loggedUser, string from, string[] hosts, int port, string userID, string password,
		    string mailTo, string subject, string body, string[] attachments, List<string> customAttachments,
            ProxySocket proxy, bool useSsl)
		{
            // Server progress starts at 0 of hosts.Length and advances after each failed host; for
            // example, with three hosts and success on the second, the events are (0,3) and (1,3).
            // The first host that accepts the message ends the loop, while an exception from a
            // host propagates instead of moving on to the next.
            int current = 0;
            RaiseNewEmailServerAttemptEvent(current++, hosts.Length);
            foreach (string host in hosts)
			{
			    if(TrySendSingleAddressEmail(loggedUser, from, host, port, userID, password, mailTo, subject, body, 
				                             attachments, customAttachments, proxy, useSsl))
					return true;

                RaiseNewEmailServerAttemptEvent(current++, hosts.Length);
			}

			return false;
		}

		private bool TrySendSingleAddressEmail(string loggedUser, string from, string host, int port, string userID, string password, 
		    string mailTo, string subject, string body, string[] attachments, List<string> customAttachments,
            ProxySocket proxy, bool useSsl)
		{
            // The boundary must match the literal in GetAttachmentFile, because every attachment
            // part built there opens with it.
            string limiter = "=_xcjvnxkbhvfkxzhfdbvzldjhfv";
           
			bool result = true;

			using (EurekaSmtpClient smtpClient = new EurekaSmtpClient(host, port, 30000, proxy))
			{
				try
				{
                    ChangeStatus(SmtpStatus.Connecting, host, mailTo);
                    // When from has no display name, loggedUser becomes the display name, and from
                    // is rewritten in formatted address form for the From header.
                    MailAddress mailAddress = new MailAddress(from);
					if (string.IsNullOrEmpty(mailAddress.DisplayName))
                        mailAddress = new MailAddress(from, loggedUser);
                    from = mailAddress.ToString();

                    string mimeOptions = string.Format (
                        "Content-Type: {0}; boundary=\"{1}\";\r\nMIME-Version: 1.0", "multipart/mixed", limiter);
                    // Attachments are read and encoded here, before the connection opens. The
                    // closing --boundary-- ends the multipart body.
                    string plainText = string.Format (
                        "This is a multi-part message in MIME format\r\n\r\n--{0}\r\nContent-Type: text/plain\r\n" +
                            "Content-Transfer-Encoding: 7bit\r\n\r\n{1}\r\n{2}--{0}--\r\n",
                        limiter, body, GetAttachmentFiles(attachments, customAttachments));

					smtpClient.Open();
                    ChangeStatus(SmtpStatus.Connected, host, mailTo);

				    // On the HELO fallback path, neither STARTTLS nor login is attempted, and the
				    // session goes on to MAIL FROM once RSET is accepted.
				    if (!smtpClient.SendCommand("EHLO " + Dns.GetHostName(), 250))
				    {
                        //EHLO (extended HELO) is being used when authenticating, as it is required for some reason by servers like Gmail. 
                        //However, there are a lot of SMTP servers out there which do not support EHLO (and return error 500), 
                        //thus an attempt to use HELO command is made if previous one has failed and TLS is not required.
                        if (!useSsl && smtpClient.SendCommand("HELO " + Dns.GetHostName(), 250))
                            result = smtpClient.SendCommand("RSET", 250);
                        else
                            result = false;
                    }
				    else
				    {
                        // EHLO is sent again after STARTTLS because the session restarts under
                        // TLS.
                        if (useSsl)
                        {
                            ChangeStatus(SmtpStatus.StartTls, host, mailTo);
                            if(!smtpClient.SendStartTlsCommand() || !smtpClient.SendCommand("EHLO " + Dns.GetHostName(), 250))
                                return false;
                        }

                        if(!smtpClient.SendCommand("RSET", 250))
				            return false;

				        // Login is attempted only when both userID and password are non-empty.
				        // AUTH LOGIN sends each as base64 of its ASCII bytes; for example, user is
				        // sent as dXNlcg==.
				        if (userID != "" && password != "")
				        {
                            ChangeStatus(SmtpStatus.Authentication, host, mailTo);
                            if (smtpClient.SendCommand("AUTH LOGIN", 334, 500, 502) &&
                                smtpClient.SendCommand(Convert.ToBase64String(Encoding.ASCII.GetBytes(userID)), 334, 500, 502))
                                result = smtpClient.SendCommand(Convert.ToBase64String(Encoding.ASCII.GetBytes(password)), 235, 500, 502);
                            else
                                result = false;
				        }
                        else
                            result = true;
				    }

				    if (!result)
				        return false;

				    // The envelope sender is the bare address, without the display name.
				    if (!smtpClient.SendCommand("MAIL FROM:<" + mailAddress.Address + ">", 250))
				        return false;

                    // Date uses the RFC 1123 format, Subject and To pass through OneString so each
                    // stays on one line, and the Message-ID comes from the tick count. Body lines
                    // that start with a dot get a second dot, and the final dot after the body's
                    // last CRLF forms the end-of-data line.
                    string inner = string.Format(
                        "Date: {0:r}" +
                        "\r\nFrom: {1}" +
                        "\r\nSubject: {2}" +
                        "\r\nTo: <{3}>" +
                        "\r\n{4}" +
                        "\r\nMessage-ID: <{5}@localhost.com>" +
                        "\r\n" +
                        "\r\n{6}.",
                        DateTime.UtcNow, from, Utility.OneString(subject), Utility.OneString(mailTo), mimeOptions,
                        Environment.TickCount, plainText.Replace("\n.", "\n.."));

                    // RCPT TO and DATA must both be accepted before the message text is sent.
                    if (!smtpClient.SendCommand("RCPT TO:<" + mailTo + ">", 250, 251) || !smtpClient.SendCommand("DATA", 354))
						return false;

			        ChangeStatus(SmtpStatus.Sending, host, mailTo);

					// Send progress is forwarded only during the message transfer, and the handler
					// is detached afterwards.
					smtpClient.DataSent += OnDataSent;
					bool smtpResult = smtpClient.SendCommand(inner, 250);
					smtpClient.DataSent -= OnDataSent;

					return smtpResult;
				}
				catch (Exception ex)
				{
                    // The message is shown in a box, then the exception is rethrown, which stops
                    // the host loop in SendSingleAddressEmail.
                    MessageBox.Show(
                        "This information is showed only if the project is compiled on Debug mode\r\n\r\n" + ex.Message);
					throw ex;
				}
			}
		}

		/// <summary>
		/// Custom attachments come first, then attachments, and either list may be null. A missing
		/// file contributes nothing.
		/// </summary>
		private string GetAttachmentFiles(string[] attachments, List<string> customAttachments)
		{
            string result = "";
            List<string> allFiles = new List<string>();

            if (customAttachments != null && customAttachments.Count > 0)
            {
                string[] filesCustom = new string[customAttachments.Count];
                customAttachments.CopyTo(filesCustom, 0);
                allFiles.AddRange(filesCustom);
            }

            if (attachments != null)
                allFiles.AddRange(attachments);

            foreach (string file in allFiles)
                result += GetAttachmentFile(file);

			return result;
		}

        /// <summary>
        /// Reads each whole file into memory and base64-encodes it in lines of 76 characters.
        /// </summary>
        private string GetAttachmentFile(string fileName)
        {
            string limiter = "=_xcjvnxkbhvfkxzhfdbvzldjhfv";

            // A path that does not exist is skipped silently, so it adds no MIME part.
            if (!File.Exists(fileName))
                return "";

            string name = Path.GetFileName(fileName);
            string mimeType;
            // Only the .png extension, in any case, is labelled image/png; every other file is
            // sent as application/octet-stream.
            if(Path.GetExtension(fileName).ToUpper() == ".PNG")
                mimeType = "image/png";
            else
                mimeType = "application/octet-stream";


            string content = string.Format(
                "\r\n--{0}\r\nContent-Type: {1};\r\n        name=\"{2}\"\r\nContent-Transfer-Encoding: " +
                    "base64\r\nContent-Disposition: attachment;\r\n        filename=\"{2}\"\r\n\r\n{3}\r\n", limiter, mimeType,
                name, Convert.ToBase64String(File.ReadAllBytes(fileName), Base64FormattingOptions.InsertLineBreaks));

            return content;
        }
		#endregion

        /// <summary>
        /// Maps a status to the custom dialog text from ExceptData. Several statuses share one
        /// text, and a status with no case falls back to its enum name.
        /// </summary>
        private string SmtpStatusToString(SmtpStatus newStatus)
        {
            switch (newStatus)
            {
                case SmtpStatus.Authentication:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Connected);
                case SmtpStatus.Completed:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Sent);
                case SmtpStatus.Connected:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Connected);
                case SmtpStatus.Connecting:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Connecting);
                case SmtpStatus.Init:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Connected);
                case SmtpStatus.MxRecordResolving:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Resolving);
                case SmtpStatus.Sending:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Sending);
                case SmtpStatus.StartTls:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Resolving);
                default:
                    return newStatus.ToString();
            }
        }

        #region OnChangeStatus

        /// <summary>
        /// No text is looked up unless StatusChanged has subscribers, and server and recipient do
        /// not enter the text.
        /// </summary>
        private void ChangeStatus(SmtpStatus newStatus, string server, string recipient)
        {
            if(StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs(SmtpStatusToString(newStatus)));
        }

        #endregion

        #region OnDataSent

        private void OnDataSent(object sender, ProgressBarEventArgs e)
        {
            if (DataSent != null)
                DataSent(this, e);
        }

        #endregion

        #region Report progress

        private void RaiseNewEmailServerAttemptEvent(int current, int total)
        {
            if(EmailServerProcessed != null)
                EmailServerProcessed(this, new ProgressBarEventArgs(current, total));
        }

        private void RaiseNewRecipientEvent(int current, int total)
        {
            if(RecipientProcessed != null)
                RecipientProcessed(this, new ProgressBarEventArgs(current, total));
        }
	    #endregion
	}
}
