/*
 * Builds the bubble on the first Show and reuses it afterwards, so a caption, text or soft key
 * title set later does not change a bubble already built. Hiding keeps the form for reuse; Dispose
 * closes it and the timer. The auto-hide uses a Windows Forms timer, whose Tick runs on the UI
 * thread.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;
using TinyTwitter.Common;

namespace TinyTwitter.Controls
{
	public enum SoftKeyType
	{
		Left,
		Right
	}

	public class NotificationSoftKey
	{
		public SoftKeyType Type;
		public string Title;

		public NotificationSoftKey(SoftKeyType type, string title)
		{
			Type = type;
			Title = title;
		}
	}

	/// <summary>
	/// The phone's pop-up bubble: a small top-most window at the top of the screen with the
	/// caption, the text (HTML with its tags stripped) and two soft keys. The left key hides it,
	/// the right key raises RightSoftKeyClick. It hides itself after InitialDuration seconds.
	/// </summary>
	public class NotificationWithSoftKeys : IDisposable
	{
		[DllImport("coredll.dll")]
		private static extern int waveOutGetVolume(IntPtr hwo, out uint volume);

		/// <summary>
		/// The wave-out volume of the left channel (the low word); 0 is muted.
		/// </summary>
		public static int GetVolume()
		{
			uint volume;
			waveOutGetVolume(IntPtr.Zero, out volume);
			// For example, a volume of 0xFFFF8000 gives 0x8000, which is 32768.
			return (int)(volume & 0xFFFF);
		}

		public event EventHandler RightSoftKeyClick;
#pragma warning disable 67 // raised by the phone's HTML forms, which the stripped text here does not have
		public event ResponseSubmittedEventHandler ResponseSubmitted;
#pragma warning restore 67

		public string Caption { get; set; }
		public string Text { get; set; }
		public bool Critical { get; set; }
		public bool Silent { get; set; }
		public int InitialDuration { get; set; }
		public NotificationSoftKey LeftSoftKey { get; set; }
		public NotificationSoftKey RightSoftKey { get; set; }

		private Form popup;
		private Timer timer;

		public bool Visible
		{
			get { return popup != null && popup.Visible; }
			set
			{
				if (value)
					Show();
				else if (popup != null)
					popup.Hide();
			}
		}

		private void Show()
		{
			if (popup == null)
			{
				popup = new Form();
				popup.FormBorderStyle = FormBorderStyle.None;
				popup.StartPosition = FormStartPosition.Manual;
				popup.TopMost = true;
				popup.ShowInTaskbar = false;
				popup.BackColor = Color.FromArgb(99, 146, 206);
				// Fixed at 176 by 100, at the top-left corner of the working area.
				popup.Bounds = new Rectangle(Screen.PrimaryScreen.WorkingArea.Location, new Size(176, 100));

				Label caption = new Label();
				caption.Bounds = new Rectangle(0, 0, 176, 18);
				caption.Font = new Font(popup.Font, FontStyle.Bold);
				caption.ForeColor = Color.White;
				caption.Text = Caption;

				// Break tags become line breaks before all other tags are removed and entities are
				// decoded: "a<br/><b>b</b> &amp; c" shows "a" and then "b & c" on the next line.
				string text = Regex.Replace(Text ?? string.Empty, @"<br\s*/?>", "\r\n", RegexOptions.IgnoreCase);
				Label body = new Label();
				body.Bounds = new Rectangle(1, 18, 174, 58);
				body.BackColor = Color.FromArgb(206, 227, 255);
				body.ForeColor = Color.FromArgb(62, 62, 62);
				// Without this, an "&" in the text would underline the next character instead of
				// showing.
				body.UseMnemonic = false;
				body.Text = HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));

				Button left = new Button();
				left.Name = "btnLeft";
				left.Bounds = new Rectangle(1, 77, 86, 22);
				left.Text = LeftSoftKey == null ? string.Empty : LeftSoftKey.Title;
				// The left key only hides the bubble; the form and the timer stay for the next
				// Show.
				left.Click += delegate { popup.Hide(); };

				Button right = new Button();
				right.Name = "btnRight";
				right.Bounds = new Rectangle(89, 77, 86, 22);
				right.Text = RightSoftKey == null ? string.Empty : RightSoftKey.Title;
				right.Click += delegate
				{
					if (RightSoftKeyClick != null)
						RightSoftKeyClick(this, EventArgs.Empty);
				};

				popup.Controls.AddRange(new Control[] { caption, body, left, right });
			}
			popup.Show();

			// Each Show restarts the countdown, so a value of 5 hides the bubble 5000 ms after the
			// latest Show; a value of 0 or less leaves it up until it is hidden.
			if (InitialDuration > 0)
			{
				if (timer == null)
				{
					timer = new Timer();
					timer.Tick += delegate
					{
						// The timer is disabled first, so it fires once per Show.
						timer.Enabled = false;
						Visible = false;
					};
				}
				timer.Interval = InitialDuration * 1000;
				timer.Enabled = true;
			}
		}

		public void Dispose()
		{
			if (timer != null)
				timer.Dispose();
			if (popup != null)
				popup.Close();
			// With both fields cleared, a later Show builds a fresh form and timer.
			timer = null;
			popup = null;
		}
	}
}
