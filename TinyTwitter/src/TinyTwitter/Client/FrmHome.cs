/*
 * Runs the main timeline screen of a small Twitter client for Windows Mobile. It shows the friends
 * timeline in a custom list, handles the menu actions, and keeps the timeline, inbox and followers
 * in step with the service in the background. OnLoad shows a splash screen and starts a worker
 * thread. That thread logs in, loads cached data or fetches fresh data, then invokes
 * OnStartupComplete on the form thread, which binds the list and starts the timed fetch loop. A
 * one-minute wake thread signals an event that the fetch loop waits on, and the loop calls
 * FetchTimeline once the configured interval has passed. FetchTimeline and the delete, favorite
 * and image handlers share lock(this), code running off the form thread reaches controls through
 * Invoke or BeginInvoke, and unseen-tweet counters feed a soft-key pop-up shown only while the
 * form is inactive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.Status;
using OpenNETCF.Windows.Forms;
using OpenNETCF.Media;

using static TinyTwitter.Common.Lookup;
using TinyTwitter.Data;
using TinyTwitter.Client;
using TinyTwitter.Controls;
using TalmeLio.TinyTwitter.Utils;
using API = TinyTwitter.Data.TwitterAPI;

namespace TinyTwitter.Client
{
	/// <summary>
	/// Owns the shared state of the home screen: the timeline and inbox status lists, the followers
	/// cache, the settings object and the events that coordinate the background threads. The
	/// settings, followers and inbox are passed on to the child dialogs it opens.
	/// </summary>
	public class FrmHome : System.Windows.Forms.Form
	{
		#region local variables

        private TalmeLio.TinyTwitter.Utils.Globals globals = new TalmeLio.TinyTwitter.Utils.Globals();

		/// <summary>
		/// The pop-up currently on screen. A newer pop-up replaces and disposes it, and the form
		/// disposes it when closing.
		/// </summary>
		private NotificationWithSoftKeys previousNotification = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuUpdate;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuTweet;
		private System.Windows.Forms.MenuItem mnuSettings;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Label lblLastUpdate;
		private System.Windows.Forms.MenuItem mnuInbox;
        private System.Windows.Forms.MenuItem mnuAbout;
        private System.Windows.Forms.MenuItem mnuDelete1;
        private System.Windows.Forms.MenuItem mnuDeleteAll;
        private System.Windows.Forms.MenuItem mnuVersionCheck;
        private System.Windows.Forms.MenuItem mnuLocation;
		/// <summary>
		/// True while this form is the active window. A pop-up for new tweets appears only when
		/// both this and dialogActivated are false.
		/// </summary>
		private bool formActivated = true;
		/// <summary>
		/// Set while a child dialog opened from this form is showing, so a pop-up does not appear
		/// just because the dialog took activation away from the form.
		/// </summary>
		private bool dialogActivated = false;
		/// <summary>
		/// Unseen counts added by FetchTimeline since the form was last activated. Each is capped
		/// at the StatusCache setting and reset to zero in FrmHome_Activated.
		/// </summary>
		private int _newTweetCount = 0;
		private int _directTweetCount = 0;
		private int _replyTweetCount = 0;

        private System.Windows.Forms.MenuItem mnuUser;
        private System.Windows.Forms.MenuItem mnuUserReply;
        private System.Windows.Forms.MenuItem mnuUserDirect;
        private System.Windows.Forms.MenuItem mnuUserTimeline;
        private System.Windows.Forms.MenuItem mnuStatus;
        private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.MenuItem mnuLinks;
        private System.Windows.Forms.MenuItem mnuRetweet;
        private System.Windows.Forms.MenuItem mnuFavorite;

        /// <summary>
        /// Handlers receive true when the direct message arrived during a worker-thread fetch and
        /// false when it arrived during a fetch on the form thread. They run on that same thread,
        /// so any UI work in a handler has to marshal itself.
        /// </summary>
        public delegate void NewDirectMessageEvent(Boolean threaded);
        private NewDirectMessageEvent newDirectMessage;
        public event NewDirectMessageEvent NewDirectMessage
        {
            // Synchronized instance accessors lock on the form itself, the same monitor that
            // lock(this) takes, so subscribing waits while a fetch holds that lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { newDirectMessage += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { newDirectMessage -= value; }
        }

		/// <summary>
		/// Runs Startup. It is created in the constructor, started in OnLoad and set to null in
		/// OnStartupComplete.
		/// </summary>
		private System.Threading.Thread _workerThread;
		/// <summary>
		/// Splash dialog shown modally during startup. A non-null value also tells OnLoad that
		/// startup has already begun.
		/// </summary>
		private FrmStartup _startupForm;
        private TinyTwitter.Controls.ItemList lstTimeline;
        /// <summary>
        /// Time of the last timeline fetch, persisted as LastSyncTicks and restored in Startup.
        /// MinValue means no fetch yet: SetUpdateLabel then shows its prompt, and the elapsed time
        /// becomes so large that the first interval check fetches at once.
        /// </summary>
        private DateTime _lastSync = DateTime.MinValue;
        /// <summary>
        /// Friends timeline, bound as lstTimeline.Items in OnStartupComplete and rewritten to its
        /// file after every fetch and delete.
        /// </summary>
        private TinyTwitter.Data.StatusList _timeline;

		/// <summary>
		/// Replies and direct messages filled by FetchTimeline and shown through the Inbox dialog.
		/// </summary>
		private TinyTwitter.Data.StatusList _inbox;
		private TinyTwitter.Common.Settings _settings;
		/// <summary>
		/// Cleared only by CloseThread. Both background loops test it to know when to end.
		/// </summary>
		private bool _runUpdateThread = true;
		/// <summary>
		/// Set by FetchTimelineWorker when it leaves its loop. CloseThread waits on it before
		/// closing the form.
		/// </summary>
		private ManualResetEvent _updateThreadDone = new ManualResetEvent(false);

        private System.Windows.Forms.MenuItem mnuUsers;
        private FrmUpdate frmUpdate;

		/// <summary>
		/// Auto-reset, so each Set releases the fetch loop for a single pass. WakeThreadWorker sets
		/// it every minute, and CloseThread sets it once so the loop sees the stop flag.
		/// </summary>
		private AutoResetEvent _wakeThread = new AutoResetEvent(false);
		/// <summary>
		/// The thread that constructed the form. FetchTimeline and u_ImageChange compare it with
		/// the current thread to choose between calling controls directly and going through Invoke
		/// or BeginInvoke.
		/// </summary>
		private readonly Thread _formThread = Thread.CurrentThread;

        /// <summary>
        /// Shared user cache, passed by reference into every StatusList and handed to the child
        /// dialogs. It maps user ids to User objects and their profile images.
        /// </summary>
        private TinyTwitter.Data.FollowersList _followers;

		public TalmeLio.TinyTwitter.Utils.Globals MyGlobals
		{
			get { return globals; }
			set { globals = value; }
		}

		public TinyTwitter.Common.Settings MySettings
		{
			get { return _settings; }
			set { _settings = value; }
		}

        private System.Windows.Forms.MenuItem mnuUnfollow;
        private System.ComponentModel.IContainer components;

		#endregion

        #region Construction

        /// <summary>
        /// The settings object is only constructed here; OnLoad calls Fetch on it before the worker
        /// starts. The followers cache is sized from StatusCache (default 60) before that Fetch
        /// happens.
        /// </summary>
        public FrmHome()
		{
			InitializeComponent();
			_settings = new TinyTwitter.Common.Settings();
			this._followers = new TinyTwitter.Data.FollowersList(int.Parse(_settings.GetSetting("StatusCache", "60")));

			// configure worker thread
			_workerThread = new Thread(new ThreadStart(Startup));
			// Marked as a background thread, so this thread alone does not keep the process alive
			// after the form closes.
			_workerThread.IsBackground = true;
			_workerThread.Priority = ThreadPriority.Normal;
		}

		#endregion

        #region Event Handling

		/// <summary>
		/// Starts up only once. Settings must be fetched before the worker thread starts, because
		/// Startup reads them. The worker must be started before ShowDialog, because ShowDialog
		/// blocks here until OnStartupComplete closes the splash. Errors are logged rather than
		/// shown.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			try
			{
				if(_startupForm == null)
				{
					// create and display the Splash Screen                  

					_startupForm = new FrmStartup();

					// read the settings
					_settings.Fetch();

					// now start the worker thread that does the rest of initialization
					_workerThread.Start();

					_startupForm.ShowDialog();

				}
			}
			catch(Exception ex)
			{
				TinyTwitter.Common.EventLogger.Error(ex);
			}
		}

        /// <summary>
        /// Passes focus straight to the timeline list so the device keys move through tweets.
        /// </summary>
        private void FrmHome_GotFocus(object sender, EventArgs e)
		{
			lstTimeline.Focus();
		}

		/// <summary>
		/// Disposes the last pop-up so it does not stay on screen after the form closes. Errors
		/// from the dispose are ignored.
		/// </summary>
		private void FrmHome_Closing(object sender, CancelEventArgs e)
		{
			if (previousNotification != null)
			{
				try
				{
					if (previousNotification != null)
						previousNotification.Dispose();
				}
				catch
				{ }
			}
		}

		private void FrmHome_Deactivate(object sender, EventArgs e)
		{
			formActivated = false;
		}

        /// <summary>
        /// Coming back to the form counts as having seen everything. The three unseen counters
        /// restart at zero, so the next pop-up counts only what arrives while the user is away.
        /// </summary>
        private void FrmHome_Activated(object sender, EventArgs e)
		{
			formActivated = true;
			dialogActivated = false;
			_newTweetCount = 0;
			_directTweetCount = 0;
			_replyTweetCount = 0;
		}

		/// <summary>
		/// The list templates are rebuilt for the new size before repainting. Any error during
		/// resize is ignored.
		/// </summary>
		private void FrmHome_Resize(object sender, EventArgs e)
		{
			try
			{
				lstTimeline.BuildTemplates();
				lstTimeline.Refresh();
			}
			catch
			{ }
		}

        /// <summary>
        /// Opens a link tapped inside a tweet through ViewLink. Low memory gets its own message,
        /// separate from other launch errors, and the cursor is reset on every path.
        /// </summary>
        private void lstTimeline_UrlSelection(object source, string url)
		{
			try
			{
                Cursor.Current = Cursors.WaitCursor;
                ViewLink(url);
            }
			catch (OutOfMemoryException omex)
			{
				Cursor.Current = Cursors.Default;
				string message = "This action can not be performed. Your device is running low on memory.";

				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Could not launch " + url + ": " + ex.Message, "Tweet Browsing", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

        private void lstTimeline_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return: // center key
                    String options = "";
                    StatusItem si = lstTimeline.SelectedItem;
					if (si != null)
						options = String.Format("@{0} ", si.ScreenName);
					ShowUpdateForm(options,String.Empty);
					break;
			}
		}

		/// <summary>
		/// Selecting a tweet asks for its author's profile image unless FetchProfileImages is "0".
		/// u_ImageChange is subscribed only when FetchProfileImage returns true, so it can copy the
		/// image into the lists when the image changes.
		/// </summary>
		private void lstTimeline_SelectedIndexChanged(object source, int newIndex)
		{
			try
			{
				bool fetchImages = true;

                String fetchOption = _settings.GetSetting("FetchProfileImages", "1");
                if (fetchOption.CompareTo("0") == 0) fetchImages = false;

				// Skips -1 (no selection) and any index past the end of the list.
				if (fetchImages && newIndex >= 0 && newIndex < lstTimeline.Items.Count)
				{
					// use the new object
					User user = _followers.GetUser(lstTimeline.Items[newIndex].UserId);
					if (user != null)
					{
						if (user.FetchProfileImage())
							user.ImageChange += new TinyTwitter.Data.User.ImageEventHandler(u_ImageChange);
					}

				}
			}
			catch (Exception ex)
			{
				// NOP
			}

		}

        /// <summary>
        /// Asks for confirmation, then unfollows the selected author synchronously on the UI
        /// thread. DoEvents repaints after the wait cursor is cleared and before the result box
        /// appears. Errors are shown in a message box.
        /// </summary>
        private void mnuUnfollow_Click(object sender, System.EventArgs e)
		{
			try
			{
				StatusItem si = lstTimeline.SelectedItem;
				if (si != null)
				{
					string message = "Sure you want to unfollow " + si.ScreenName + "?";
					if (MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					{
                        Cursor.Current = Cursors.WaitCursor;
                        UnFollow(si.ScreenName);

						Cursor.Current = Cursors.Default;
						Application.DoEvents();

						message = "You are no longer following " + si.ScreenName;
						MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					}
				}

			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				Application.DoEvents();

				string message = "An error occured trying to unfollow: " + ex.Message;
				MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

		}

        /// <summary>
        /// Favorites the selected status by its id. The lock keeps a background FetchTimeline from
        /// changing the list between reading the selection and making the call, and the network
        /// call itself runs while the lock is held.
        /// </summary>
        private void mnuFavorite_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				lock (this)
				{
					StatusItem si = lstTimeline.SelectedItem;
					if (si != null)
					{
						string userId = _settings.GetSetting("UserName", "<Username>");
						string password = _settings.GetSetting("Password", "");
						string useProxy = _settings.GetSetting("UseProxy", "0");
						string proxyIP = string.Empty;
						int proxyPort = -1;

						// Proxy details are read only when UseProxy is "1". Otherwise proxyIP
						// stays empty and proxyPort stays -1. A missing or unparsable port also
						// leaves -1, because the parse error is swallowed.
						if (useProxy.CompareTo("1") == 0)
						{
							proxyIP = _settings.GetSetting("ProxyIP", "");
							try
							{
								string proxyPortStr = _settings.GetSetting("ProxyPort", "");
								if (proxyPortStr.Length > 0)
									proxyPort = int.Parse(proxyPortStr);
							}
							catch
							{ }
						}

						// call the Twitter API
						TinyTwitter.Data.TwitterAPI.Favorite(userId, password, proxyIP, proxyPort, si.Id.ToString());

						string message = "This status by " + si.ScreenName + " has been added as a favorite";
						MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					}
				}

			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				Application.DoEvents();

				string message = "Could not favorite this tweet: " + ex.Message;
				MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

		}

        /// <summary>
        /// Compares the running assembly version with the version returned by
        /// TwitterAPI.GetCurrentVersion for "windows_mobile". Any error, including a failed lookup,
        /// is reported in a message box.
        /// </summary>
        private void mnuVersionCheck_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// check versions
				TinyTwitter.Common.Data.Version v = TinyTwitter.Data.TwitterAPI.GetCurrentVersion("windows_mobile");
				AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
				Version version = assembly.Version;

				bool mostRecent = true;

                // Compares Major first, then Minor, then Build; Revision is ignored. Example:
                // running 1.2.3 against 1.3.0 has an equal Major and a smaller Minor, so
                // mostRecent becomes false.
                if (version.Major < v.Major)
                    mostRecent = false;
                else if (version.Major == v.Major && version.Minor < v.Minor)
                    mostRecent = false;
                else if (version.Major == v.Major && version.Minor == v.Minor && version.Build < v.Build)
                    mostRecent = false;

                Cursor.Current = Cursors.Default;
				Application.DoEvents();
                
                string message = "You have the most recent version of Tiny Twitter - lucky you!";
				if (mostRecent)
				{
					MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				}
				else
				{
					message = "There is a new version of Tiny Twitter (v. " + v.ToString() + ") ... want to get it?";
					if (MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					{
                        // If the user says yes, the download page opens through the shell and the
                        // app exits through CloseThread on its own thread. That keeps the UI
                        // thread free for the Invoke that closes the form.
                        TalmeLio.TinyTwitter.Utils.Shell shell = new TalmeLio.TinyTwitter.Utils.Shell();
                        shell.Execute("http://m.download.example");

                        Thread exitThread = new Thread(new ThreadStart(CloseThread));
                        exitThread.Start();
                    }
				}

			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Could not check for a new version: " + ex.Message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Tweets the location chosen in FrmLocation as its text followed by a shortened map link,
		/// trimmed so the whole update fits in 140 characters. Focus returns to the list
		/// afterwards.
		/// </summary>
		private void mnuLocation_Click(object sender, System.EventArgs e)
		{
			// Open a location dialog for getting the location
			try
			{
				FrmLocation location = new FrmLocation(_settings, this);
				dialogActivated = true;

				if (location.ShowDialog() == DialogResult.OK)
				{
					Cursor.Current = Cursors.WaitCursor;

					string userId = _settings.GetSetting("UserName", "<Username>");
					string password = _settings.GetSetting("Password", "");
					string useProxy = _settings.GetSetting("UseProxy", "0");
					string proxyIP = string.Empty;
					int proxyPort = -1;

					// Same proxy rules as in mnuFavorite_Click.
					if (useProxy.CompareTo("1") == 0)
					{
						proxyIP = _settings.GetSetting("ProxyIP", "");
						try
						{
							string proxyPortStr = _settings.GetSetting("ProxyPort", "");
							if (proxyPortStr.Length > 0)
								proxyPort = int.Parse(proxyPortStr);
						}
						catch
						{ }
					}

					// now send update w/o link
					try
					{
                        String encodedStr = location.MyLocation.Trim();
                        // Blank location text sends nothing.
                        if (encodedStr.Length > 0)
                        {
                            String url = String.Format("http://maps.live.com/default.aspx?cp={0}~{1}&style=o", location.Latitude, location.Longitude);
                            String shrunkenUrl = TinyTwitter.Data.TinyurlAPI.Shrink(url);
                            // Worked example: 130 characters of location text, one space and a
                            // 20-character short link come to 151, so numOverFlow is 11. The text
                            // is cut to 119 characters, giving exactly 140.
                            int numOverFlow = encodedStr.Length + " ".Length + shrunkenUrl.Length - 140;
                            if (numOverFlow > 0)
                            {
                                encodedStr = encodedStr.Substring(0, encodedStr.Length - numOverFlow);
                            }
                            TinyTwitter.Data.TwitterAPI.SendUpdate(userId, password, encodedStr + " " + shrunkenUrl, proxyIP, proxyPort);
                        }
					}
					catch (Exception ex)
					{
						Cursor.Current = Cursors.Default;
						MessageBox.Show("Could not tweet your location: " + ex.Message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
				}
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				Application.DoEvents();
				TinyTwitter.Common.EventLogger.Error(ex);

			}
			finally
			{
				Cursor.Current = Cursors.Default;
				// Cleared in finally, so pop-ups are allowed again even if the dialog or the send
				// failed.
				dialogActivated = false;
				lstTimeline.Focus();
			}
			
		}

        private void mnuUserReply_Click(object sender, System.EventArgs e)
		{
			String options = "";
            StatusItem si = lstTimeline.SelectedItem;
			if (si != null)
				options = String.Format("@{0} ", si.ScreenName);
			ShowUpdateForm(options, String.Empty);
		}

        /// <summary>
        /// Works like reply but uses the "d name " prefix, for the Direct menu item.
        /// </summary>
        private void mnuUserDirect_Click(object sender, System.EventArgs e)
		{
			String options = "";
            StatusItem si = lstTimeline.SelectedItem;
			if (si != null)
				options = String.Format("d {0} ", si.ScreenName);
			ShowUpdateForm(options, String.Empty);
		}
		
		/// <summary>
		/// Shows the selected author's timeline in FrmList, using a fresh StatusList that shares
		/// the followers cache. Any failure is swallowed, and focus returns to the list.
		/// </summary>
		private void mnuUserTimeline_Click(object sender, System.EventArgs e)
		{
            StatusItem si = lstTimeline.SelectedItem;
			if (si != null)
			{
				try
				{
					StatusList userList = new StatusList(ref this._followers, int.Parse(_settings.GetSetting("StatusCache", "60")));
					FrmList l = new FrmList(this, FrmList.UPDATE_TYPE.userTimeline, si.ScreenName, userList, this._followers, false);
					dialogActivated = true;
					l.ShowDialog();
				}
				catch 
				{}
				finally
				{
					dialogActivated = false;
					lstTimeline.Focus();
				}
			}
		}
		
		/// <summary>
		/// Builds a retweet seed from the author's name and the raw text. A seed longer than 140
		/// characters keeps its first 137 characters plus "...", exactly 140; a 150-character seed
		/// therefore loses its last 13 characters before the ellipsis is added.
		/// </summary>
		private void mnuReTweet_Click(object sender, System.EventArgs e)
		{
            String seed = "";
            StatusItem si = lstTimeline.SelectedItem;
            if (si != null)
            {
                seed = String.Format("Retweet @{0} {1}", si.ScreenName, si.RawText);
                if (seed.Length > 140)
                {
                    seed = seed.Substring(0, 137) + "...";
                }
                ShowUpdateForm(String.Empty, seed);
            }
        }

		/// <summary>
		/// Deletes the selected tweet under the shared lock and rewrites the timeline file at once,
		/// so the deletion survives a restart. This handler is also wired to the disabled duplicate
		/// Delete item.
		/// </summary>
		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				lock (this)
				{
					// make sure we have a selection
					int selectedIndex = lstTimeline.SelectedIndex;
					if (selectedIndex >= 0)
					{
						lstTimeline.Delete(selectedIndex);
						_timeline.Serialize(FileLocations.FriendsTimeline);
					}
				}

			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Could not delete this tweet: " + ex.Message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

        /// <summary>
        /// Clears the list and deletes the timeline file. Startup then finds no file and treats the
        /// next launch as a fresh start. The confirmation box is shown inside the lock, so a
        /// background fetch waits until it is answered.
        /// </summary>
        private void mnuDeleteAll_Click(object sender, System.EventArgs e)
		{
            try
			{
				lock (this)
				{
					string message = "Are you sure you want to delete all the current status items?";
					if (MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					{
						Cursor.Current = Cursors.WaitCursor;

						lstTimeline.DeleteAll();
						File.Delete(FileLocations.FriendsTimeline);
					}
				}

			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Could not delete the timeline: " + ex.Message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Shows Major.Minor.Build of the running assembly; Revision is left out.
		/// </summary>
		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
			Version version = assembly.Version;
			string versionStr = version.Major + "." + version.Minor + "." + version.Build;
			string message = "Tiny Twitter v. " + versionStr + "\r\n\r\nBrought to you by TalmeLio";
			MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

		}

		private void mnuMenu_Popup(object sender, System.EventArgs e)
		{
            StatusItem si = lstTimeline.SelectedItem;

			this.mnuLinks.Enabled = false;
			this.mnuLinks.MenuItems.Clear();

            this.mnuUsers.Enabled = false;

			if (si != null)
			{
                this.mnuUser.Text = "@" + si.ScreenName;

				if (si.Links.Count > 0)
				{
					mnuLinks.Enabled = true;
					foreach (string s in si.Links)
					{
						System.Windows.Forms.MenuItem mnuItem = new System.Windows.Forms.MenuItem();
						mnuItem.Click += new System.EventHandler(this.menuLinkItem_Click);
						mnuItem.Text = s;
						this.mnuLinks.MenuItems.Add(mnuItem);
					}
				}

                if (si.Users.Count > 0)
                {
                    this.mnuUsers.MenuItems.Clear();
                    this.mnuUsers.Enabled = true;
                    foreach (string s in si.Users)
                    {
                        System.Windows.Forms.MenuItem mnuItem = new System.Windows.Forms.MenuItem();
                        mnuItem.Click += new EventHandler(menuUserItem_Click);
                        mnuItem.Text = s;
                        this.mnuUsers.MenuItems.Add(mnuItem);
                    }
                }
			}
		}

        /// <summary>
        /// Opens the timeline of the user named by the clicked item's text, using a fresh
        /// StatusList that shares the followers cache. Low memory and other errors get separate
        /// messages.
        /// </summary>
        private void menuUserItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                StatusList userList = new StatusList(ref this._followers, int.Parse(_settings.GetSetting("StatusCache", "60")));
                FrmList l = new FrmList(this, FrmList.UPDATE_TYPE.userTimeline, ((System.Windows.Forms.MenuItem)sender).Text, userList, this._followers, true);
                dialogActivated = true;
                l.ShowDialog();
            }
            catch (OutOfMemoryException omex)
            {
                Cursor.Current = Cursors.Default;
                string message = "This action can not be performed. Your device is running low on memory.";

                MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not get timeline: " + ex.Message, "Tint Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                dialogActivated = false;
                lstTimeline.Focus();
            }
        }

		/// <summary>
		/// Opens the link carried as the text of the clicked menu item.
		/// </summary>
		private void menuLinkItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				System.Windows.Forms.MenuItem menuLinkClicked = (System.Windows.Forms.MenuItem)sender;

                ViewLink(menuLinkClicked.Text);
                
            }
			catch (OutOfMemoryException omex)
			{
				Cursor.Current = Cursors.Default;
				string message = "This action can not be performed. Your device is running low on memory.";

				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Could not launch your browser: " + ex.Message, "Tweet Browsing", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Shows the shared inbox list in FrmList. It opens only when a tweet is selected, and
		/// passes that author's screen name.
		/// </summary>
		private void mnuInbox_Click(object sender, System.EventArgs e)
		{
            StatusItem si = lstTimeline.SelectedItem;
			if (si != null)
			{
				try
				{
					FrmList l = new FrmList(this, FrmList.UPDATE_TYPE.inbox, si.ScreenName, _inbox, this._followers, false);
					dialogActivated = true;
					l.ShowDialog();
				}
				catch
				{}
				finally
				{
					dialogActivated = false;
					lstTimeline.Focus();
				}
			}
		}

		/// <summary>
		/// A manual refresh runs FetchTimeline on the UI thread with both flags false. There is no
		/// inbox fetch, but the pop-up logic still runs because this is not the initial fetch. The
		/// label is updated even when the fetch fails.
		/// </summary>
		private void mnuUpdate_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// don't fetch inbox when user refreshes
				this.FetchTimeline(false, false);

			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;

				Application.DoEvents();
                TinyTwitter.Common.EventLogger.Error(ex);
            }
			finally
			{
				SetUpdateLabel();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// FrmSettings receives the shared settings object. The fetch loop reads SyncIntervalIndex
		/// from that object on every wake, so a change takes effect at the next minute.
		/// </summary>
		private void mnuSettings_Click(object sender, System.EventArgs e)
		{
            try
            {
                FrmSettings frmSettings = new FrmSettings(_settings, this);
                dialogActivated = true;
                frmSettings.ShowDialog();
            }
            catch
            { }
            finally
            {
                dialogActivated = false;
                lstTimeline.Focus();
            }
		}

        /// <summary>
        /// EventHandler-shaped wrapper, so CloseThread can close the form through Invoke on the UI
        /// thread.
        /// </summary>
        public void CloseDelegate(object sender, EventArgs e)
        {
            this.Close();
        }

		/// <summary>
		/// Shutdown order: clear the run flag, wake the fetch loop so it sees the flag without
		/// waiting up to a minute, wait until the loop reports done, then close on the UI thread.
		/// This runs on its own thread because the fetch loop Invokes onto the UI thread on each
		/// pass. Waiting on the UI thread instead would block that Invoke, and the loop could never
		/// finish.
		/// </summary>
		private void CloseThread()
		{
			// first stop our update thread
			this._runUpdateThread = false;
			this._wakeThread.Set();
			this._updateThreadDone.WaitOne();

            this.Invoke(new EventHandler(CloseDelegate));

		}

		/// <summary>
		/// Disables both top-level menus and repaints before starting the exit thread, so no new
		/// action can begin during shutdown.
		/// </summary>
		private void mnuExit_Click(object sender, System.EventArgs e)
		{

			string message = "Are you sure you want to exit the application?";
			if (MessageBox.Show(message, "Tiny Twitter Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				Cursor.Current = Cursors.WaitCursor;
				mnuMenu.Enabled = false;
				mnuUpdate.Enabled = false;
				Application.DoEvents();
							
				// start a thread to do the close
				Thread exitThread = new Thread(new ThreadStart(CloseThread));
				exitThread.Start();
			}
		}

		/// <summary>
		/// Opens an empty update form.
		/// </summary>
		private void mnuTweet_Click(object sender, System.EventArgs e)
		{
			ShowUpdateForm(String.Empty, String.Empty);
		}

		#endregion

		#region internal methods
        /// <summary>
        /// Reads the proxy and login settings by the same rules as the other network calls, then
        /// unfollows by screen name. Errors reach the caller, which reports them.
        /// </summary>
        private void UnFollow(string userNameToUnFollow)
        {
            string useProxy = _settings.GetSetting("UseProxy", "0");
            string proxyIP = string.Empty;
            int proxyPort = -1;

            if (useProxy.CompareTo("1") == 0)
            {
                proxyIP = _settings.GetSetting("ProxyIP", "");
                try
                {
                    string proxyPortStr = _settings.GetSetting("ProxyPort", "");
                    if (proxyPortStr.Length > 0)
                        proxyPort = int.Parse(proxyPortStr);
                }
                catch
                { }
            }


            string username = _settings.GetSetting("UserName", "<Username>");
            string password = _settings.GetSetting("Password", "");

            // unfollow
            TinyTwitter.Data.TwitterAPI.UnFollow(username, password, proxyIP, proxyPort, userNameToUnFollow);
        }

		/// <summary>
		/// Opens a link through the shell. When the UseSkweezer setting is 1, the link is placed
		/// unencoded into the query string of a fixed external address, followed by "&amp;i=1"
		/// because followLink is always true here. A non-numeric setting throws, and the callers
		/// report that.
		/// </summary>
		private void ViewLink(string externalLink)
		{
			bool followLink = true;

			string urlToNavigateTo = externalLink;

			// use new skweeze system
			int useskweeze = System.Convert.ToInt32(_settings.GetSetting("UseSkweezer", "0"));
			if (useskweeze == 1)
			{
				urlToNavigateTo = "http://www.skweezer.net/skweeze.aspx?q=" + externalLink + "&i=";
				if (followLink)
					urlToNavigateTo += "1";
				else
					urlToNavigateTo += "0";
			}

            Cursor.Current = Cursors.WaitCursor;
            Shell shell = new Shell();
            shell.Execute(urlToNavigateTo);
		}

		/// <summary>
		/// Fetches new timeline tweets and, if asked, replies and direct messages, then saves
		/// everything. The inbox is skipped whenever initialFetch is true. The last id and
		/// timestamp for each list are read from settings, advanced by the Update calls through
		/// ref, and written back at the end, so the next fetch resumes after them. The worker calls
		/// this with (true, true) on a fresh start and (false, true) on each interval; the Update
		/// menu calls it with (false, false).
		/// </summary>
		private void FetchTimeline(bool initialFetch, bool fetchInbox)
		{
            int newTweetCount = 0;
			string username = _settings.GetSetting("UserName", "<Username>");
			string password = _settings.GetSetting("Password", "");
			string useProxy = _settings.GetSetting("UseProxy", "0");
			string proxyIP = string.Empty;
			int proxyPort = -1;

			// Same proxy rules as in mnuFavorite_Click.
			if (useProxy.CompareTo("1") == 0)
			{
				proxyIP = _settings.GetSetting("ProxyIP", "");
				try
				{
					string proxyPortStr = _settings.GetSetting("ProxyPort", "");
					if (proxyPortStr.Length > 0)
						proxyPort = int.Parse(proxyPortStr);
				}
				catch
				{ }
			}

			// fetch the timeline data
			ulong mostRecentTimelineId = ulong.Parse(_settings.GetSetting("MostRecentTimelineTweetId", "0"));
			ulong mostRecentInboxId = ulong.Parse(_settings.GetSetting("MostRecentInboxTweetId", "0"));
			ulong mostRecentReplyId = ulong.Parse(_settings.GetSetting("MostRecentReplyTweetId", "0"));

			string mostRecentTimelineTimeStamp = _settings.GetSetting("MostRecentTimelineTweetTimeStamp", string.Empty);
			string mostRecentInboxTimeStamp = _settings.GetSetting("MostRecentInboxTweetTimeStamp", string.Empty);
			string mostRecentReplyTimeStamp = _settings.GetSetting("MostRecentReplyTweetTimeStamp", string.Empty);

			// Created on demand in case Startup has not created it yet.
			if (_timeline == null)
				_timeline = new TinyTwitter.Data.StatusList(ref this._followers, int.Parse(_settings.GetSetting("StatusCache", "60")));

			// Serializes timeline changes against delete, favorite and image updates. This method
			// is reached from the UI thread (manual update) and from the worker thread, so UI work
			// is posted with BeginInvoke when not on _formThread: the worker must not wait for the
			// UI thread while it holds the lock the UI thread's handlers take.
			lock (this)
			{
				// update the timeline
				newTweetCount = _timeline.Update(username, password, proxyIP, proxyPort, ref mostRecentTimelineId, ref mostRecentTimelineTimeStamp);
				// The unseen count is capped at StatusCache: with 60, 50 unseen plus 20 new gives
				// 70, which is cut to 60.
				this._newTweetCount += newTweetCount;
				if (_newTweetCount > int.Parse(_settings.GetSetting("StatusCache", "60")))
					_newTweetCount = int.Parse(_settings.GetSetting("StatusCache", "60"));
				_lastSync = DateTime.Now;

	            if (!_formThread.Equals(Thread.CurrentThread))
	            {
	                if (newTweetCount > 0)
	                    this.BeginInvoke(new EventHandler(BuildTemplates));
	                // The posted RefreshUI handler always passes false, so a fetch on the worker
	                // thread does not take the first-time path that requests several profile
	                // images.
	                this.BeginInvoke(new EventHandler(RefreshUI));
	            }
	            else
	            {
	                if (newTweetCount > 0)
	                    this.lstTimeline.BuildTemplates();
	                RefreshUI(initialFetch);
	            }
			}

			// update the inbox (direct messages)
			if (fetchInbox && !initialFetch)
			{	
                // replies first so we
                // do not play a sound if just a reply comes in
				this._replyTweetCount += _inbox.UpdateReplies(username, password, proxyIP, proxyPort, ref mostRecentReplyId, ref mostRecentReplyTimeStamp);
				if (_replyTweetCount > int.Parse(_settings.GetSetting("StatusCache", "60")))
					_replyTweetCount = int.Parse(_settings.GetSetting("StatusCache", "60"));

                // now direct
                newTweetCount = 0;
                // Only direct messages raise NewDirectMessage and play the sound; replies just add
                // to their counter. Handlers get true when this fetch runs off the form thread.
                if ((newTweetCount = _inbox.UpdateInbox(username, password, proxyIP, proxyPort, ref mostRecentInboxId, ref mostRecentInboxTimeStamp)) > 0)
                {
                    this._directTweetCount += newTweetCount;
                    if (_directTweetCount > int.Parse(_settings.GetSetting("StatusCache", "60")))
                        _directTweetCount = int.Parse(_settings.GetSetting("StatusCache", "60"));

                    // check for the newDirectMessage event
                    if (this.newDirectMessage != null)
                    {
                        if (!_formThread.Equals(Thread.CurrentThread))
                        {
                            this.newDirectMessage(true);
                        }
                        else
                        {
                            this.newDirectMessage(false);
                        }
                    }

                    // DirectPlaySound defaults to 1, so the device's default wave file plays
                    // unless the setting is turned off.
                    int playsound = System.Convert.ToInt32(_settings.GetSetting("DirectPlaySound", "1"));
                    if (playsound == 1)
                    {
                        SoundPlayer sound = new SoundPlayer();
                        sound.SoundLocation = "\\Windows\\Default.wav";
                        sound.Play();
                    }
                }
			}

			// show notifications after we are done -- but only when configured to do so
			if (!initialFetch)
			{
                // Invoke waits until the pop-up has been handled on the UI thread before the
                // settings are saved.
                if (!_formThread.Equals(Thread.CurrentThread))
                {
                    this.Invoke(new EventHandler(ShowNotifications));
                }
                else
                    ShowNotifications();
			}

			// write the id and timestamp
			_settings.SetSetting("MostRecentTimelineTweetId", mostRecentTimelineId.ToString());
			// Ids and timestamps are saved even when nothing new arrived. LastSyncTicks is saved
			// with them so the label and the interval check carry over a restart.
			_settings.SetSetting("MostRecentInboxTweetId", mostRecentInboxId.ToString());
			_settings.SetSetting("MostRecentReplyTweetId", mostRecentReplyId.ToString());
			_settings.SetSetting("MostRecentTimelineTweetTimeStamp", mostRecentTimelineTimeStamp);
			_settings.SetSetting("MostRecentInboxTweetTimeStamp", mostRecentInboxTimeStamp);
			_settings.SetSetting("MostRecentReplyTweetTimeStamp", mostRecentReplyTimeStamp);
			_settings.SetSetting("LastSyncTicks", _lastSync.Ticks.ToString());

			// update the settings file
			_settings.UpdateFile();

            // serialize
            _inbox.Serialize(FileLocations.Inbox);
			// All three caches are written on every fetch, so Startup can reload them without
			// contacting the service.
			_timeline.Serialize(FileLocations.FriendsTimeline);
			_followers.Serialize(FileLocations.Followers);
		}

		/// <summary>
		/// Raised by a User when its image changes, possibly off the UI thread. Under the shared
		/// lock it copies the bitmap to every status item from that user in both the timeline and
		/// the inbox. It then repaints the list on the UI thread if the form is visible. Any
		/// failure is ignored.
		/// </summary>
		void u_ImageChange(object source)
		{
			try
			{
				lock (this)
				{
	                // update the timeline list
	                User user = (User)source;

					foreach (StatusItem si in _timeline)
					{
						if (si.UserId == user.Id)
	                        si.Image = user.Image;
					}

					foreach (StatusItem si in _inbox)
					{
						if (si.UserId == user.Id)
	                        si.Image = user.Image;
					}
				}

				if (!_formThread.Equals(Thread.CurrentThread))
				{
					this.Invoke(new EventHandler(InvalidateList));
				}
				else
				{
					if (this.Visible)
						lstTimeline.Invalidate();
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Invoke target for u_ImageChange. The repaint is skipped while the form is hidden.
		/// </summary>
		public void InvalidateList(object sender, EventArgs e)
		{
			try
			{
				if (this.Visible)
                    lstTimeline.Invalidate();
			}
			catch{ }
		}

		/// <summary>
		/// Builds the "updated ... ago" label from _lastSync. While _lastSync is still MinValue the
		/// label keeps asking the user to update.
		/// </summary>
		private void SetUpdateLabel()
		{
			string updateLabel = "Please update your timeline";
			// A worked example of the label: 3725 seconds gives "1 hrs, 2 mins ago", and 125
			// seconds gives "2 mins, 5 secs ago". Under a minute the whole seconds are shown. A
			// clock that moved backwards gives "0 secs ago".
			if (_lastSync.CompareTo(DateTime.MinValue) != 0)
			{
				updateLabel = "updated ";
				TimeSpan ts = DateTime.Now - _lastSync;
				if (ts.TotalSeconds <= 0)
				{
					updateLabel += "0 secs ago";
				}
				else if (ts.TotalSeconds > 3600)
				{
					double hours = ts.TotalSeconds / 3600;
					double mins = (ts.TotalSeconds % 3600) / 60;
					updateLabel += Math.Floor(hours) +  " hrs, " + Math.Floor(mins) + " mins ago";
				}
				else if (ts.TotalSeconds > 60)
				{
					double mins = ts.TotalSeconds / 60;
					double secs = ts.TotalSeconds % 60;
					updateLabel += Math.Floor(mins) + " mins, " + Math.Floor(secs) + " secs ago";
				}
				else
				{
					updateLabel += Math.Floor(ts.TotalSeconds) + " secs ago";
				}
			}
			lblLastUpdate.Text = updateLabel;
		}

		/// <summary>
		/// Repaints the list and the label, then requests profile images unless FetchProfileImages
		/// is "0". The first display asks for up to three distinct authors from the top of the
		/// timeline; later calls ask only for the author of the first item.
		/// </summary>
		public void RefreshUI(bool firstTime)
		{
			// repaint the UI
            lstTimeline.Refresh();
			SetUpdateLabel();
			
			bool fetchProfileImages = true;

            String fetchOption = _settings.GetSetting("FetchProfileImages", "1");
            if (fetchOption.CompareTo("0") == 0) fetchProfileImages = false;

			if (fetchProfileImages)
			{
				// force updates to the image (cache etc.)
				if (firstTime)
				{
					// for the first time display, populate a list of users I have indexed
					List<ulong> populatedUserList = new List<ulong>();
					int currentIndex = 0;

					// Example: authors A, A, B, C, D from the top give A, B and C, and the loop
					// stops after the fourth item. A timeline with fewer distinct authors is
					// walked to its end.
					while (populatedUserList.Count < 3 && currentIndex < _timeline.Count)
					{
                        User user = this._followers.GetUser(_timeline[currentIndex].UserId);
						if (user != null)
						{
							if (!populatedUserList.Contains(user.Id))
							{
								populatedUserList.Add(user.Id);
								if (user.FetchProfileImage())
									user.ImageChange += new TinyTwitter.Data.User.ImageEventHandler(u_ImageChange);
							}
						}
						currentIndex++;
					}
				}
				else if (_timeline.Count > 0)
				{
                    User user = this._followers.GetUser(_timeline[0].UserId);
					if (user != null && user.FetchProfileImage())
						user.ImageChange += new TinyTwitter.Data.User.ImageEventHandler(u_ImageChange);
				}
			}
		}


		/// <summary>
		/// The Open soft key brings the form to the front, disposes the pop-up and clears
		/// previousNotification, so Closing does not dispose it a second time.
		/// </summary>
		private void softkeyNotification_RightSoftKeyClick(object sender, EventArgs e)
		{
			// bring app to the foreground
			this.Show();
			this.Activate();
			((NotificationWithSoftKeys)sender).Dispose();
			previousNotification = null;
		}

		/// <summary>
		/// Subscribed to the pop-up's response event but takes no action.
		/// </summary>
		private void notification_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
		{
		}

		/// <summary>
		/// EventHandler form, so FetchTimeline can Invoke it from the worker thread.
		/// </summary>
		public void ShowNotifications(object sender, EventArgs e)
		{
			ShowNotifications();
		}

		/// <summary>
		/// Shows one pop-up summarising the unseen counts while the form and its dialogs are
		/// inactive. With ShowToast at 1 it counts timeline updates, replies and direct messages.
		/// Otherwise, with ShowToastDirectReply at 1, it counts only replies and direct messages.
		/// With neither setting on, nothing is shown.
		/// </summary>
		public void ShowNotifications()
		{
			bool silent = false;

			#region try to figure out if phone is in silent mode

			try
			{
				// The Silent and Meeting profiles, compared case-insensitively, mute the pop-up.
				// An empty profile name falls back to a zero wave volume. Any failure leaves the
				// pop-up audible.
				if (SystemState.PhoneProfile.ToUpper() == "SILENT" || SystemState.PhoneProfile.ToUpper() == "MEETING")
					silent = true;

				else if (SystemState.PhoneProfile.Length == 0)
				{
					// no cell phone service - try waveout
					if (NotificationWithSoftKeys.GetVolume() == 0)
						silent = true;
				}
				else
				{
					// any other profile rings, so the pop-up is not silent
					silent = false;
				}
			}
			catch
			{ }

			#endregion

            if (System.Convert.ToInt32(_settings.GetSetting("ShowToast", "1")) == 1)
            {
                #region created pop-up

                // Created before knowing whether it will be needed. It stays null if construction
                // fails, and a null value suppresses the pop-up.
                NotificationWithSoftKeys softkeyNotification = null;

                try
                {
                    softkeyNotification = new NotificationWithSoftKeys();

                    softkeyNotification.Silent = silent;
                    softkeyNotification.LeftSoftKey = new NotificationSoftKey(TinyTwitter.Controls.SoftKeyType.Left, "Close");
                    softkeyNotification.RightSoftKey = new NotificationSoftKey(TinyTwitter.Controls.SoftKeyType.Right, "Open");
                    softkeyNotification.RightSoftKeyClick += new EventHandler(softkeyNotification_RightSoftKeyClick);
                    softkeyNotification.ResponseSubmitted += new ResponseSubmittedEventHandler(notification_ResponseSubmitted);
                }
                catch
                {
                    // might be on a device that does not have NotificationWithSoftKeys
                }


                #endregion

                #region if new updates and app not visible then create a notification

                try
                {
                    // build a notification for new tweets
                    int totalCount = _newTweetCount + _directTweetCount + _replyTweetCount;

                    // Example: 2 updates, 1 reply and 0 direct give "You have 3 new tweets!",
                    // followed by "2 updates, 1 reply, 0 direct" once the trailing comma and space
                    // are removed.
                    if (!formActivated && !dialogActivated && softkeyNotification != null && totalCount > 0)
                    {
                        softkeyNotification.Caption = "New Tweets!";
                        softkeyNotification.Critical = false;
                        softkeyNotification.InitialDuration = 90;
                        StringBuilder sbNotify = new StringBuilder("<html><body>");
                        sbNotify.Append("<font color=\"blue\">You have ");
                        sbNotify.Append("<b>");
                        sbNotify.Append(totalCount.ToString());
                        if (totalCount > 1)
                            sbNotify.Append("</b> new tweets!</font><br><br>");
                        else
                            sbNotify.Append("</b> new tweet!</font><br><br>");

                        if (_newTweetCount > 0)
                        {
                            if (_newTweetCount == 0)
                                sbNotify.Append("0 updates, ");
                            else if (_newTweetCount > 1)
                            {
                                sbNotify.Append(_newTweetCount.ToString());
                                sbNotify.Append(" updates, ");
                            }
                            else
                                sbNotify.Append("1 update, ");
                        }

                        if (_replyTweetCount == 0)
                            sbNotify.Append("0 replies, ");
                        else if (_replyTweetCount > 1)
                        {
                            sbNotify.Append(_replyTweetCount.ToString());
                            sbNotify.Append(" replies, ");
                        }
                        else
                            sbNotify.Append("1 reply, ");

                        sbNotify.Append(_directTweetCount.ToString());
                        sbNotify.Append(" direct, ");
                        // Drops the final ", " left after the last part.
                        sbNotify.Remove(sbNotify.Length - 2, 2);
                        sbNotify.Append("</body></html>");

                        softkeyNotification.Text = sbNotify.ToString();

                        try
                        {
                            // The new pop-up is shown before the old one is disposed, and then
                            // becomes previousNotification. A pop-up built but not needed is
                            // disposed at once.
                            softkeyNotification.Visible = true;
                            if (previousNotification != null)
                                previousNotification.Dispose();
                        }
                        catch
                        {
                            // consume
                        }

                        previousNotification = softkeyNotification;
                    }
                    else if (softkeyNotification != null)
                        softkeyNotification.Dispose();
                }
                catch
                {
                    // consume
                }

                #endregion


            }
            else if (System.Convert.ToInt32(_settings.GetSetting("ShowToastDirectReply", "0")) == 1)
            {
                #region created pop-up

                // Same pop-up as the branch above, but its count leaves out timeline updates and
                // it has no response handler.
                NotificationWithSoftKeys softkeyNotification = null;

                try
                {
                    softkeyNotification = new NotificationWithSoftKeys();

                    softkeyNotification.Silent = silent;
                    softkeyNotification.LeftSoftKey = new NotificationSoftKey(TinyTwitter.Controls.SoftKeyType.Left, "Close");
                    softkeyNotification.RightSoftKey = new NotificationSoftKey(TinyTwitter.Controls.SoftKeyType.Right, "Open");
                    softkeyNotification.RightSoftKeyClick += new EventHandler(softkeyNotification_RightSoftKeyClick);
                }
                catch
                {
                    // might be on a device that does not have NotificationWithSoftKeys
                }


                #endregion

                #region if new updates and app not visible then create a notification

                try
                {
                    // build a notification for new tweets
                    int totalCount = _directTweetCount + _replyTweetCount;

                    if (!formActivated && !dialogActivated && softkeyNotification != null && totalCount > 0)
                    {
                        softkeyNotification.Caption = "New Tweets!";
                        softkeyNotification.Critical = false;
                        softkeyNotification.InitialDuration = 90;
                        StringBuilder sbNotify = new StringBuilder("<html><body>");
                        sbNotify.Append("<font color=\"blue\">You have ");
                        sbNotify.Append("<b>");
                        sbNotify.Append(totalCount.ToString());
                        if (totalCount > 1)
                            sbNotify.Append("</b> new tweets!</font><br><br>");
                        else
                            sbNotify.Append("</b> new tweet!</font><br><br>");

                        if (_replyTweetCount == 0)
                            sbNotify.Append("0 replies, ");
                        else if (_replyTweetCount > 1)
                        {
                            sbNotify.Append(_replyTweetCount.ToString());
                            sbNotify.Append(" replies, ");
                        }
                        else
                            sbNotify.Append("1 reply, ");

                        sbNotify.Append(_directTweetCount.ToString());
                        sbNotify.Append(" direct, ");
                        sbNotify.Remove(sbNotify.Length - 2, 2);
                        sbNotify.Append("</body></html>");

                        softkeyNotification.Text = sbNotify.ToString();

                        try
                        {
                            softkeyNotification.Visible = true;
                            if (previousNotification != null)
                                previousNotification.Dispose();
                        }
                        catch
                        {
                            // consume
                        }

                        previousNotification = softkeyNotification;
                    }
                    else if (softkeyNotification != null)
                        softkeyNotification.Dispose();
                }
                catch
                {
                    // consume
                }

                #endregion
            } // end if show toast when reply or direct

		}

		/// <summary>
		/// EventHandler forms, so cursor changes can be marshalled onto the UI thread.
		/// </summary>
		public void ShowWaitCursor(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		public void HideWaitCursor(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// BeginInvoke target for FetchTimeline; errors are ignored.
		/// </summary>
		public void BuildTemplates(object sender, EventArgs e)
		{
            try
            {
                lstTimeline.BuildTemplates();
            }
            catch { }
		}

		/// <summary>
		/// Invoke target for the fetch loop and for FetchTimeline. It always takes the later-call
		/// path of RefreshUI, with the wait cursor shown meanwhile.
		/// </summary>
		public void RefreshUI(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				RefreshUI(false);
            }
            catch { }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
		}

		/// <summary>
		/// Runs on the startup worker thread. When RememberMe is not "true" (in any case) or no
		/// password is stored, the stored password is cleared and FrmLogin is shown, with the
		/// settings passed by reference for it to fill in. Cancelling sets this form's DialogResult
		/// to Cancel; Startup carries on after the call either way.
		/// </summary>
		private void ShowLoginDialog()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				string username = _settings.GetSetting("UserName", "<Username>");
				string password = _settings.GetSetting("Password", "");
				bool rememberMe = false;

				if (_settings.GetSetting("RememberMe", "true").ToUpper() == "TRUE")
				{
					rememberMe = true;
				}

				// need to get login info first if we do not have some things set
				if (!rememberMe || password.Length == 0)
				{
					// clear password
					_settings.SetSetting("Password", string.Empty);

                    try
                    {
                        FrmLogin login = new FrmLogin(ref _settings, true);
                        if (login.ShowDialog() == DialogResult.Cancel)
                        {
                            this.DialogResult = DialogResult.Cancel;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Cursor.Current = Cursors.Default;
                        Application.DoEvents();
                        TinyTwitter.Common.EventLogger.Error(ex);
                    }
				}
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				Application.DoEvents();
				TinyTwitter.Common.EventLogger.Error(ex);
				this.DialogResult = DialogResult.Cancel;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void ShowUpdateForm(String options, string seed)
		{
            try
            {
				FrmUpdate frmUpdate = new FrmUpdate(this, _settings, _followers, seed);
				if (options != null && options.Length > 0)
					frmUpdate.Options = options;
				
				dialogActivated = true;
				frmUpdate.ShowDialog();
				frmUpdate.Dispose();
            }
			catch(Exception ex)
			{
				TinyTwitter.Common.EventLogger.Error(ex);
			}
            finally
            {
            	dialogActivated = false;
				lstTimeline.Focus();
            }
		}

		#endregion

		#region startup and worker threads

		/// <summary>
		/// Parameterless signature used to invoke OnStartupComplete.
		/// </summary>
		private delegate void CallbackDelegate();

		/// <summary>
		/// Startup worker. It logs in and restores the last sync time. If the stored version is not
		/// older than the running one, it loads the cached followers, inbox and timeline; otherwise
		/// it resets and fetches fresh data. The finally block always hands control back to the UI
		/// thread through OnStartupComplete, even after an error, so the splash closes.
		/// </summary>
		private void Startup()
		{
			try
			{
				// need to get login info first if we do not have some things set
				ShowLoginDialog();

				// do not connect right away, just load the files
				long ticks = System.Convert.ToInt64(_settings.GetSetting("LastSyncTicks", "0"));
				if (ticks > 0)
					_lastSync = new DateTime(ticks);

				// ensure our image folder is created
				if (!Directory.Exists(FileLocations.ProfileImageFolder))
					Directory.CreateDirectory(FileLocations.ProfileImageFolder);

				// deserialize any data
				string[] fromVersion = _settings.GetSetting("Version", "0.0.0").Split(new Char[] { '.' });
				// Example: a stored "1.2.9" with a running 1.3.0 gives an equal Major and a
				// smaller Minor, so isUpgradingToMostRecent becomes false and no cache is loaded.
				// The default "0.0.0" on a first run also counts as older.
				TinyTwitter.Common.Data.Version lastVersion = new TinyTwitter.Common.Data.Version();
				lastVersion.Major = System.Convert.ToInt32(fromVersion[0]);
				lastVersion.Minor = System.Convert.ToInt32(fromVersion[1]);
				lastVersion.Build = System.Convert.ToInt32(fromVersion[2]);

                AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
				Version version = assembly.Version;
				// The running version is stored right away, so the next launch treats this
				// version's caches as current.
				_settings.SetSetting("Version", version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString());

                // do not consume this data on initial upgrade to latest version
                bool isUpgradingToMostRecent = true;

                if (lastVersion.Major < version.Major)
                    isUpgradingToMostRecent = false;
                else if (lastVersion.Major == version.Major && lastVersion.Minor < version.Minor)
                    isUpgradingToMostRecent = false;
                else if (lastVersion.Major == version.Major && lastVersion.Minor == version.Minor && lastVersion.Build < version.Build)
                    isUpgradingToMostRecent = false;

                if (isUpgradingToMostRecent && File.Exists(FileLocations.Followers))
                {
                    // if we can't load followers we'll have problems
                    this._followers.Deserialize(FileLocations.Followers);

                    // Restored users get the current cache size and the list's shared image writer
                    // lock.
                    foreach (TinyTwitter.Data.User user in _followers)
                    {
                        user.CacheSize = int.Parse(_settings.GetSetting("StatusCache", "60"));
                        user.ImageWriterLock = _followers.ImageWriterLock;
                    }
                }
                else
                {
                    // When followers are not loaded, they are fetched on a separate thread that
                    // runs alongside the rest of Startup.
                    Thread thread = new Thread(new ThreadStart(FetchFriendsWorker));
                    thread.Start();
                }

                _inbox = new TinyTwitter.Data.StatusList(ref this._followers, int.Parse(_settings.GetSetting("StatusCache", "60")));
                if (isUpgradingToMostRecent && File.Exists(FileLocations.Inbox))
                {
                    _inbox.Deserialize(FileLocations.Inbox);
                    // rewire the user images
                    foreach (StatusItem si in _inbox)
                    {
                        // Each deserialized item gets its author's cached bitmap, if there is one.
                        User u = this._followers.GetUser(si.UserId);
                        if (u != null)
                        {
                            Bitmap img = u.Image;
                            if (img != null)
                                si.Image = img;
                        }
                    }
                }

				_timeline = new TinyTwitter.Data.StatusList(ref this._followers, int.Parse(_settings.GetSetting("StatusCache", "60")));
				if (isUpgradingToMostRecent && File.Exists(FileLocations.FriendsTimeline))
				{
					_timeline.Deserialize(FileLocations.FriendsTimeline);

					// rewire the user images
					foreach (StatusItem si in _timeline)
					{
						// Same image rewiring as for the inbox.
						User u = this._followers.GetUser(si.UserId);
						if (u != null)
						{
							Bitmap img = u.Image;
							if (img != null)
								si.Image = img;
						}
					}
				}
                else
                {
                    // follow tinytwitter
                    // do not return if error -- just exit
                    try
                    {
                        string userName = _settings.GetSetting("UserName", "<Username>");
                        string password = _settings.GetSetting("Password", "");
                        
                        // A fresh start follows a fixed account by name, without a proxy. Any
                        // error is ignored.
                        TinyTwitter.Data.TwitterAPI.Follow(userName, password, string.Empty, -1, "tinytwitter");
                    }
                    catch
                    { }

					// move an old TinyTwitter.xml file from the program folder to the AppToDate folder
					try
					{
						// Moves TinyTwitter.xml from the program folder into the AppToDate folder
						// under application data, replacing any copy already there. Failures are
						// ignored.
						string destPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AppToDate");
						string sourcePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
						if (File.Exists(sourcePath + "\\TinyTwitter.xml"))
						{
							if (!Directory.Exists(destPath))
								Directory.CreateDirectory(destPath);
							if (File.Exists(destPath + "\\TinyTwitter.xml"))
								File.Delete(destPath + "\\TinyTwitter.xml");

							File.Move(sourcePath + "\\TinyTwitter.xml", destPath + "\\TinyTwitter.xml");
						}
					}
					catch (Exception ex)
					{
					}

	                // initialize the IDs
	                _settings.SetSetting("MostRecentTimelineTweetId", "0");
	                // The resume markers are reset so the first fetch does not continue from an
	                // old position. FetchTimeline(true, true) then loads the timeline only, with
	                // no inbox and no pop-up.
	                _settings.SetSetting("MostRecentInboxTweetId", "0");
	                _settings.SetSetting("MostRecentReplyTweetId", "0");
	                _settings.SetSetting("MostRecentTimelineTweetTimeStamp", string.Empty);
	                _settings.SetSetting("MostRecentInboxTweetTimeStamp", string.Empty);
	                _settings.SetSetting("MostRecentReplyTweetTimeStamp", string.Empty);
					FetchTimeline(true, true);
				}
			}
			catch (Exception ex)
			{
				TinyTwitter.Common.EventLogger.Error(ex);
			}
			finally
			{
				// complete startup when done
				this.Invoke(new CallbackDelegate(OnStartupComplete));
			}
		}

		/// <summary>
		/// Runs on the UI thread through Invoke. It binds the timeline to the list with the
		/// StatusCache size and shows the form. Closing the splash ends the ShowDialog that OnLoad
		/// is waiting in. It then starts the fetch loop and the one-minute wake thread; only
		/// CloseThread stops those.
		/// </summary>
		private void OnStartupComplete()
		{
			try
			{
				if (_workerThread != null)
					_workerThread = null;

				lstTimeline.CacheSize = int.Parse(_settings.GetSetting("StatusCache", "60"));
				lstTimeline.Items = _timeline;

				// change background color
				this.BackColor = Color.FromArgb(99, 146, 206);

				// repaint the list again
				lstTimeline.BackGroundColor = this.BackColor;
				// just make the main form visible
				this.Visible = true;

				// now kill the Splash Screen
				if (this._startupForm != null)
				{
					_startupForm.Close();
					_startupForm = null;
				}

				// update the timestamp for app launch
				SetUpdateLabel();

				// launch the timeline worker thread to fetch new tweets
				Thread friendsThread = new Thread(new ThreadStart(FetchTimelineWorker));
				friendsThread.Start();

				// launch the wake thread 
				Thread wakeUpToTweetThread = new Thread(new ThreadStart(WakeThreadWorker));
				wakeUpToTweetThread.Start();
			}
			catch (Exception ex)
			{
				TinyTwitter.Common.EventLogger.Error(ex);
			}
		}

		/// <summary>
		/// Signals the fetch loop once a minute until the run flag clears. It notices the flag only
		/// when its current sleep ends.
		/// </summary>
		private void WakeThreadWorker()
		{
			while (_runUpdateThread)
			{
				try
				{
					Thread.Sleep(60000);
					_wakeThread.Set();
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// This is a threaded method for running the Followers fetch
		/// </summary>
		private void FetchFriendsWorker()
		{
			// initialize/run the results list update
			string username = _settings.GetSetting("UserName", "<Username>");
            // Fetches the followers list using the usual proxy rules and saves it to its file. Any
            // failure is swallowed.
            string password = _settings.GetSetting("Password", "");
            string useProxy = _settings.GetSetting("UseProxy", "0");
			string proxyIP = string.Empty;
			int proxyPort = -1;

			if (useProxy.CompareTo("1") == 0)
			{
				proxyIP = _settings.GetSetting("ProxyIP", "");
				try
				{
					string proxyPortStr = _settings.GetSetting("ProxyPort", "");
					if (proxyPortStr.Length > 0)
						proxyPort = int.Parse(proxyPortStr);
				}
				catch
				{ }
			}


			// fetch friends
			try
			{
                _followers.Fetch(username, password, proxyIP, proxyPort);
				_followers.Serialize(FileLocations.Followers);
			}
			catch
			{ }
		}

		/// <summary>
		/// This is a threaded method for running the timeline fetch
		/// </summary>
		private void FetchTimelineWorker()
		{
			// initialize/run the results list update
			while (_runUpdateThread)
			{
				// wait for either the user request a refresh or
				// wake up every minute to check our interval update
				_wakeThread.WaitOne();
				
				// Each wake refreshes the label through Invoke, so the "ago" text moves forward
				// every minute even when no fetch happens.
				try
				{
					this.Invoke(new EventHandler(RefreshUI));
				}
				catch
				{ }

				if (_runUpdateThread)
				{
					// do the update if we have hit our marker
					try
					{
						int intervalAsSeconds = 0;
                        // SyncIntervalIndex maps to 240, 900, 1800 or 3600 seconds; any other
                        // value leaves 0, which turns timed fetches off. Example: with 900, a sync
                        // 14 minutes ago waits, and the check one minute later fetches.
                        int syncIntervalIndex = System.Convert.ToInt32(_settings.GetSetting("SyncIntervalIndex", "1"));
                        FrmSettings.syncInterval currentIndex = (FrmSettings.syncInterval)syncIntervalIndex;
						switch (currentIndex)
						{
							case FrmSettings.syncInterval.fourMinutes: // 4 mins
								intervalAsSeconds = 240;
								break;
							case FrmSettings.syncInterval.fifteenMinutes: // 15 mins
								intervalAsSeconds = 900;
								break;
							case FrmSettings.syncInterval.halfHour: // 30 mins
								intervalAsSeconds = 1800;
								break;
							case FrmSettings.syncInterval.hour: // 60 mins
								intervalAsSeconds = 3600;
								break;
						} // end switch

						TimeSpan ticks = DateTime.Now - _lastSync;
						if (intervalAsSeconds != 0 && ticks.TotalSeconds >= intervalAsSeconds)
						{
							FetchTimeline(false, true);
                        }
					}
					catch
					{ }
				} // end runUpdateThread
			} // end while

			// Reached only after the run flag clears; it releases CloseThread.
			_updateThreadDone.Set();
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases the designer components only on an explicit Dispose, then lets the base
			// form clean up.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuUpdate = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuTweet = new System.Windows.Forms.MenuItem();
            this.mnuUser = new System.Windows.Forms.MenuItem();
            this.mnuUserReply = new System.Windows.Forms.MenuItem();
            this.mnuUserDirect = new System.Windows.Forms.MenuItem();
            this.mnuUserTimeline = new System.Windows.Forms.MenuItem();
            this.mnuUnfollow = new System.Windows.Forms.MenuItem();
            this.mnuStatus = new System.Windows.Forms.MenuItem();
            this.mnuLinks = new System.Windows.Forms.MenuItem();
            this.mnuUsers = new System.Windows.Forms.MenuItem();
            this.mnuRetweet = new System.Windows.Forms.MenuItem();
            this.mnuFavorite = new System.Windows.Forms.MenuItem();
            this.mnuDelete = new System.Windows.Forms.MenuItem();
            this.mnuDeleteAll = new System.Windows.Forms.MenuItem();
            this.mnuInbox = new System.Windows.Forms.MenuItem();
            this.mnuLocation = new System.Windows.Forms.MenuItem();
            this.mnuSettings = new System.Windows.Forms.MenuItem();
            this.mnuVersionCheck = new System.Windows.Forms.MenuItem();
            this.mnuAbout = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.mnuDelete1 = new System.Windows.Forms.MenuItem();
            this.lblLastUpdate = new System.Windows.Forms.Label();
            this.lstTimeline = new TinyTwitter.Controls.ItemList();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuUpdate);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuUpdate
            // 
            this.mnuUpdate.Text = "Update";
            this.mnuUpdate.Click += new System.EventHandler(this.mnuUpdate_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuTweet);
            this.mnuMenu.MenuItems.Add(this.mnuUser);
            this.mnuMenu.MenuItems.Add(this.mnuStatus);
            this.mnuMenu.MenuItems.Add(this.mnuDeleteAll);
            this.mnuMenu.MenuItems.Add(this.mnuInbox);
            this.mnuMenu.MenuItems.Add(this.mnuLocation);
            this.mnuMenu.MenuItems.Add(this.mnuSettings);
            this.mnuMenu.MenuItems.Add(this.mnuVersionCheck);
            this.mnuMenu.MenuItems.Add(this.mnuAbout);
            this.mnuMenu.MenuItems.Add(this.mnuExit);
            this.mnuMenu.MenuItems.Add(this.mnuDelete1);
            this.mnuMenu.Text = "Menu";
            this.mnuMenu.Popup += new System.EventHandler(this.mnuMenu_Popup);
            // 
            // mnuTweet
            // 
            this.mnuTweet.Text = "Tweet";
            this.mnuTweet.Click += new System.EventHandler(this.mnuTweet_Click);
            // 
            // mnuUser
            // 
            this.mnuUser.MenuItems.Add(this.mnuUserReply);
            this.mnuUser.MenuItems.Add(this.mnuUserDirect);
            this.mnuUser.MenuItems.Add(this.mnuUserTimeline);
            this.mnuUser.MenuItems.Add(this.mnuUnfollow);
            this.mnuUser.Text = "USER";
            // 
            // mnuUserReply
            // 
            this.mnuUserReply.Text = "Reply";
            this.mnuUserReply.Click += new System.EventHandler(this.mnuUserReply_Click);
            // 
            // mnuUserDirect
            // 
            this.mnuUserDirect.Text = "Direct";
            this.mnuUserDirect.Click += new System.EventHandler(this.mnuUserDirect_Click);
            // 
            // mnuUserTimeline
            // 
            this.mnuUserTimeline.Text = "Timeline";
            this.mnuUserTimeline.Click += new System.EventHandler(this.mnuUserTimeline_Click);
            // 
            // mnuUnfollow
            // 
            this.mnuUnfollow.Text = "Unfollow";
            this.mnuUnfollow.Click += new System.EventHandler(this.mnuUnfollow_Click);
            // 
            // mnuStatus
            // 
            this.mnuStatus.MenuItems.Add(this.mnuLinks);
            this.mnuStatus.MenuItems.Add(this.mnuUsers);
            this.mnuStatus.MenuItems.Add(this.mnuRetweet);
            this.mnuStatus.MenuItems.Add(this.mnuFavorite);
            this.mnuStatus.MenuItems.Add(this.mnuDelete);
            this.mnuStatus.Text = "Status";
            // 
            // mnuLinks
            // 
            this.mnuLinks.Text = "Links";
            // 
            // mnuUsers
            // 
            this.mnuUsers.Text = "Linked Users";
            // 
            // mnuRetweet
            // 
            this.mnuRetweet.Text = "Retweet";
            this.mnuRetweet.Click += new System.EventHandler(this.mnuReTweet_Click);
            // 
            // mnuFavorite
            // 
            this.mnuFavorite.Text = "Favorite";
            this.mnuFavorite.Click += new System.EventHandler(this.mnuFavorite_Click);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Text = "Delete";
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // mnuDeleteAll
            // 
            this.mnuDeleteAll.Text = "Delete All";
            this.mnuDeleteAll.Click += new System.EventHandler(this.mnuDeleteAll_Click);
            // 
            // mnuInbox
            // 
            this.mnuInbox.Text = "Inbox";
            this.mnuInbox.Click += new System.EventHandler(this.mnuInbox_Click);
            // 
            // mnuLocation
            // 
            this.mnuLocation.Text = "Update Location";
            this.mnuLocation.Click += new System.EventHandler(this.mnuLocation_Click);
            // 
            // mnuSettings
            // 
            this.mnuSettings.Text = "Settings";
            this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
            // 
            // mnuVersionCheck
            // 
            this.mnuVersionCheck.Text = "Version Check";
            this.mnuVersionCheck.Click += new System.EventHandler(this.mnuVersionCheck_Click);
            // 
            // mnuAbout
            // 
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // mnuDelete1
            // 
            this.mnuDelete1.Enabled = false;
            this.mnuDelete1.Text = "Delete";
            this.mnuDelete1.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // lblLastUpdate
            // 
            this.lblLastUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLastUpdate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.lblLastUpdate.ForeColor = System.Drawing.Color.White;
            this.lblLastUpdate.Location = new System.Drawing.Point(0, 0);
            this.lblLastUpdate.Name = "lblLastUpdate";
            this.lblLastUpdate.Size = new System.Drawing.Size(176, 16);
            this.lblLastUpdate.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lstTimeline
            // 
            this.lstTimeline.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstTimeline.BackColor = System.Drawing.SystemColors.Control;
            this.lstTimeline.BackGroundColor = System.Drawing.Color.White;
            this.lstTimeline.CacheSize = 0;
            this.lstTimeline.Items = ((TinyTwitter.Data.StatusList)(null));
            this.lstTimeline.Location = new System.Drawing.Point(0, 16);
            this.lstTimeline.Name = "lstTimeline";
            this.lstTimeline.SelectedIndex = -1;
            this.lstTimeline.SelectedItem = ((TinyTwitter.Data.StatusItem)(null));
            this.lstTimeline.Size = new System.Drawing.Size(176, 164);
            this.lstTimeline.TabIndex = 1;
            this.lstTimeline.Text = "itemList1";
            this.lstTimeline.SelectedIndexChanged += new TinyTwitter.Controls.ItemList.SelectedIndexChangedEventHandler(this.lstTimeline_SelectedIndexChanged);
            this.lstTimeline.UrlSelection += new TinyTwitter.Controls.ItemList.UrlSelectionEventHandler(this.lstTimeline_UrlSelection);
            this.lstTimeline.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstTimeline_KeyDown);
            // 
            // FrmHome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Yellow;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lstTimeline);
            this.Controls.Add(this.lblLastUpdate);
            this.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "FrmHome";
            this.Text = "Tiny Twitter";
            this.Deactivate += new System.EventHandler(this.FrmHome_Deactivate);
            this.Resize += new System.EventHandler(this.FrmHome_Resize);
            this.Activated += new System.EventHandler(this.FrmHome_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmHome_Closing);
            this.GotFocus += new System.EventHandler(this.FrmHome_GotFocus);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
