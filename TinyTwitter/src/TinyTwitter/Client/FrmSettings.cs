/*
 * Copies each stored setting into its control when the form opens, falling back to a default where
 * none is stored. Done validates the tweet count before storing anything, writes every value back
 * and saves the file once. Yes/no settings are kept as "1" or "0", and the update interval as the
 * position of the chosen box entry. Account opens the login form on the same settings, and every
 * close shows parentForm again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TinyTwitter.Common;

namespace TinyTwitter.Client
{
    /// <summary>
    /// Edits the settings no other screen sets. Done stores them all and writes the settings
    /// file; Cancel leaves them as they were.
    /// </summary>
    public class FrmSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// The order of the entries in the interval box; SyncIntervalIndex stores the position.
        /// </summary>
        public enum syncInterval
        {
            /// <summary>
            /// Each value's number is its position in cboSyncInterval: fourMinutes is 0, which is
            /// "4 minutes". Reordering either the enum or the box items changes what stored indexes
            /// mean.
            /// </summary>
            fourMinutes,
            fifteenMinutes,
            halfHour,
            hour
        }

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem mnuDone;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuAccount;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.CheckBox chkUseProxy;
        private System.Windows.Forms.Label lblProxyIP;
        private System.Windows.Forms.TextBox txtProxyIP;
        private System.Windows.Forms.Label lblProxyPort;
        private System.Windows.Forms.TextBox txtProxyPort;
        private System.Windows.Forms.Label lblSyncInterval;
        private System.Windows.Forms.ComboBox cboSyncInterval;
        private System.Windows.Forms.Label lblStatusCache;
        private System.Windows.Forms.TextBox txtStatusCache;
        private System.Windows.Forms.CheckBox chkFetchProfileImages;
        private System.Windows.Forms.CheckBox chkShowToast;
        private System.Windows.Forms.CheckBox chkShowToastDirectReply;
        private System.Windows.Forms.CheckBox chkDirectPlaySound;
        private System.Windows.Forms.CheckBox chkCloseUpdateWindowAfterTweet;
        private System.Windows.Forms.CheckBox chkUseSkweezer;
        private System.Windows.Forms.Label lblSMSCode;
        private System.Windows.Forms.TextBox txtSMSCode;

        /// <summary>
        /// Changes saved through Account are written by FrmLogin itself, so cancelling this form
        /// does not undo them.
        /// </summary>
        private Settings settings;
        private Form parentForm;

        /// <summary>
        /// Each control shows the stored value, or the default its readers use.
        /// </summary>
        public FrmSettings(Settings settings, Form parentForm)
        {
            InitializeComponent();

            this.settings = settings;
            this.parentForm = parentForm;

            // Only the exact string "1" checks a box; any other stored value leaves it unchecked.
            chkUseProxy.Checked = settings.GetSetting("UseProxy", "0") == "1";
            txtProxyIP.Text = settings.GetSetting("ProxyIP", "");
            txtProxyPort.Text = settings.GetSetting("ProxyPort", "");
            // The default "1" selects the second entry, "15 minutes", which is fifteenMinutes.
            cboSyncInterval.SelectedIndex = int.Parse(settings.GetSetting("SyncIntervalIndex", "1"));
            // The default of 60 is shown as text; mnuDone_Click checks it again as a number before
            // storing it.
            txtStatusCache.Text = settings.GetSetting("StatusCache", "60");
            chkFetchProfileImages.Checked = settings.GetSetting("FetchProfileImages", "1") == "1";
            chkShowToast.Checked = settings.GetSetting("ShowToast", "1") == "1";
            chkShowToastDirectReply.Checked = settings.GetSetting("ShowToastDirectReply", "0") == "1";
            chkDirectPlaySound.Checked = settings.GetSetting("DirectPlaySound", "1") == "1";
            chkCloseUpdateWindowAfterTweet.Checked = settings.GetSetting("CloseUpdateWindowAfterTweet", "0") == "1";
            chkUseSkweezer.Checked = settings.GetSetting("UseSkweezer", "0") == "1";
            txtSMSCode.Text = settings.GetSetting("SMSCode", "40404");
        }

        private void mnuDone_Click(object sender, EventArgs e)
        {
            // The home screen int.Parses StatusCache, so only a number is taken.
            int statusCache;
            // Validation comes before any SetSetting, so a rejected entry leaves every setting
            // untouched. " 80 " is accepted as 80, while "abc" shows the message and keeps the
            // form open.
            if (!int.TryParse(txtStatusCache.Text.Trim(), out statusCache))
            {
                MessageBox.Show("Tweets to keep must be a number.", "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            settings.SetSetting("UseProxy", chkUseProxy.Checked ? "1" : "0");
            settings.SetSetting("ProxyIP", txtProxyIP.Text.Trim());
            settings.SetSetting("ProxyPort", txtProxyPort.Text.Trim());
            // The box is a DropDownList set in the constructor, so SelectedIndex is one of the
            // four listed positions.
            settings.SetSetting("SyncIntervalIndex", cboSyncInterval.SelectedIndex.ToString());
            // Storing the parsed number normalizes the text; for example "080" is saved as "80".
            settings.SetSetting("StatusCache", statusCache.ToString());
            settings.SetSetting("FetchProfileImages", chkFetchProfileImages.Checked ? "1" : "0");
            settings.SetSetting("ShowToast", chkShowToast.Checked ? "1" : "0");
            settings.SetSetting("ShowToastDirectReply", chkShowToastDirectReply.Checked ? "1" : "0");
            settings.SetSetting("DirectPlaySound", chkDirectPlaySound.Checked ? "1" : "0");
            settings.SetSetting("CloseUpdateWindowAfterTweet", chkCloseUpdateWindowAfterTweet.Checked ? "1" : "0");
            settings.SetSetting("UseSkweezer", chkUseSkweezer.Checked ? "1" : "0");
            // The SMS code is only trimmed, not checked, so any text is stored.
            settings.SetSetting("SMSCode", txtSMSCode.Text.Trim());
            // Every value is set before this single write, so the file gets them all in one save.
            settings.UpdateFile();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The sign-in in its second mode, on the same settings, so a wrong user name or password
        /// can be corrected; the next update signs in with what was entered.
        /// </summary>
        private void mnuAccount_Click(object sender, EventArgs e)
        {
            // The login form opens with its left key reading "Done". Its result is not checked
            // here, because it saves the account values itself.
            FrmLogin login = new FrmLogin(ref settings, false);
            login.ShowDialog();
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            // Values typed on this form are dropped; the settings keep what they held when the
            // form opened, apart from any Account change.
            DialogResult = DialogResult.Cancel;
        }

        private void FrmSettings_Closing(object sender, CancelEventArgs e)
        {
            // Closing runs for Done, Cancel and any other close, so the parent screen always
            // returns.
            parentForm.Show();
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuDone = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuAccount = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.chkUseProxy = new System.Windows.Forms.CheckBox();
            this.lblProxyIP = new System.Windows.Forms.Label();
            this.txtProxyIP = new System.Windows.Forms.TextBox();
            this.lblProxyPort = new System.Windows.Forms.Label();
            this.txtProxyPort = new System.Windows.Forms.TextBox();
            this.lblSyncInterval = new System.Windows.Forms.Label();
            this.cboSyncInterval = new System.Windows.Forms.ComboBox();
            this.lblStatusCache = new System.Windows.Forms.Label();
            this.txtStatusCache = new System.Windows.Forms.TextBox();
            this.chkFetchProfileImages = new System.Windows.Forms.CheckBox();
            this.chkShowToast = new System.Windows.Forms.CheckBox();
            this.chkShowToastDirectReply = new System.Windows.Forms.CheckBox();
            this.chkDirectPlaySound = new System.Windows.Forms.CheckBox();
            this.chkCloseUpdateWindowAfterTweet = new System.Windows.Forms.CheckBox();
            this.chkUseSkweezer = new System.Windows.Forms.CheckBox();
            this.lblSMSCode = new System.Windows.Forms.Label();
            this.txtSMSCode = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuDone);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuDone
            // 
            this.mnuDone.Text = "Done";
            this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuAccount);
            this.mnuMenu.MenuItems.Add(this.mnuCancel);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuAccount
            // 
            this.mnuAccount.Text = "Account...";
            this.mnuAccount.Click += new System.EventHandler(this.mnuAccount_Click);
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // chkUseProxy
            // 
            this.chkUseProxy.ForeColor = System.Drawing.Color.White;
            this.chkUseProxy.Location = new System.Drawing.Point(4, 4);
            this.chkUseProxy.Name = "chkUseProxy";
            this.chkUseProxy.Size = new System.Drawing.Size(152, 20);
            this.chkUseProxy.TabIndex = 0;
            this.chkUseProxy.Text = "Use a proxy";
            // 
            // lblProxyIP
            // 
            this.lblProxyIP.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblProxyIP.ForeColor = System.Drawing.Color.White;
            this.lblProxyIP.Location = new System.Drawing.Point(4, 26);
            this.lblProxyIP.Name = "lblProxyIP";
            this.lblProxyIP.Size = new System.Drawing.Size(152, 16);
            this.lblProxyIP.Text = "Proxy address:";
            // 
            // txtProxyIP
            // 
            this.txtProxyIP.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.txtProxyIP.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(62)))), ((int)(((byte)(62)))));
            this.txtProxyIP.Location = new System.Drawing.Point(4, 42);
            this.txtProxyIP.Name = "txtProxyIP";
            this.txtProxyIP.Size = new System.Drawing.Size(152, 21);
            this.txtProxyIP.TabIndex = 1;
            // 
            // lblProxyPort
            // 
            this.lblProxyPort.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblProxyPort.ForeColor = System.Drawing.Color.White;
            this.lblProxyPort.Location = new System.Drawing.Point(4, 66);
            this.lblProxyPort.Name = "lblProxyPort";
            this.lblProxyPort.Size = new System.Drawing.Size(152, 16);
            this.lblProxyPort.Text = "Proxy port:";
            // 
            // txtProxyPort
            // 
            this.txtProxyPort.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.txtProxyPort.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(62)))), ((int)(((byte)(62)))));
            this.txtProxyPort.Location = new System.Drawing.Point(4, 82);
            this.txtProxyPort.Name = "txtProxyPort";
            this.txtProxyPort.Size = new System.Drawing.Size(152, 21);
            this.txtProxyPort.TabIndex = 2;
            // 
            // lblSyncInterval
            // 
            this.lblSyncInterval.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblSyncInterval.ForeColor = System.Drawing.Color.White;
            this.lblSyncInterval.Location = new System.Drawing.Point(4, 106);
            this.lblSyncInterval.Name = "lblSyncInterval";
            this.lblSyncInterval.Size = new System.Drawing.Size(152, 16);
            this.lblSyncInterval.Text = "Update every:";
            // 
            // cboSyncInterval
            // 
            this.cboSyncInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSyncInterval.Items.Add("4 minutes");
            this.cboSyncInterval.Items.Add("15 minutes");
            this.cboSyncInterval.Items.Add("30 minutes");
            this.cboSyncInterval.Items.Add("1 hour");
            this.cboSyncInterval.Location = new System.Drawing.Point(4, 122);
            this.cboSyncInterval.Name = "cboSyncInterval";
            this.cboSyncInterval.Size = new System.Drawing.Size(152, 22);
            this.cboSyncInterval.TabIndex = 3;
            // 
            // lblStatusCache
            // 
            this.lblStatusCache.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblStatusCache.ForeColor = System.Drawing.Color.White;
            this.lblStatusCache.Location = new System.Drawing.Point(4, 146);
            this.lblStatusCache.Name = "lblStatusCache";
            this.lblStatusCache.Size = new System.Drawing.Size(152, 16);
            this.lblStatusCache.Text = "Tweets to keep:";
            // 
            // txtStatusCache
            // 
            this.txtStatusCache.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.txtStatusCache.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(62)))), ((int)(((byte)(62)))));
            this.txtStatusCache.Location = new System.Drawing.Point(4, 162);
            this.txtStatusCache.Name = "txtStatusCache";
            this.txtStatusCache.Size = new System.Drawing.Size(152, 21);
            this.txtStatusCache.TabIndex = 4;
            // 
            // chkFetchProfileImages
            // 
            this.chkFetchProfileImages.ForeColor = System.Drawing.Color.White;
            this.chkFetchProfileImages.Location = new System.Drawing.Point(4, 186);
            this.chkFetchProfileImages.Name = "chkFetchProfileImages";
            this.chkFetchProfileImages.Size = new System.Drawing.Size(152, 20);
            this.chkFetchProfileImages.TabIndex = 5;
            this.chkFetchProfileImages.Text = "Fetch profile pictures";
            // 
            // chkShowToast
            // 
            this.chkShowToast.ForeColor = System.Drawing.Color.White;
            this.chkShowToast.Location = new System.Drawing.Point(4, 208);
            this.chkShowToast.Name = "chkShowToast";
            this.chkShowToast.Size = new System.Drawing.Size(152, 20);
            this.chkShowToast.TabIndex = 6;
            this.chkShowToast.Text = "Notify of new tweets";
            // 
            // chkShowToastDirectReply
            // 
            this.chkShowToastDirectReply.ForeColor = System.Drawing.Color.White;
            this.chkShowToastDirectReply.Location = new System.Drawing.Point(4, 230);
            this.chkShowToastDirectReply.Name = "chkShowToastDirectReply";
            this.chkShowToastDirectReply.Size = new System.Drawing.Size(152, 20);
            this.chkShowToastDirectReply.TabIndex = 7;
            this.chkShowToastDirectReply.Text = "Or just replies/direct";
            // 
            // chkDirectPlaySound
            // 
            this.chkDirectPlaySound.ForeColor = System.Drawing.Color.White;
            this.chkDirectPlaySound.Location = new System.Drawing.Point(4, 252);
            this.chkDirectPlaySound.Name = "chkDirectPlaySound";
            this.chkDirectPlaySound.Size = new System.Drawing.Size(152, 20);
            this.chkDirectPlaySound.TabIndex = 8;
            this.chkDirectPlaySound.Text = "Sound on direct tweets";
            // 
            // chkCloseUpdateWindowAfterTweet
            // 
            this.chkCloseUpdateWindowAfterTweet.ForeColor = System.Drawing.Color.White;
            this.chkCloseUpdateWindowAfterTweet.Location = new System.Drawing.Point(4, 274);
            this.chkCloseUpdateWindowAfterTweet.Name = "chkCloseUpdateWindowAfterTweet";
            this.chkCloseUpdateWindowAfterTweet.Size = new System.Drawing.Size(152, 20);
            this.chkCloseUpdateWindowAfterTweet.TabIndex = 9;
            this.chkCloseUpdateWindowAfterTweet.Text = "Close after tweeting";
            // 
            // chkUseSkweezer
            // 
            this.chkUseSkweezer.ForeColor = System.Drawing.Color.White;
            this.chkUseSkweezer.Location = new System.Drawing.Point(4, 296);
            this.chkUseSkweezer.Name = "chkUseSkweezer";
            this.chkUseSkweezer.Size = new System.Drawing.Size(152, 20);
            this.chkUseSkweezer.TabIndex = 10;
            this.chkUseSkweezer.Text = "Links via Skweezer";
            // 
            // lblSMSCode
            // 
            this.lblSMSCode.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblSMSCode.ForeColor = System.Drawing.Color.White;
            this.lblSMSCode.Location = new System.Drawing.Point(4, 318);
            this.lblSMSCode.Name = "lblSMSCode";
            this.lblSMSCode.Size = new System.Drawing.Size(152, 16);
            this.lblSMSCode.Text = "SMS short code:";
            // 
            // txtSMSCode
            // 
            this.txtSMSCode.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.txtSMSCode.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(62)))), ((int)(((byte)(62)))));
            this.txtSMSCode.Location = new System.Drawing.Point(4, 334);
            this.txtSMSCode.Name = "txtSMSCode";
            this.txtSMSCode.Size = new System.Drawing.Size(152, 21);
            this.txtSMSCode.TabIndex = 11;
            // 
            // FrmSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.txtSMSCode);
            this.Controls.Add(this.lblSMSCode);
            this.Controls.Add(this.chkUseSkweezer);
            this.Controls.Add(this.chkCloseUpdateWindowAfterTweet);
            this.Controls.Add(this.chkDirectPlaySound);
            this.Controls.Add(this.chkShowToastDirectReply);
            this.Controls.Add(this.chkShowToast);
            this.Controls.Add(this.chkFetchProfileImages);
            this.Controls.Add(this.txtStatusCache);
            this.Controls.Add(this.lblStatusCache);
            this.Controls.Add(this.cboSyncInterval);
            this.Controls.Add(this.lblSyncInterval);
            this.Controls.Add(this.txtProxyPort);
            this.Controls.Add(this.lblProxyPort);
            this.Controls.Add(this.txtProxyIP);
            this.Controls.Add(this.lblProxyIP);
            this.Controls.Add(this.chkUseProxy);
            this.Menu = this.mainMenu;
            this.Name = "FrmSettings";
            this.Text = "Tiny Twitter";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmSettings_Closing);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
