/*
 * Builds a MailMessage from a sender, a recipient list and a subject, then sends it over SMTP
 * using a server, port, SSL setting and optional credentials passed on each call. The single
 * shared instance holds no state, so every send configures its own SmtpClient.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace Silhouette.Common
{
	public class Emailer
	{
		private static Emailer instance;

		protected Emailer(){ }

		public static Emailer Instance
		{
			get
			{
				if (instance == null)
					instance = new Emailer();

				return instance;
			}
		}

		/// <summary>
		/// Static, so no instance is needed. Each address is parsed by MailAddress, and an empty
		/// recipient array yields a message with no To entries.
		/// </summary>
		public static MailMessage CreateMailMessage(string addressFrom,
                                                    string[] addressesTo,
                                                    string subject)
        {
            MailMessage message = new MailMessage();
            message.Subject = subject;
            message.From = new MailAddress(addressFrom);

            foreach (string addressTo in addressesTo)
            {
                message.To.Add(new MailAddress(addressTo));
            }

            return message;
        }

		public void SendMessage(
            MailMessage message,
            string server,
            int    port,
            bool   enableSSL,
            string username,
            string password)
		{
			SmtpClient mailer = new SmtpClient(server, port);
            mailer.DeliveryMethod = SmtpDeliveryMethod.Network;
            mailer.EnableSsl = enableSSL;

            // Only supply username/password, if they were actually specified.
            if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
            {
                // UseDefaultCredentials is cleared before Credentials is assigned, because
                // changing it afterwards would replace the supplied credentials.
                mailer.UseDefaultCredentials = false;
                mailer.Credentials = new NetworkCredential(username, password);
            }

            // Send blocks until the server accepts the message or throws.
            mailer.Send(message);
		}
	}
}
