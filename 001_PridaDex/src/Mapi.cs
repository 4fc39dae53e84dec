/*
 * Sends mail through the Simple MAPI functions in mapi32.dll, and can show the mail client's send
 * dialog. SendMail wraps the work in an EmailSender, whose Send runs DoSend on a background STA
 * thread and blocks on a ManualResetEvent until DoSend signals. DoSend logs on, collects existing
 * attachment files and recipients, and copies the descriptor arrays into unmanaged memory. It then
 * calls MAPISendMail, frees that memory and logs off. Any failure makes SendMail return false, and
 * the collected log is shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
namespace PridaDex {
	internal class Mapi {
		#region MAPI dll call and structures

		private const uint MAPI_LOGON_UI = 0x00000001;
		private const uint MAPI_NEW_SESSION = 0x00000002;
		private const uint MAPI_DIALOG = 0x00000008;
		private const uint MAPI_TO = 0x00000001;
		/// <summary>
		/// DoSend accepts both SUCCESS and USER_ABORT from MAPISendMail, so cancelling the dialog
		/// is not treated as an error.
		/// </summary>
		private const uint SUCCESS = 0;
		private const uint USER_ABORT = 1;

		[DllImport("mapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "MAPILogon")]
		private static extern uint Logon(IntPtr ulUIParam, string lpszProfileName, string lpszPassword, uint flFlags, uint ulReserved, ref IntPtr lplhSession);

		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "MAPIResolveName")]
		private static extern uint ResolveName(IntPtr lhSession, IntPtr ulUIParam, string lpszName, uint flFlags, uint ulReserved, out IntPtr lppRecips);

		[DllImport("mapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, EntryPoint = "MAPISendMail")]
		private static extern uint SendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, uint flFlags, uint ulReserved);

		[DllImport("mapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "MAPILogoff")]
		private static extern uint Logoff(IntPtr lhSession, IntPtr ulUIParam, uint flFlags, uint ulReserved);

		[DllImport("mapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "MAPIFreeBuffer")]
		private static extern uint FreeBuffer(IntPtr data);

		/// <summary>
		/// Sequential layout keeps the fields in declaration order, which is the order
		/// StructureToPtr copies them into native memory. Do not reorder these fields.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class MapiFileDesc {
			public uint ulReserved = 0;
			public uint flFlags = 0;
			public uint nPosition = 0xFFFFFFFF;
			public string lpszPathName = string.Empty;
			public string lpszFileName = string.Empty;
			public IntPtr lpFileType = IntPtr.Zero;
		}

		[StructLayout(LayoutKind.Sequential)]
		private class MapiMessage {
			public uint ulReserved = 0;
			public string lpszSubject = null;
			public string lpszNoteText = null;
			public string lpszMessageType = null;
			public string lpszDateReceived = DateTime.Now.ToString("yyyy/MM/dd hh:mm");
			public string lpszConversationID = null;
			public uint flFlags = 0;
			public IntPtr lpOriginator = IntPtr.Zero;
			public uint nRecipCount = 0;
			public IntPtr lpRecips = IntPtr.Zero;
			public uint nFileCount = 0;
			public IntPtr lpFiles = IntPtr.Zero;
		}

		[StructLayout(LayoutKind.Sequential)]
		private class MapiRecipDesc {
			public uint ulReserved = 0;
			public uint ulRecipClass = MAPI_TO;
			public string lpszName;
			public string lpszAddress;
			public uint ulEIDSize = 0;
			public IntPtr lpEntryID = IntPtr.Zero;
		}

		#endregion

		private static readonly Utility Utility = new Utility();

		private class EmailSender {
			private readonly string[] attachments;
			private readonly string body;
			private readonly List<string> customAttachments;
			private readonly string mailTo;
			private readonly bool showSendDialog;
			private readonly string subject;
			private bool success;
			/// <summary>
			/// DoSend sets this in its finally block on every path, so Send's WaitOne returns once
			/// DoSend has run.
			/// </summary>
			private readonly ManualResetEvent manualResetEvent = new ManualResetEvent(false);
			/// <summary>
			/// Each MAPI step and its result is appended here; the text is only shown when DoSend
			/// fails.
			/// </summary>
			private string log = "";

			public EmailSender(string mailTo, string subject, string body, string[] attachments, List<string> customAttachments, bool showSendDialog) {
				this.manualResetEvent = new ManualResetEvent(false);
				this.mailTo = mailTo;
				this.subject = subject;
				this.body = body;
				this.attachments = attachments;
				this.customAttachments = customAttachments;
				this.showSendDialog = showSendDialog;
			}

			public bool Send() {
				Thread senderThread = new Thread(this.DoSend);
				senderThread.IsBackground = true;
				// DoSend may show MAPI logon and send dialogs, so it runs on its own STA thread
				// while the calling thread blocks below.
				senderThread.SetApartmentState(ApartmentState.STA);
				senderThread.Start();
				this.manualResetEvent.WaitOne();
				// Reset re-arms the event so that a later Send on the same instance waits again.
				this.manualResetEvent.Reset();
				return this.success;
			}

			private void DoSend() {
				try {
					// At most 32 attachments fit here. The loop below stops once 32 existing files
					// are collected, and it skips null or missing paths without counting them.
					MapiFileDesc[] fileDesc = new MapiFileDesc[32];
					IntPtr session = IntPtr.Zero;
					log += "MAPI Logon method is called.\r\n";
					// MAPI_LOGON_UI lets MAPI prompt for a profile, and MAPI_NEW_SESSION opens a
					// session of its own instead of sharing one.
					uint result = Logon(IntPtr.Zero, null, null, (MAPI_LOGON_UI | MAPI_NEW_SESSION), 0, ref session);
					log += string.Format("Result = 0x{0:x}\r\n", result);
					if (result == SUCCESS) {
						List<string> fileList = new List<string>();
						if (this.attachments != null)
							fileList.AddRange(this.attachments);
						if (this.customAttachments != null && this.customAttachments.Count > 0) {
							string[] array = new string[this.customAttachments.Count];
							this.customAttachments.CopyTo(array, 0);
							fileList.AddRange(array);
						}
						uint fileCount = 0;
						for (int i = 0; i < fileList.Count && fileCount < fileDesc.Length; i++) {
							if ((fileList[i] != null) && File.Exists(fileList[i])) {
								fileDesc[fileCount] = new MapiFileDesc();
								fileDesc[fileCount].lpszFileName = Path.GetFileName(fileList[i]);
								fileDesc[fileCount].lpszPathName = Path.GetFullPath(fileList[i]);
								fileCount++;
							}
						}
						// Trims the unused null slots so Allocate marshals only filled
						// descriptors. With no existing files the array becomes empty, and lpFiles
						// stays zero.
						Array.Resize(ref fileDesc, (int)fileCount);
						List<string> mailToList = new List<string>();
						// Each entry ExtractList puts in mailToList becomes a To recipient: the
						// name keeps the raw text and the address gets an SMTP: prefix.
						Utility.ExtractList(this.mailTo, ref mailToList, new[] { ',', ';' }, false, false);
						MapiRecipDesc[] recipDesc = new MapiRecipDesc[mailToList.Count];
						for (int i = 0; i < mailToList.Count; i++) {
							log += string.Format("MAPI ResolveName method for {0} is called.\r\n", mailToList[i]);
							recipDesc[i] = new MapiRecipDesc();
							recipDesc[i].lpszName = mailToList[i];
							recipDesc[i].lpszAddress = "SMTP:" + mailToList[i];
							recipDesc[i].ulRecipClass = MAPI_TO;
						}
						MapiMessage mapiMessage = new MapiMessage();
						mapiMessage.lpszSubject = Utility.SimpleOneString(this.subject);
						mapiMessage.lpszNoteText = this.body;
						// Allocate writes nRecipCount and nFileCount through ref. For an empty
						// array it returns zero and leaves the count at 0.
						mapiMessage.lpRecips = this.Allocate(recipDesc, ref mapiMessage.nRecipCount);
						mapiMessage.lpFiles = this.Allocate(fileDesc, ref mapiMessage.nFileCount);
						log += "MAPI SendMail method is called.\r\n";
						// MAPI_DIALOG is added only when showSendDialog is set.
						result = SendMail(session, IntPtr.Zero, mapiMessage, MAPI_LOGON_UI | (this.showSendDialog ? MAPI_DIALOG : 0), 0);
						this.success = result == SUCCESS || result == USER_ABORT;
						log += string.Format("Result = 0x{0:x}\r\n", result);
						if (!this.success) {
							// The parameterless Win32Exception reads the last Win32 error, which
							// SetLastError = true on the imports preserves.
							throw new Win32Exception();
						}
						// Frees the unmanaged recipient and file arrays before logging off.
						Cleanup(ref mapiMessage);
						log += "MAPI Logoff method is called.\r\n";
						result = Logoff(session, IntPtr.Zero, 0, 0);
						log += string.Format("Result = 0x{0:x}\r\n", result);
						if (result != SUCCESS)
							throw new Win32Exception();
					} else {
						throw new Win32Exception();
					}
				} catch (Exception e) {
					this.success = false;
					// Shown on any failure, with the step log followed by the exception message.
					MessageBox.Show("This information is showed only if the project is compiled on Debug mode\r\n\r\n" + log + e.Message);
				} finally {
					// Signalling here, even after a failure, is what lets Send stop waiting and
					// return success.
					this.manualResetEvent.Set();
				}
			}

			/// <summary>
			/// Copies each element into one contiguous AllocHGlobal block of Length times SizeOf(T)
			/// bytes. For example, three recipients of N bytes each take 3N bytes, with element i
			/// at result plus i times N. Cleanup must free the block.
			/// </summary>
			private IntPtr Allocate<T>(T[] data, ref uint count) {
				this.log += "Memory allocating for " + typeof(T) + " array ...\r\n";
				if (data.Length == 0)
					return IntPtr.Zero;
				int len = Marshal.SizeOf(typeof(T));
				IntPtr result = Marshal.AllocHGlobal(data.Length * len);
				long ptr = result.ToInt64();
				foreach (T item in data) {
					// fDeleteOld is false because the block is freshly allocated and holds nothing
					// to release.
					Marshal.StructureToPtr(item, new IntPtr(ptr), false);
					ptr += len;
				}
				count = (uint)data.Length;
				return result;
			}

			/// <summary>
			/// Reverses Allocate: DestroyStructure frees the marshalled strings inside each
			/// element, then FreeHGlobal releases the block. A zero pointer means that array was
			/// never allocated and is skipped.
			/// </summary>
			private void Cleanup(ref MapiMessage msg) {
				this.log += "Memory disposing ...\r\n";
				int len = Marshal.SizeOf(typeof(MapiRecipDesc));
				long ptr = 0;
				if (msg.lpRecips != IntPtr.Zero) {
					ptr = msg.lpRecips.ToInt64();
					for (int i = 0; i < msg.nRecipCount; i++) {
						Marshal.DestroyStructure(new IntPtr(ptr), typeof(MapiRecipDesc));
						ptr += len;
					}
					Marshal.FreeHGlobal(msg.lpRecips);
				}
				if (msg.lpFiles == IntPtr.Zero)
					return;
				len = Marshal.SizeOf(typeof(MapiFileDesc));
				ptr = msg.lpFiles.ToInt64();
				for (int i = 0; i < msg.nFileCount; i++) {
					Marshal.DestroyStructure(new IntPtr(ptr), typeof(MapiFileDesc));
					ptr += len;
				}
				Marshal.FreeHGlobal(msg.lpFiles);
			}
		}

		/// <summary>
		/// Any exception raised while building or sending is turned into a false result.
		/// </summary>
		public bool SendMail(string mailTo, string subject, string body, string[] attachments, List<string> customAttachments, bool showSendDialog) {
			try {
				EmailSender emailSender = new EmailSender(mailTo, subject, body, attachments, customAttachments, showSendDialog);
				return emailSender.Send();
			} catch {
				return false;
			}
		}
	}
}
