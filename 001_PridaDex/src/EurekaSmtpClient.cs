using System;

namespace PridaDex
{
    /// <summary>
    /// SMTP over TCP built on EurekaClientSocket. Each reply is judged by the three-digit code at
    /// the start of the received text.
    /// </summary>
    public class EurekaSmtpClient : EurekaClientSocket
    {
        #region Constructor

        public EurekaSmtpClient(string host, int port, int timeout, ProxySocket socket)
            : base(host, port, true /*TCP*/, timeout, socket)
        {
        }

        #endregion

        public override void Open()
        {
            base.Open();
            // Read code 220 (Server ready)
            if (!GetText(220))
            {
                ProcessError(Log, null);
            }
        }

        /// <summary>
        /// Receive text from the mail server.
        /// To return true a mail server should answer one of given codes (<paramref name="codes"/>).
        /// </summary>
        /// <param name="codes">Possible codes</param>
        /// <returns>True is succes anoter false</returns>
        public bool GetText(params int[] codes)
        {
            string text = ReceiveFullText();

            // Only the first three characters are read. For example, "250-SIZE\r\n250 OK" gives
            // 250. Text shorter than three characters or not starting with a digit gives false.
            if (text.Length >= 3 && char.IsDigit(text[0]))
            {
                int code = int.Parse(text.Substring(0, 3));

                return Array.Exists(codes, x => x == code);
            }

            return false;
        }

        /// <summary>
        /// Sent the command <paramref name="command"/> to the mail server and wait answer.
        /// To return true a mail server should answer one of given codes (<paramref name="codes"/>).
        /// </summary>
        /// <param name="command">Command to send</param>
        /// <param name="codes">Good codes to sent</param>
        /// <returns>True is succes anoter false</returns>
        public bool SendCommand(string command, params int[] codes)
        {
            // An empty command returns false without sending anything.
            if (command == "")
                return false;
            // SMTP commands must end with CRLF, so it is appended when missing.
            if (!command.EndsWith("\r\n"))
                command += "\r\n";
            // Comparing sent bytes with the character count works because ASCII sends one byte per
            // character.
            if (SendText(command) != command.Length)
            {
                ProcessError(Log, null);
                return false;
            }
            Log += command;

            if (!GetText(codes))
            {
                ProcessError(Log, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Send the STARTTLS command to a server.
        /// </summary>
        /// <returns>True if the STARTTLS sended and accepted</returns>
        public bool SendStartTlsCommand()
        {
            // The TLS handshake starts only after the server answers STARTTLS with 220.
            if (!SendCommand("STARTTLS", 220))
                return false;
            try
            {
                // initiate an SSL handshake
                StartTls();

                return true;
            }
            catch (Exception ex)
            {
                Log += string.Format("Error while TSL shandshake: {0}", ex.Message);
                ProcessError(Log, null);
                return false;
            }
        }
    }
}
