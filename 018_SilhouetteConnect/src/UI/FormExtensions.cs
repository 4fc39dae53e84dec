/*
 * Message-box helpers and an in-window modal "lightbox". Every FormExtensions dialog funnels into
 * the private MessageBox. It marshals to the UI thread if needed, finds the nearest IShell and
 * shows a MessageBoxView as a Query-style lightbox, whose result becomes the DialogResult.
 * Lightbox<T> wraps an IShellView control, paints a rounded frame with header and footer bands,
 * and centres itself in the top-level control. ShowDialog disables the host and pumps events until
 * Close or MoveToPreviousView clears the running flag. It then removes itself and re-enables the
 * host. The lightbox is itself an IShell and ILightboxHost, forwarding shell calls to the parent's
 * shell and child-control calls to its host, so lightboxes can nest.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms;
using Silhouette.Common.EventAggregation;
using Silhouette.Connect.Outgoing;
using Silhouette.Connect.UI.Components;
using EventArgs = System.EventArgs;
using IButtonControl = System.Windows.Forms.IButtonControl;

namespace Silhouette.Connect.UI
{
	internal static class FormExtensions
	{
		/// <summary>
		/// Defaults the icon to Information; true only when the dialog result is Yes.
		/// </summary>
		public static bool QuestionPromptMessageBox(this Control control, string text, string caption, string yesLabel, string noLabel)
		{
			return QuestionPromptMessageBox(control, text, caption, yesLabel, noLabel, MessageBoxIcon.Information);
		}

		public static bool QuestionPromptMessageBox(this Control control, string text, string caption, string yesLabel, string noLabel, MessageBoxIcon icon)
		{
			var result = MessageBox(control, text, caption, icon, yesLabel, noLabel);
			return result == DialogResult.Yes;
		}
		/// <summary>
		/// Three-button variant that returns the raw DialogResult rather than a bool.
		/// </summary>
		public static DialogResult QuestionPromptMessageBox(this Control control, string text, string caption, string yesLabel, string noLabel, string cancelLabel)
		{
			var result = DialogResult.No;
			result = MessageBox(control, text, caption, MessageBoxIcon.Information, yesLabel, noLabel, cancelLabel);
			return result;
		}

		public static DialogResult ErrorMessageBox(this Control control, string text, string caption)
		{
			return MessageBox(control, text, caption, MessageBoxIcon.Exclamation, Properties.Resources.OkButtonLabel);
		}
		public static DialogResult WarningMessageBox(this Control control, string text, string caption)
		{
			return MessageBox(control, text, caption, MessageBoxIcon.Exclamation, Properties.Resources.OkButtonLabel);
		}

		public static DialogResult InfoMessageBox(this Control control, string text, string caption)
		{
			return MessageBox(control, text, caption, MessageBoxIcon.Information, Properties.Resources.OkButtonLabel);
		}

		public static DialogResult MessageBox(this Control control, string text, string caption, MessageBoxIcon icon)
		{
			return MessageBox(control, text, caption, icon, Properties.Resources.OkButtonLabel);
		}

		/// <summary>
		/// Off the UI thread, Invoke blocks until the recursive call has run on the UI thread and
		/// set the captured result, so result is filled in before it is returned.
		/// </summary>
		private static DialogResult MessageBox(this Control control, string text, string caption, MessageBoxIcon icon, params string[] buttonLabels)
		{
			DialogResult result = DialogResult.No;
			if (control.InvokeRequired)
			{
				control.Invoke((Action)(() => result = MessageBox(control, text, caption, icon, buttonLabels)));
			}
			else
			{
				IShell shell = GetShell(control);
				result = shell.ShowLightbox<DialogResult>(new MessageBoxView(text, caption, icon, buttonLabels), LightboxStyle.Query);
			}
			return result;
		}

		/// <summary>
		/// The walk starts with the control itself and climbs Parent links until one implements
		/// IShell. With no such ancestor it falls back to Program.MainForm, which is null before a
		/// main form exists.
		/// </summary>
		public static IShell GetShell(this Control control)
		{
			IShell shell = null;
			for (; shell == null && control != null; control = control.Parent)
			{
				shell = control as IShell;
			}
			if (shell == null)
			{
				shell =Program.MainForm;
			}
			return shell;
		}
	}

	public class Lightbox<TReturnType> : Control, ILightbox, IShellEventHandler, ILightboxHost, IShell
	{
		/// <summary>
		/// Header band height in pixels; content always starts below it. FooterHeight is only a
		/// painted band at the bottom and does not enter the size sums.
		/// </summary>
		private const int HeaderHeight = 44;
		private const int FooterHeight = 68;

		/// <summary>
		/// These are readonly yet still set per style in the constructor, which readonly permits;
		/// they never change afterwards.
		/// </summary>
		private readonly int cornerRadius = 20;
		private readonly int borderWidth = 4;

		private readonly int contentRightPadding = 24;
		private readonly int contentBottomPadding = 10;
		private readonly int contentLeftPadding = 24;
		private readonly int contentTopPadding = 14;
		/// <summary>
		/// Extra margin kept between the lightbox and the top-level client area when resizeable
		/// content picks its size.
		/// </summary>
		private readonly int minimumPadding = 32;

		private readonly Color borderColour;
		private readonly Color bodyTextColour;
		private readonly Color headerFillColour;
		private readonly Color footerFillColour;
		private readonly Color backgroundColour;
		private readonly Color headerTextColour = Color.White;

		private readonly IShellView content;
		private readonly ILightboxHost host;
		/// <summary>
		/// running keeps ShowDialog's event loop going; result is what ShowDialog returns.
		/// </summary>
		private bool running;
		private TReturnType result;
		/// <summary>
		/// Nesting count of DisableUserInteraction calls not yet matched by EnableUserInteraction.
		/// </summary>
		private int disableCount;

		public LightboxStyle Style { get; protected set; }
		public Silhouette.Connect.Authentication.IAuthenticationManager AuthenticationManager
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public IShellView Content { get { return this.content; } }
		public IButtonControl AcceptButton { get { return this.content.AcceptButton; } }
		public IButtonControl CancelButton { get { return this.content.CancelButton; } }

		/// <summary>
		/// Content position is (border + left padding, header + top padding). Task gives (28,58),
		/// Query (28,72), TaskWithLeftBleed (4,58) and FullScreen (0,44).
		/// </summary>
		public Lightbox(ILightboxHost host, IShellView content, LightboxStyle style)
		{
			var control = (Control) content;
			this.Style = style;
			switch(this.Style)
			{
				case LightboxStyle.Query:
					this.backgroundColour = GaltetecTheme.StrongGrey;
					this.headerFillColour = this.backgroundColour;
					this.bodyTextColour = Color.White;
					this.footerFillColour = this.backgroundColour;
					this.borderColour = GaltetecTheme.DisabledGrey;
					this.contentTopPadding = 28;
					break;
				case LightboxStyle.Task:
				case LightboxStyle.TaskWithLeftBleed:
					this.backgroundColour = Color.White;
					this.headerFillColour = GaltetecTheme.StrongGrey;
					this.bodyTextColour = Color.Black;
					this.footerFillColour = GaltetecTheme.BackgroundGrey;
					this.borderColour = GaltetecTheme.StrongGrey;
					this.contentTopPadding = 14;
					break;
				case LightboxStyle.FullScreen:
					this.backgroundColour = Color.White;
					this.headerFillColour = Color.White;
					this.footerFillColour = Color.White;
					this.borderColour = Color.White;
					this.contentLeftPadding=0;
					this.contentTopPadding = 0;
					this.contentRightPadding = 0;
					this.contentBottomPadding = 0;
					this.minimumPadding = 0;
					this.cornerRadius = 0;
					this.borderWidth = 0;
					break;
				default:
					// Any style not listed throws before host or content are stored.
					throw new NotSupportedException("Do not current support lightboxes of type "+style.ToString());
			}

			if(style==LightboxStyle.TaskWithLeftBleed)
			{
				this.contentLeftPadding=0;
			}

			this.host = host;
			this.content = content;
			// Pointing the content's shell at this lightbox routes its navigation and close calls
			// through the lightbox.
			this.content.Shell = this;
			control.Location = new System.Drawing.Point(this.borderWidth + this.contentLeftPadding, HeaderHeight + this.contentTopPadding);
			// Fully transparent so the background painted by the lightbox shows through behind the
			// content.
			control.BackColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			control.ForeColor = this.bodyTextColour;
			this.Controls.Add(control);
		}

		public bool CanBeLocked { get { return content.CanBeLocked; } }

		/// <summary>
		/// Blocks the caller with its own loop of DoEvents and a 40 ms sleep instead of a form
		/// dialog. Returns the value set by MoveToPreviousView(result), or the default when Close
		/// is used.
		/// </summary>
		public object ShowDialog()
		{
			try
			{
				this.result = default(TReturnType);
				this.running = true;
				// Paired with EnableUserInteraction in finally, so the host's disable count stays
				// balanced even if a later step throws.
				this.host.DisableUserInteraction();
				// Kept hidden until added, sized and positioned, and only made visible after
				// events are refired.
				this.Visible = false;
				this.host.AddChildControl(this);
				this.SetSizeAndPosition();
				this.content.DisplayingToUser(null);
				// GetShell on the lightbox returns the lightbox itself, so this refire is
				// forwarded to the parent's shell through IShell.RefireNonTransientEvents.
				this.GetShell().RefireNonTransientEvents(this.content as IShellEventHandler);
				this.Visible = true;
				this.Content.DisplayedToUser();
				((Control)this.Content).Focus();
				while (this.running == true)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(40);
				}
			}
			finally
			{
				this.host.RemoveChildControl(this);
				this.host.EnableUserInteraction();
			}
			return this.result;
		}

		/// <summary>
		/// Ends the loop in ShowDialog with the default result.
		/// </summary>
		public void Close()
		{
			this.result = default(TReturnType);
			this.running = false;
		}

		public void ParentSizeChanged()
		{
			System.Windows.Forms.Control parent = this.TopLevelControl;
			this.SetSizeAndPosition();
		}

		/// <summary>
		/// Example: a 1000x800 client in Task style offers content 1000-56-32=912 by 800-72-32=696.
		/// The frame is then content width + 56 by content height + 72, centred in the client area.
		/// </summary>
		private void SetSizeAndPosition()
		{
			var contentAsResizeable = this.content as IResizeableShellView;
			if (contentAsResizeable != null)
			{
				var desiredSize = this.TopLevelControl.ClientSize;
				desiredSize.Width -= (this.borderWidth + this.contentLeftPadding + this.contentRightPadding + this.borderWidth);
				desiredSize.Height -= (Lightbox<TReturnType>.HeaderHeight + this.contentTopPadding + this.contentBottomPadding + this.borderWidth);
				desiredSize.Width -= this.minimumPadding;
				desiredSize.Height -= this.minimumPadding;
			
				var size = contentAsResizeable.CalculateDesiredSize(desiredSize);
				((Control)this.content).Size = size;
			}
			
			var width =	this.borderWidth + this.contentLeftPadding + ((Control)this.content).Width + this.contentRightPadding + this.borderWidth;
			var height = Lightbox<TReturnType>.HeaderHeight + this.contentTopPadding + ((Control)this.content).Height + this.contentBottomPadding + this.borderWidth;
			this.Size = new Size(width, height);
			
			// Clips to a rounded region only when there is a corner radius, which FullScreen sets
			// to zero.
			if (this.cornerRadius > 0)
			{
				var round = GraphicsExtensions.GetRoundRect((SizeF)this.Size, this.cornerRadius);
				var region = new Region(round);
				this.Region = region;
			}
            this.Location = new Point((int) ((TopLevelControl.ClientSize.Width - this.Width)/2.0),
                (int) ((TopLevelControl.ClientSize.Height - this.Height)/2.0));
			this.Invalidate();
		}

		/// <summary>
		/// Paint order matters: background, header and footer bands, optional divider, header rule,
		/// double-width border, white inner outline, then inner lines and the title last.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			RectangleF rect = this.ClientRectangle;
			using (System.Drawing.Drawing2D.GraphicsPath rr = GraphicsExtensions.GetRoundRect(rect, this.cornerRadius))
			using (Brush backgroundBrush = new SolidBrush(this.backgroundColour))
			using (Brush headerFill = new SolidBrush(this.headerFillColour))
			using (Brush footerFill = new SolidBrush(this.footerFillColour))
			using (Pen borderColourPen = new Pen(this.borderColour, this.borderWidth))
			using (Pen borderColourPenTwice = new Pen(this.borderColour, this.borderWidth * 2))
			{
				{
					e.Graphics.FillPath(backgroundBrush, rr);
					e.Graphics.FillRectangle(headerFill, rect.Left, rect.Top, rect.Width, Lightbox<TReturnType>.HeaderHeight);
					e.Graphics.FillRectangle(footerFill, rect.Left, rect.Height - Lightbox<TReturnType>.FooterHeight, rect.Width, Lightbox<TReturnType>.FooterHeight);

					if(this.Style==LightboxStyle.TaskWithLeftBleed)
					{
						using (Pen leftBleedPen = new Pen(this.headerFillColour))
						{
							// Vertical divider 250 pixels right of the left border, between the
							// header and footer bands.
							float left = rect.Left + this.borderWidth + 250;
							e.Graphics.DrawLine(leftBleedPen, left, rect.Top + Lightbox<TReturnType>.HeaderHeight, left, rect.Bottom - Lightbox<TReturnType>.FooterHeight);
						}
					}

					// Integer division centres the rule on the header's bottom edge: 44 - 4/2 = 42
					// for a 4-pixel border.
					float top = rect.Top + Lightbox<TReturnType>.HeaderHeight - (borderWidth / 2);
					e.Graphics.DrawLine(borderColourPen, rect.Left, top, rect.Width, top);

					e.Graphics.DrawPath(borderColourPenTwice, rr);
					e.Graphics.DrawPath(new Pen(Brushes.White, 2), rr);

					using (Pen innerPen = new Pen(backgroundColour))
					{
						e.Graphics.DrawLine(innerPen, rect.Left + this.borderWidth, rect.Top + Lightbox<TReturnType>.HeaderHeight + 1, rect.Left + this.borderWidth,
						                    rect.Bottom - Lightbox<TReturnType>.FooterHeight - 1);
						e.Graphics.DrawLine(innerPen, rect.Right - this.borderWidth, rect.Top + Lightbox<TReturnType>.HeaderHeight + 1, rect.Right - this.borderWidth,
						                    rect.Bottom - Lightbox<TReturnType>.FooterHeight - 1);
					}
				}
			}

			// The title starts three border widths in (12 px for a 4-pixel border) and spans the
			// header height minus both borders.
			RectangleF titleRect = new RectangleF(
				rect.Left + (2 * borderWidth) + borderWidth,
                borderWidth, 
                rect.Width - 6 * borderWidth, 
                HeaderHeight - 2 * borderWidth);

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Center;
			using (Brush titleBrush = new SolidBrush(this.headerTextColour))
			{
				e.Graphics.DrawString(this.content.Title, GaltetecTheme.CaptionFont, titleBrush, titleRect, sf);
			}
		}

		void IShellEventHandler.HandleEvent(ShellEventDetails evt)
		{
			var eh = Content as IShellEventHandler;
			if (eh != null)
			{
				eh.HandleEvent(evt);
			}
		}

		/// <summary>
		/// Lightbox requests go to the parent's shell, so a nested lightbox is hosted by the outer
		/// shell rather than inside this one.
		/// </summary>
		TReturnType2 IShell.ShowLightbox<TReturnType2>(IShellView view, LightboxStyle style)
		{
			return this.Parent.GetShell().ShowLightbox<TReturnType2>(view, style);
		}

		void IShell.MoveToLoginView()
		{
			this.Parent.GetShell().MoveToLoginView();
		}

		/// <summary>
		/// A lightbox cannot switch views; both MoveToView overloads throw.
		/// </summary>
		void IShell.MoveToView(IShellView view)
		{
			throw new NotSupportedException();
		}

		void IShell.MoveToView(IShellView view, TransitionEffect effect)
		{
			throw new NotSupportedException();
		}

		void IShell.MoveToPreviousView()
		{
			((IShell)this).MoveToPreviousView(null);
		}

		/// <summary>
		/// Lets the content react before the loop ends, then stores the cast result for ShowDialog
		/// to return.
		/// </summary>
		void IShell.MoveToPreviousView(object result)
		{
			if (this.content != null)
			{
				this.content.HidingFromUser();
			}

			this.result = (TReturnType) result;
			this.running = false;
		}

		void IShell.ExitApplication()
		{
			this.Parent.GetShell().ExitApplication();
		}

		TService IShell.GetService<TService>()
		{
			return this.Parent.GetShell().GetService<TService>();
		}

		void IShell.FireEvent(ShellEventDetails evt)
		{
			this.Parent.GetShell().FireEvent(evt);
		}

		void IShell.RefireNonTransientEvents(IShellEventHandler eh)
		{
			this.Parent.GetShell().RefireNonTransientEvents(eh);
		}

		void ILightboxHost.EnableUserInteraction()
		{
			// Re-enables only when the count drops to zero and clamps it there, so an extra Enable
			// cannot leave it negative. Focus returns to the content on every call.
			if (--this.disableCount <= 0)
			{
				this.Enabled = true;
				this.disableCount = 0;
			}

			var control = this.Content as Control;
			if(control!=null)
			{
				control.Focus();
			}
		}

		void ILightboxHost.DisableUserInteraction()
		{
			// Only the first of nested disable calls turns the control off.
			if (this.disableCount++ == 0)
			{
				this.Enabled = false;
			}
		}

		/// <summary>
		/// Child controls, including nested lightboxes, are added to this lightbox's own host, not
		/// to the lightbox.
		/// </summary>
		void ILightboxHost.AddChildControl(Control child)
		{
			this.host.AddChildControl(child);
		}

		void ILightboxHost.RemoveChildControl(Control child)
		{
			this.host.RemoveChildControl(child);
		}
	}
}
