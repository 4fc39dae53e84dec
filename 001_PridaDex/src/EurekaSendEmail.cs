using System;
using System.Collections.Generic;

namespace PridaDex
{
    /// <summary>
    /// Static entry points for the three ways of sending a report: the default mail program, MAPI
    /// and SMTP.
    /// </summary>
    public static class EurekaSendEmail
    {
        /// <summary>
        /// Send mail to any email address default mail program with ability to add attachment
        /// </summary>
        /// <param name="mailToAddress">Email address of the receiper</param>
        /// <param name="subject">Subject of the mail</param>
        /// <param name="messageText">The message</param>
        /// <returns></returns>
        public static bool MailToSendMail(
                                           string mailToAddress, string subject,
                                           string messageText)
        {
            var mailTo = new MailTo();
            return mailTo.SendMail(mailToAddress, subject, messageText);
        }

        /// <summary>
        /// Wrapper to Mapi Send Mail
        /// </summary>
        public static bool MapiSendMail(
                                         string mailTo,
                                         string subject, string body,
                                         string[] attachments,
                                         List<string> customAttachments,
                                         bool showSendDialog)
        {
            var mapi = new Mapi();
            return mapi.SendMail(mailTo, subject, body, attachments, customAttachments, showSendDialog);
        }

        /// <summary>
        /// Wrapper to Smtp Mail program
        /// </summary>
        /// <param name="loggedUser">The user name of bug tracker</param>
        /// <param name="from">In my experience it was pointless but it had to be filled</param>
        /// <param name="host">Server name or ip</param>
        /// <param name="port">Port which is availiable on client side</param>
        /// <param name="userID">Email server login user name</param>
        /// <param name="password">Password for a login</param>
        /// <param name="mailTo">Email address of a receiper</param>
        /// <param name="subject">Subject of the mail</param>
        /// <param name="body">The message body</param>
        /// <param name="attachments">The attachments usually set to null</param>
        /// <param name="customAttachments">Files input by the user in the bug tracker window</param>
        /// <param name="useSsl">Some companies use SSL</param>
        /// <param name="ExceptionQueue">Contains exception happened when any of NorteRen handlers
        /// raised an exception (internal NorteRen error).</param>
        /// <param name="exceptData">Contains information about current exception</param>
        /// <returns></returns>
        public static bool SmtpSendMail(
                                        bool asServer,
                                         string loggedUser,
                                         string from, string host, int port,
                                         string userID, string password,
                                         string mailTo,
                                         string subject, string body,
                                         string[] attachments,
                                         List<string> customAttachments,
                                         bool useSsl,
                                         ref List<Exception>
                                             ExceptionQueue,
                                         ExceptionData exceptData)
        {
            // Passes no proxy and no sender, so the final overload creates a new Smtp and a
            // NoProxySocket. Callers must pass an initialized list for the ref parameter.
            return SmtpSendMail(asServer, loggedUser, from, host, port, userID, password, mailTo, subject, body,
                                 attachments, customAttachments, null, useSsl, null, exceptData);
        }

        public static bool SmtpSendMail(
                                         bool asServer,
                                         string loggedUser,
                                         string from, string host, int port,
                                         string userID, string password,
                                         string mailTo,
                                         string subject, string body,
                                         string[] attachments,
                                         List<string> customAttachments,
                                         ProxySocket proxy,
                                         bool useSsl,
                                         ref List<Exception>
                                             ExceptionQueue,
                                         ExceptionData exceptData)
        {
            // Passes the caller's proxy through and no sender, so a new Smtp is created.
            return SmtpSendMail(asServer, loggedUser, from, host, port, userID, password, mailTo, subject, body,
                                 attachments, customAttachments, proxy, useSsl, null, exceptData);
        }

        /// <summary>
        /// This overload lets a caller supply its own Smtp sender. When sender is null a new Smtp
        /// is created.
        /// </summary>
        public static bool SmtpSendMail(
                                         bool asServer,
                                         string loggedUser,
                                         string from, string host, int port,
                                         string userID, string password,
                                         string mailTo,
                                         string subject, string body,
                                         string[] attachments,
                                         List<string> customAttachments,
                                         ProxySocket proxy,
                                         bool useSsl, Smtp sender, ExceptionData exceptData)
        {
            try
            {
                if (sender == null)
                    sender = new Smtp();

                // Without a proxy, a NoProxySocket is created for this call and disposed once
                // SendMail returns. A supplied proxy is not disposed here and stays with the
                // caller.
                if (proxy == null)
                {
                    using (var proxy2 = new NoProxySocket())
                    {
                        return sender.SendMail(asServer, loggedUser, from, host, port, userID, password, mailTo,
                                                subject, body, attachments, customAttachments, proxy2, useSsl,
                                                exceptData);
                    }
                }
                return sender.SendMail(asServer, loggedUser, from, host, port, userID, password, mailTo,
                                        subject, body, attachments, customAttachments, proxy, useSsl, exceptData);
            }
            catch
            {
                // Any exception, including EurekaSocketException, becomes false, so callers get no
                // error detail from this method.
                return false;
            }
        }
    }
}
