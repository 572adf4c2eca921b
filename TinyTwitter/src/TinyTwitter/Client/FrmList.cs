/*
 * Shows a list of statuses in an ItemList, either the user's inbox (replies plus inbox updates) or
 * one user's timeline, chosen by the UPDATE_TYPE passed to the constructor. On load it either
 * fetches from the network through StatusList or displays the list it was given, and the Update
 * menu fetches again. An inbox fetch reads the last-seen ids and timestamps from the home form's
 * settings, passes them by ref to StatusList, then saves them back and serializes the list to the
 * inbox file. The form subscribes to the home form's NewDirectMessage event in its constructor and
 * unsubscribes when closing, at which point it shows the home form again. RefreshUI and both
 * delete actions lock on the form instance.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.WindowsCE.Forms;
using System.IO;
using System.ComponentModel;

using TinyTwitter.Common;
using TinyTwitter.Data;
using TinyTwitter.Controls;
using OpenNETCF.Media;


namespace TinyTwitter.Client
{
    public class FrmList : Form
    {   
        /// <summary>
        /// When true, the Popup handler enables the Follow menu item; it is fixed at construction.
        /// </summary>
        private bool _canFollow = false;   
        /// <summary>
        /// Selects the fetch path in Fetch, whether the delete items are enabled, and whether
        /// NewDirectMessage refreshes this view.
        /// </summary>
        public UPDATE_TYPE type;
        private string _screenName = string.Empty;
        /// <summary>
        /// May be null until Fetch creates it; RefreshUI hands this same object to the list
        /// control, and the delete actions and Fetch change it.
        /// </summary>
        private StatusList _list = null;
        private FrmHome _frmHome;
        /// <summary>
        /// At most one update form is kept; ShowUpdateForm disposes the previous one before
        /// creating another, and Closing disposes the last.
        /// </summary>
        private FrmUpdate frmUpdate;
        private FollowersList followers;

        private bool _firstTime = true;

        private IContainer components = null;
        private MainMenu mainMenu;
        private MenuItem mnuUpdate;
        private MenuItem mnuMenu;
        private MenuItem mnuReply;
        private MenuItem mnuDone;
        private MenuItem mnuDirectMessage;
        private MenuItem mnuDelete;
        private MenuItem mnuDeleteAll;
        private ItemList lstList;
        private MenuItem mnuFollow;

        public enum UPDATE_TYPE
        {
            inbox,
            userTimeline
        }

        /// <summary>
        /// The event subscription is made before InitializeComponent, so it exists even if control
        /// setup later throws.
        /// </summary>
        public FrmList(FrmHome frmHome, UPDATE_TYPE type, string screenName, StatusList list,FollowersList followers, bool canFollow)
        {
            _frmHome = frmHome;
            // Closing removes this handler; without that, the home form would keep this form alive
            // and keep calling into it after it closes.
            _frmHome.NewDirectMessage += new FrmHome.NewDirectMessageEvent(frmHome_NewDirectMessage);

            this.type = type;
            this._screenName = screenName;
            this._list = list;
            this.followers = followers;
            this._canFollow = canFollow;


            InitializeComponent();
            this.BackColor = Color.FromArgb(99, 146, 206);
            this.lstList.BackGroundColor = this.BackColor; 
            // int.Parse throws on a non-numeric StatusCache setting, which would fail
            // construction; when the setting is missing, 60 is used.
            this.lstList.CacheSize = int.Parse(_frmHome.MySettings.GetSetting("StatusCache", "60")); 
        }

        /// <summary>
        /// Only inbox views react. When threaded is true the event was raised off the UI thread, so
        /// the refresh is queued with BeginInvoke through the EventHandler overload of RefreshUI.
        /// Errors are swallowed.
        /// </summary>
        void frmHome_NewDirectMessage(bool threaded)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                if (type == UPDATE_TYPE.inbox)
                {
                    if (threaded)
                        BeginInvoke(new EventHandler(RefreshUI));
                    else
                        RefreshUI();
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void FrmList_Activated(object sender, EventArgs e)
        {
            lstList.Focus();
        }

        /// <summary>
        /// A null or empty list triggers a network fetch, and fetch errors are only logged, so the
        /// form still opens with whatever the control shows. Otherwise the supplied list is
        /// displayed as is.
        /// </summary>
        private void FrmList_Load(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                if (_list == null || _list.Count == 0)
                {
                    try
                    {
                        Fetch(); 
                    }
                    catch (Exception ex)
                    {
                        EventLogger.Error(ex); 
                    }
                }
                else
                {
                    RefreshUI(); 
                }
            }
            catch (Exception ex)
            {
                // Setting Cancel on a form shown modally closes it.
                this.DialogResult = DialogResult.Cancel;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Restores the home form, detaches the direct-message handler and disposes any update form
        /// that is still held.
        /// </summary>
        private void FrmList_Closing(object sender, CancelEventArgs e)
        {
            _frmHome.Show();             
            _frmHome.NewDirectMessage -= new FrmHome.NewDirectMessageEvent(frmHome_NewDirectMessage);
            if (frmUpdate != null)
                frmUpdate.Dispose();
        }

        private void FrmList_Deactivate(object sender, EventArgs e)
        {
        }
 
        /// <summary>
        /// Delete and Delete All are available only in the inbox view, and Follow only when the
        /// constructor allowed it.
        /// </summary>
        private void mnuMenu_Popup(object sender, EventArgs e)
        {
            mnuDelete.Enabled = true;
            mnuDeleteAll.Enabled = true;
            if (type == UPDATE_TYPE.userTimeline)
            {
                mnuDelete.Enabled = false;
                mnuDeleteAll.Enabled = false;
            }

            mnuFollow.Enabled = false;
            if (_canFollow)
                mnuFollow.Enabled = true;
        }
 
        /// <summary>
        /// The cursor is reset and pending messages are processed before either message box, so the
        /// wait cursor is cleared before the modal box appears. Errors from Follow are reported
        /// with their message rather than logged.
        /// </summary>
        private void mnuFollow_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                Follow(); 

                Cursor.Current = Cursors.Default;
                Application.DoEvents();  

                string message = "You are now following " + _screenName;

                
                MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                Application.DoEvents();

                string message = "An error occured trying to follow " + _screenName + ": " +  ex.Message;

                MessageBox.Show(message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Fetch errors are logged only; the list keeps its previous contents.
        /// </summary>
        private void mnuUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                Fetch(); 
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                Application.DoEvents();

                EventLogger.Error(ex); 
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Prefills a direct message to the selected author. For example, an item with ScreenName
        /// "alice" gives "d alice ". With no selection the update form opens empty.
        /// </summary>
        private void mnuDirectMessage_Click(object sender, EventArgs e)
        {
            string options = "";
            StatusItem item = lstList.SelectedItem;
            if (item != null)
                options = string.Format("d {0} ", item.ScreenName);

            ShowUpdateForm(options);  
        }

        private void mnuReply_Click(object sender, EventArgs e)
        {
            string options = "";
            StatusItem item = lstList.SelectedItem;
            if (item != null)
                options = string.Format("@{0} ", item.ScreenName);

            ShowUpdateForm(options);       
        }

        /// <summary>
        /// Removes the selected row and rewrites the inbox file from _list. A SelectedIndex of -1,
        /// meaning nothing selected, does nothing. The menu item is enabled only in the inbox view.
        /// </summary>
        private void mnuDelete_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // Uses the same lock as RefreshUI and Delete All.
                lock (this)
                {
                   int currentIndex = lstList.SelectedIndex;
                   if (currentIndex >= 0)
                   {
                       lstList.Delete(currentIndex);
                       _list.Serialize(TinyTwitter.Common.Lookup.FileLocations.Inbox);
                   }
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Could not delete this message: " + ex.Message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Clears the in-memory list, removes the inbox file and redraws. File.Delete does not
        /// throw when the file is already missing.
        /// </summary>
        private void mnuDeleteAll_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                lock (this)
                {
                    _list.Clear();

                    File.Delete(TinyTwitter.Common.Lookup.FileLocations.Inbox);

                    RefreshUI();
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Could not delete the inbox: " + ex.Message, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void mnuDone_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal form, which raises Closing.
            DialogResult = DialogResult.OK; 
        }

        /// <summary>
        /// Creates a fresh update form each time and passes options through as prefilled text when
        /// it is non-empty. ShowDialog blocks until that form closes, and focus then returns to the
        /// list. Errors are logged, not shown.
        /// </summary>
        private void ShowUpdateForm(string options)
        {
            try
            {
                if (frmUpdate != null)
                {
                    frmUpdate.Dispose();
                    frmUpdate = null;
                }

                frmUpdate = new FrmUpdate(this, _frmHome.MySettings, followers, string.Empty);
                if (options != null && options.Length > 0)
                    frmUpdate.Options = options;

                frmUpdate.ShowDialog();

                lstList.Focus(); 
            }
            catch (Exception ex)
            {
                EventLogger.Error(ex); 
            }
        }

        /// <summary>
        /// Creates the list on first use with the followers and the control's cache size. The proxy
        /// is used only when UseProxy is exactly "1"; otherwise proxyIP stays empty and proxyPort
        /// stays -1. An empty or unparsable port also leaves -1. Exceptions propagate to the
        /// caller, which logs them.
        /// </summary>
        private void Fetch()
        {
            if (_list == null)
                _list = new StatusList(ref followers, lstList.CacheSize);
            string userName = _frmHome.MySettings.GetSetting("UserName", "<Username>");            
            string password = _frmHome.MySettings.GetSetting("Password", "");            
            string useProxy = _frmHome.MySettings.GetSetting("UseProxy", "0");

            string proxyIP = string.Empty;
            int proxyPort = -1;

            if (useProxy.CompareTo("1") == 0)
            {
                proxyIP = _frmHome.MySettings.GetSetting("ProxyIP", "");
                try
                {
                    string portValue = _frmHome.MySettings.GetSetting("ProxyPort", "");
                    if (portValue.Length > 0)
                        proxyPort = int.Parse(portValue);
                }
                catch { }
            }

            // ulong.Parse throws on a corrupt id setting. Replies are updated before the inbox,
            // and the ids and timestamps passed by ref come back updated so they can be saved
            // below.
            if (type == UPDATE_TYPE.inbox)
            {
                ulong mostRecentInboxTweetId = ulong.Parse(_frmHome.MySettings.GetSetting("MostRecentInboxTweetId", "0"));
                ulong mostRecentReplyTweetId = ulong.Parse(_frmHome.MySettings.GetSetting("MostRecentReplyTweetId", "0"));
                string mostRecentInboxTweetTimeStamp = _frmHome.MySettings.GetSetting("MostRecentInboxTweetTimeStamp", string.Empty);
                string mostRecentReplyTweetTimeStamp = _frmHome.MySettings.GetSetting("MostRecentReplyTweetTimeStamp", string.Empty);

                _list.UpdateReplies(userName, password, proxyIP, proxyPort, ref mostRecentReplyTweetId, ref mostRecentReplyTweetTimeStamp);

                if (_list.UpdateInbox(userName, password, proxyIP, proxyPort, ref mostRecentInboxTweetId, ref mostRecentInboxTweetTimeStamp) > 0)
                {
                    // The sound plays only when UpdateInbox reports more than zero items and the
                    // setting is exactly 1. A missing setting counts as 1.
                    int playSound = System.Convert.ToInt32(_frmHome.MySettings.GetSetting("DirectPlaySound", "1"));
                    if (playSound == 1)
                    {
                        SoundPlayer player = new SoundPlayer();
                        player.SoundLocation = @"\Windows\Default.wav";
                        player.Play();
                    }

                }
                // The list is serialized and the markers are saved even when no new items arrived;
                // UpdateFile writes the settings to storage.
                _list.Serialize(TinyTwitter.Common.Lookup.FileLocations.Inbox);

                _frmHome.MySettings.SetSetting("MostRecentInboxTweetId", mostRecentInboxTweetId.ToString());
                _frmHome.MySettings.SetSetting("MostRecentReplyTweetId", mostRecentReplyTweetId.ToString());
                _frmHome.MySettings.SetSetting("MostRecentInboxTweetTimeStamp", mostRecentInboxTweetTimeStamp);
                _frmHome.MySettings.SetSetting("MostRecentReplyTweetTimeStamp", mostRecentReplyTweetTimeStamp);
                _frmHome.MySettings.UpdateFile(); 
            }
            else
                _list.UpdateUserTimeline(userName, password, _screenName, proxyIP, proxyPort);
 
            // Redraws in both cases. Fetch is called on the UI thread from Load and Update, so no
            // marshalling is needed.
            RefreshUI();            
        }

        /// <summary>
        /// Builds the proxy settings the same way as Fetch. Any exception from TwitterAPI.Follow
        /// reaches mnuFollow_Click, which shows it.
        /// </summary>
        private void Follow()
        {
            string useProxy = _frmHome.MySettings.GetSetting("UseProxy", "0");

            string proxyIP = string.Empty;
            int proxyPort = -1;

            if (useProxy.CompareTo("1") == 0)
            {
                proxyIP = _frmHome.MySettings.GetSetting("ProxyIP", "");
                try
                {
                    string portValue = _frmHome.MySettings.GetSetting("ProxyPort", "");
                    if (portValue.Length > 0)
                        proxyPort = int.Parse(portValue);
                }
                catch { }
            } 

            string userName = _frmHome.MySettings.GetSetting("UserName", "<Username>");            
            string password = _frmHome.MySettings.GetSetting("Password", ""); 

            TwitterAPI.Follow(userName, password, proxyIP, proxyPort, _screenName);
        }

        /// <summary>
        /// Matches the EventHandler signature so BeginInvoke can queue it from the new-message
        /// handler; any error is ignored.
        /// </summary>
        public void RefreshUI(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                RefreshUI(); 
            }
            catch { }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Hands the current list to the control and invalidates it to force a repaint. Holding the
        /// lock keeps this from interleaving with the delete actions.
        /// </summary>
        public void RefreshUI()
        {
            lock (this)
            {
                lstList.Items = _list;
                lstList.Invalidate(); 
            }
        }

        /// <summary>
        /// components is never assigned and stays null, so only the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds two top-level menus: Update, and Menu with its submenu. The list fills the form;
        /// its white background is replaced in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuUpdate = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuReply = new System.Windows.Forms.MenuItem();
            this.mnuDirectMessage = new System.Windows.Forms.MenuItem();
            this.mnuDelete = new System.Windows.Forms.MenuItem();
            this.mnuDeleteAll = new System.Windows.Forms.MenuItem();
            this.mnuFollow = new System.Windows.Forms.MenuItem();
            this.mnuDone = new System.Windows.Forms.MenuItem();
            this.lstList = new TinyTwitter.Controls.ItemList();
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
            this.mnuMenu.MenuItems.Add(this.mnuReply);
            this.mnuMenu.MenuItems.Add(this.mnuDirectMessage);
            this.mnuMenu.MenuItems.Add(this.mnuDelete);
            this.mnuMenu.MenuItems.Add(this.mnuDeleteAll);
            this.mnuMenu.MenuItems.Add(this.mnuFollow);
            this.mnuMenu.MenuItems.Add(this.mnuDone);
            this.mnuMenu.Text = "Menu";
            this.mnuMenu.Popup += new System.EventHandler(this.mnuMenu_Popup);
            // 
            // mnuReply
            // 
            this.mnuReply.Text = "Reply";
            this.mnuReply.Click += new System.EventHandler(this.mnuReply_Click);
            // 
            // mnuDirectMessage
            // 
            this.mnuDirectMessage.Text = "Direct Message";
            this.mnuDirectMessage.Click += new System.EventHandler(this.mnuDirectMessage_Click);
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
            // mnuFollow
            // 
            this.mnuFollow.Text = "Follow";
            this.mnuFollow.Click += new System.EventHandler(this.mnuFollow_Click);
            // 
            // mnuDone
            // 
            this.mnuDone.Text = "Done";
            this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
            // 
            // lstList
            // 
            this.lstList.BackColor = System.Drawing.SystemColors.Control;
            this.lstList.BackGroundColor = System.Drawing.Color.White;
            this.lstList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstList.Location = new System.Drawing.Point(0, 0);
            this.lstList.Name = "lstList";
            this.lstList.SelectedIndex = -1;
            this.lstList.SelectedItem = null;
            this.lstList.Size = new System.Drawing.Size(176, 180);
            this.lstList.TabIndex = 0;
            this.lstList.Text = "itemList1";
            // 
            // FrmList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lstList);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "FrmList";
            this.Text = "Tiny Twitter";
            this.Deactivate += new System.EventHandler(this.FrmList_Deactivate);
            this.Activated += new System.EventHandler(this.FrmList_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmList_Closing);
            this.Load += new System.EventHandler(this.FrmList_Load);
            this.ResumeLayout(false);

        }
    }
}
