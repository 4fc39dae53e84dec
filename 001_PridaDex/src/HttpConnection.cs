/*
 * Turns the send states raised by the base HTTP connection into visible progress for a send
 * dialog. SetSendState maps each state to a text taken from the exception data's options, then
 * raises both private events with that text and the percent. Customize is the only place handlers
 * are attached. So states raised before it runs, such as those from the base constructor's Open,
 * reach no handler.
 */
using System;

using PridaDex.Dialogs.Send;
using PridaDex.Properties;

namespace PridaDex
{
    public class HttpConnection : HttpConnectionBase
    {
        /// <summary>
        /// Assigned only after the base constructor returns, so it is still unset while Open runs
        /// there. SendStateToString is not reached at that point, because no status handler can be
        /// attached yet.
        /// </summary>
        private ExceptionData ExceptData { get; set; }

        public HttpConnection(string url, string proxy, ExceptionData exceptData) : base(url, proxy)
        {
            ExceptData = exceptData;
        }

        /// <summary>
        /// The text is looked up only when a status handler exists. The percent goes to the
        /// progress handler unchanged, in the 0 to 100 range that SendRequest reports.
        /// </summary>
        public override void SetSendState(SendState sendState, int percent)
        {
            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, new StatusChangedEventArgs(this.SendStateToString(sendState)));
            }
            if (this.DataSent != null)
            {
                this.DataSent( this, new ProgressBarEventArgs( percent ) );
            }
        }

        /// <summary>
        /// States with a matching message type get the options' custom text. Any other state falls
        /// back to the enum member's name.
        /// </summary>
        private string SendStateToString(SendState sendState)
        {
            switch (sendState)
            {
                case SendState.Connected:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Connected);

                case SendState.Connecting:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Connecting);

                case SendState.Disconnected:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Disconnected);

                case SendState.Disconnecting:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Disconnecting);

                case SendState.Login:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Login);

                case SendState.Modifying:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Modifying);

                case SendState.Searching:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Searching);

                case SendState.SelectProject:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_SelectProject);

                case SendState.Sending:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Sending);

                case SendState.Sent:
                    return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Sent);

                default:
                    return sendState.ToString();

            }
        }

        /// <summary>
        /// These events are private, so Customize is the only way to attach a handler to them.
        /// </summary>
        private event EventHandler<StatusChangedEventArgs> StatusChanged;

        private event EventHandler<ProgressBarEventArgs> DataSent;

        /// <summary>
        /// data must be the SendDialog or null; any other type makes the cast throw. Calling this twice
        /// subscribes the handlers twice.
        /// </summary>
        public override void Customize(object data)
        {
            SendDialog dlg = (SendDialog)data;
            // Without a send dialog (none shown, or the parameterless report constructor) there
            // is nothing to update.
            if (dlg == null)
                return;
            this.StatusChanged += dlg.onStatusChanged;
            this.DataSent += dlg.onDataSent;
        }
    }
}
