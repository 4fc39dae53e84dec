/*
 * Builds a mailto URL from a recipient, subject and body, then starts it so the registered mail
 * handler opens a prefilled message. The address is parsed and rewritten first. The subject and
 * body have environment variables expanded, are URL-encoded, and have plus signs replaced with
 * %20.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Web;
namespace PridaDex {
	internal class MailTo {
		private static readonly Utility Utility = new Utility();

		public bool SendMail(string mailToAddress, string subject, string messageText) {
			if (mailToAddress == null)
				throw new ArgumentNullException("mailToAddress");

			try {
				MailAddress mail = new MailAddress(mailToAddress);
				if (string.IsNullOrEmpty(mail.DisplayName))
					mailToAddress = string.Format("{0}@{1}", mail.User, mail.Host);
				else
					mailToAddress = string.Format("{0}<{1}@{2}>", HttpUtility.UrlEncode(mail.DisplayName.Trim()).Replace("+", "%20"), mail.User, mail.Host);
			} catch (Exception ex) {
				throw new ArgumentException("Invalid email address", ex);
			}

			string url = string.Format("mailto:{0}?Subject={1}&Body={2}", mailToAddress, HttpUtility.UrlEncode(MailTo.Utility.ExpandEnvVars(subject)).Replace("+", "%20"), HttpUtility.UrlEncode(MailTo.Utility.ExpandEnvVars(messageText)).Replace("+", "%20"));
			using (Process process = new Process()) {
				process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
				process.StartInfo.FileName = url;
				try {
					process.Start();
				} catch {
					return false;
				}
				try {
					process.WaitForExit();
					return true;
				} catch (Exception e) {
					// WaitForExit throws InvalidOperationException when no process is tied to the
					// object, which can happen after starting a URL; that case still counts as a
					// successful launch.
					return e is InvalidOperationException;
				}
			}
		}
	}
}
