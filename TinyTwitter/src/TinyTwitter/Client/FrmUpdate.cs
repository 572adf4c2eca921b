/*
 * Composes and sends a status update of up to 140 characters, made of an optional prefix held in
 * Options, the typed text and an optional attached picture. The constructor seeds the text box,
 * and Load then applies the prefix to the header caption, the remaining-character count and the
 * text box limit, and lays out the attachment row. Send uploads the picture first, fits the
 * returned link into the message, posts the update, then clears the text and the attachment. The
 * SMS item sends the same prefixed text to a short code instead. On closing, the parent form is
 * shown again, after a prompt if typed text remains. Options and imageFileInfo are shared by these
 * handlers, and HandleOptions and RefreshUI bring the screen in line with them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using TinyTwitter.Data;
using TalmeLio.TinyTwitter.Utils;

using TinyTwitter.Common;

namespace TinyTwitter.Client
{
    public class FrmUpdate : System.Windows.Forms.Form
    {
        /// <summary>
        /// The limit covers the prefix and the text together. The designer first sets
        /// txtInput.MaxLength to this value, and HandleOptions then lowers it by the prefix length.
        /// </summary>
        private const int MESSAGE_MAX_LENGTH = 140;

        #region Private Members

        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;

        /// <summary>
        /// Handed on to the Find Friend dialog and not read anywhere else in this form.
        /// </summary>
        private FollowersList followers = null;

        //Used to know where we came from
        private Form parentForm = null;
        private bool okayToClose = false;

        /// <summary>
        /// The attached picture, or null when there is none. Its presence sets the menu label,
        /// whether the name row is shown, and whether Send uploads anything.
        /// </summary>
        private FileInfo imageFileInfo;

        #endregion Private Members

        public Common.Settings MySettings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Replaced by the constructor's argument. It supplies the login, proxy, SMS and
        /// close-after-send settings, and MySettings passes it to the image viewer.
        /// </summary>
        private Settings settings = new Settings();
        private string options = string.Empty;

        /// <summary>
        /// seed must not be null, because its Length is read before anything checks it.
        /// </summary>
        public FrmUpdate(Form parentForm, Settings settings, FollowersList followers, string seed)
        {
            InitializeComponent();

            // Save our reference
            this.parentForm = parentForm;
            this.settings = settings;
            this.followers = followers;

            // A long seed is cut to 137 characters plus "...", exactly 140. A 200-character seed
            // becomes 137 + 3.
            if (seed.Length > MESSAGE_MAX_LENGTH)
            {
                seed = seed.Substring(0, 137) + "...";
            }

            // Pre-populate any input passed to us
            txtInput.Text = seed;

            try
            {
                // If this throws, inputPanel stays null and construction continues.
                inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            }
            catch
            {

            }
        }

        /// <summary>
        /// HandleOptions applies this value at Load, so a caller must set it before the form is
        /// shown. Send and SMS also put it in front of the trimmed text.
        /// </summary>
        public string Options
        {
            get { return options; }
            // Null is stored as empty, so the Length arithmetic elsewhere never sees null.
            set { options = value == null ? string.Empty : value; }
        }

        public FileInfo ImageFileInfo
        {
            get { return imageFileInfo; }
            set { imageFileInfo = value; }
        }

        /// <summary>
        /// Only the "@" and "d " prefixes get their own caption. Any other non-empty prefix keeps
        /// the default question.
        /// </summary>
        private string GetOptionsDisplayText()
        {
            string displayText = "What are you doing?";

            if (this.Options == null || this.Options.Length == 0)
            {
                return displayText;
            }

            try
            {
                if (Options.StartsWith("@"))
                {
                    // "@bob " becomes "in reply to bob ".
                    displayText = "in reply to " + Options.Remove(0, 1);
                }
                else if (Options.StartsWith("d ", StringComparison.OrdinalIgnoreCase))
                {
                    // Removing only the "d" keeps the space: "d bob " becomes "message for bob ".
                    displayText = "message for" + Options.Remove(0, 1);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }

            return displayText;
        }

        private void FrmUpdate_GotFocus(object sender, EventArgs e)
        {

        }

        private void FrmUpdate_Activated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// HandleOptions runs before RefreshUI. A failure in either is logged, and the form still
        /// opens.
        /// </summary>
        private void FrmUpdate_Load(object sender, EventArgs e)
        {
            try
            {
                HandleOptions();
                RefreshUI();
            }
            catch (Exception exc)
            {
                EventLogger.Error(exc);
            }
        }

        private void FrmUpdate_Deactivate(object sender, EventArgs e)
        {
        }

        private void FrmUpdate_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The prompt appears only when there is text; an image alone does not trigger it.
                // Answering No cancels the close and the parent stays hidden.
                if (txtInput.Text.Length > 0)
                {
                    string prompt = "You have an unsent tweet... sure you want to go back to the timeline?";
                    if (MessageBox.Show(prompt, "Tiny Twitter", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                //Show the main screen
                try
                {
                    // Shows the calling form again, since this form replaces it on screen.
                    parentForm.Show();
                }
                catch { }

                finally
                {
                    // The cursor is reset even if showing the parent fails. A null parentForm is
                    // swallowed by the empty catch above.
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception exc)
            {
                EventLogger.Error(exc);
            }
        }

        private void txtInput_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        /// <summary>
        /// Keeps the header count current on every edit, including the clears done by Send, SMS and
        /// Clear.
        /// </summary>
        private void txtInput_TextChanged(object sender, EventArgs e)
        {
            lblCharsLeft.Text = CalculateRemainingCharacters().ToString();
        }

        // How many chars can still be added to the message?
        private int CalculateRemainingCharacters()
        {
            // Counts the prefix too. With "d bob " (6) and 20 typed characters, 114 are left.
            return MESSAGE_MAX_LENGTH - (txtInput.Text.Length + Options.Length);
        }

        private void mnuSMS_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // The short code comes from settings, with a built-in default when none is stored.
                string shortCode = settings.GetSetting("SMSCode", "40404");

                //Stick the options text in case @ or d.
                string message = Options.ToString() + txtInput.Text.Trim();

                //Open messaging to the short code with message, then clear text input box
                SMS.SendMessage(shortCode, message);
                // This runs only after SendMessage returns. If it throws, the error is shown and
                // the text is kept.
                txtInput.Text = string.Empty;
            }
            catch (Exception exc)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(exc.Message, "SMS Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void mnuClear_Click(object sender, EventArgs e)
        {
            txtInput.Text = string.Empty;
        }

        private void mnuUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // With no text and no image, nothing is sent, but the clearing and the
                // close-after-tweet check below still run.
                if (txtInput.Text.Length > 0 || imageFileInfo != null)
                {
                    // Get our login information that we stored in the Settings file
                    string userName = settings.GetSetting("UserName", "<Username>");
                    string password = settings.GetSetting("Password", "");

                    // Prepend the options if any (@mention or d username)
                    string message = Options + txtInput.Text.Trim();

                    //Determine if we are using a proxy server
                    string useProxy = settings.GetSetting("UseProxy", "0");
                    string proxyAddress = string.Empty;
                    // An empty address and -1 are passed when no proxy is used. An unparsable port
                    // is ignored and leaves -1.
                    int proxyPort = -1;
                    // Proxy values are read only when UseProxy is exactly "1". Any other value
                    // sends without a proxy.
                    if (useProxy.CompareTo("1") == 0)
                    {
                        proxyAddress = settings.GetSetting("ProxyIP", "");
                        try
                        {
                            string portStr = settings.GetSetting("ProxyPort", "");
                            if (portStr.Length > 0)
                            {
                                proxyPort = int.Parse(portStr);
                            }
                        }
                        catch { }
                    }

                    // This stays empty unless a picture is attached and the upload returns a link.
                    // Its Length picks one of the three message cases below.
                    string imageURL = string.Empty;
                    if (imageFileInfo != null)
                    {
                        // The upload gets the same proxy values as the update, and only the typed
                        // text without the prefix.
                        imageURL = TwitPicAPI.Upload(userName, password, proxyAddress, proxyPort, imageFileInfo.FullName, txtInput.Text);
                    }

                    //If sending text AND image, embed URL
                    if (txtInput.Text.Length > 0 && imageURL.Length > 0)
                    {
                        // The message is shortened so that message, space and URL total 140. A
                        // message of 130 with a URL of 25 gives diff 16, so 114 + 1 + 25 = 140.
                        // The prefix sits at the start, so the end of the text is what gets cut.
                        int diff = (message.Length + (" ").Length + imageURL.Length) - MESSAGE_MAX_LENGTH;
                        // When the message fits, it is left whole. A message of 100 with a
                        // 25-character link gives diff -14, so the link is simply appended. In the
                        // picture-only case below, the prefix is not kept, because the fixed
                        // caption replaces the whole message.
                        if (diff > 0)
                        {
                            message = message.Substring(0, message.Length - diff) + " " + imageURL;
                        }
                        else
                        {
                            message = message + " " + imageURL;
                        }
                    }
                    else if (imageURL.Length > 0) //just sending image
                    {
                        // An image with no text is posted with a fixed caption.
                        message = "Posted a picture " + imageURL;
                    }

                    // Uses the same proxy pair as the upload. If this throws, the clearing below
                    // is skipped, so the text and picture stay for another try.
                    TwitterAPI.SendUpdate(userName, password, message, proxyAddress, proxyPort);
                }

                // The text is cleared before DialogResult is set, so the closing prompt finds no
                // text and lets the form close.
                txtInput.Text = string.Empty;
                imageFileInfo = null;
                RefreshUI(); //Needed to reflow image off (since lblImg is visible == false)

                Cursor.Current = Cursors.Default;

                // Close on update...
                int closeAfterTweet = Convert.ToInt32(settings.GetSetting("CloseUpdateWindowAfterTweet", "0"));
                // Only the value 1 closes the form. Otherwise the form stays open and empty for
                // the next update.
                if (closeAfterTweet == 1)
                {
                    DialogResult = DialogResult.OK;
                }
            }
            catch (TwitPicException twitEx)
            {
                // Upload failures are reported under their own title. This catch has to stay ahead
                // of the general one.
                Cursor.Current = Cursors.Default;
                MessageBox.Show(twitEx.Message, "TwitPic Upload", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception exc)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(exc.Message, "Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }

        private void mnuDone_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the form, which passes through the unsent-text prompt in
            // FrmUpdate_Closing.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Recomputes the header caption, the remaining count and the length limit from Options. It
        /// is called at Load and again whenever Find Friend replaces the prefix.
        /// </summary>
        private void HandleOptions()
        {
            labelOptions.Text = GetOptionsDisplayText();
            lblCharsLeft.Text = CalculateRemainingCharacters().ToString();
            // MaxLength shrinks by the prefix length so prefix plus text stays within 140. "@bob "
            // (5) gives 135.
            txtInput.MaxLength = MESSAGE_MAX_LENGTH - this.Options.Length;
        }


        private void mnuFindFriend_Click(object sender, EventArgs e)
        {
            //Show the Find Friend screen
            FrmFindFriend frmFindFriend = new FrmFindFriend(followers, this);
            // Only OK with a non-empty MessageText changes anything. Either way, the dialog is
            // disposed and focus goes back to the text box.
            if (frmFindFriend.ShowDialog() == DialogResult.OK)
            {
                // Insert appends the result to the text. Otherwise it replaces the prefix in
                // Options.
                if (frmFindFriend.MessageText != null && frmFindFriend.MessageText.Length > 0 && frmFindFriend.Insert)
                {
                    txtInput.Text = txtInput.Text + frmFindFriend.MessageText;
                    // Moves the caret to the end so that typing continues after the inserted name.
                    txtInput.SelectionStart = txtInput.Text.Length;
                }
                else if (frmFindFriend.MessageText != null && frmFindFriend.MessageText.Length > 0)
                {
                    // The prefix is replaced, not extended, so only one reply or message target is
                    // in effect at a time.
                    this.Options = frmFindFriend.MessageText;
                    HandleOptions();
                }
            }
            frmFindFriend.Dispose();

            txtInput.Focus();
        }

        private void mnuPicture_Popup(object sender, EventArgs e)
        {

        }

        private void mnuMenu_Popup(object sender, EventArgs e)
        {
            // mnuPicture_Click branches on this exact text, so both strings must stay in step.
            mnuPicture.Text = "Add Picture";
            if (imageFileInfo != null)
            {
                mnuPicture.Text = "Remove Picture";
            }
        }

        /// <summary>
        /// Sizes the text box to the client height minus the header caption, and minus the name row
        /// when a picture is attached. The icon and the name row are anchored to the bottom.
        /// </summary>
        private void RefreshUI()
        {
            if (imageFileInfo != null)
            {
                pctAttachment.Visible = true;
                lblImage.Visible = true;

                lblImage.Text = imageFileInfo.Name;
                // Leaves room below the text box for the image name row.
                txtInput.Height = this.ClientRectangle.Height - labelOptions.Height - lblImage.Height;
            }
            else
            {
                pctAttachment.Visible = false;
                lblImage.Visible = false;

                txtInput.Height = this.ClientRectangle.Height - labelOptions.Height;
            }
        }

        private void mnuPicture_Click(object sender, EventArgs e)
        {
            try
            {
                if (mnuPicture.Text == "Add Picture")
                {
                    // The viewer gets the shared settings and this form. The attachment is set
                    // only on OK with file information, so Cancel leaves it null.
                    FrmImageViewer dlg = new FrmImageViewer(this.MySettings, this);
                    if (dlg.ShowDialog() == DialogResult.OK && dlg.FileInformation != null)
                    {
                        imageFileInfo = dlg.FileInformation;
                    }

                    txtInput.Focus();
                }
                else
                {
                    // The "Remove Picture" path drops the attachment without opening any dialog.
                    imageFileInfo = null;
                }

                // Runs after both branches so that the name row and the text box height follow the
                // new state.
                RefreshUI();
            }
            catch (Exception exc)
            {
                // Any failure drops the attachment.
                imageFileInfo = null;
                Application.DoEvents();
                EventLogger.Error(exc);
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu;
        /// <summary>
        /// Shown as "Send" on the soft key and wired to mnuUpdate_Click.
        /// </summary>
        private System.Windows.Forms.MenuItem mnuUpdate;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Label lblCharsLeft;
        private System.Windows.Forms.Label labelOptions;
        private System.Windows.Forms.Panel panelText;
        /// <summary>
        /// Multiline. Its MaxLength starts at the full limit and shrinks when a prefix is applied.
        /// </summary>
        private System.Windows.Forms.TextBox txtInput;
        private System.Windows.Forms.MenuItem mnuClear;
        /// <summary>
        /// Labelled "Cancel" in the menu. It closes the form through FrmUpdate_Closing.
        /// </summary>
        private System.Windows.Forms.MenuItem mnuDone;
        private System.Windows.Forms.MenuItem mnuSMS;
        private System.Windows.Forms.MenuItem mnuFindFriend;
        /// <summary>
        /// Its Text is rewritten on every menu popup and read back by mnuPicture_Click to choose
        /// between add and remove.
        /// </summary>
        private System.Windows.Forms.MenuItem mnuPicture;
        private System.Windows.Forms.Label lblImage;
        private System.Windows.Forms.PictureBox pctAttachment;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only components tracked by the container are disposed here. base.Dispose takes care
            // of the form itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmUpdate));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuUpdate = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuPicture = new System.Windows.Forms.MenuItem();
            this.mnuFindFriend = new System.Windows.Forms.MenuItem();
            this.mnuSMS = new System.Windows.Forms.MenuItem();
            this.mnuClear = new System.Windows.Forms.MenuItem();
            this.mnuDone = new System.Windows.Forms.MenuItem();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.lblCharsLeft = new System.Windows.Forms.Label();
            this.labelOptions = new System.Windows.Forms.Label();
            this.panelText = new System.Windows.Forms.Panel();
            this.pctAttachment = new System.Windows.Forms.PictureBox();
            this.lblImage = new System.Windows.Forms.Label();
            this.txtInput = new System.Windows.Forms.TextBox();
            this.panelHeader.SuspendLayout();
            this.panelText.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuUpdate);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuUpdate
            // 
            this.mnuUpdate.Text = "Send";
            this.mnuUpdate.Click += new System.EventHandler(this.mnuUpdate_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuPicture);
            this.mnuMenu.MenuItems.Add(this.mnuFindFriend);
            this.mnuMenu.MenuItems.Add(this.mnuSMS);
            this.mnuMenu.MenuItems.Add(this.mnuClear);
            this.mnuMenu.MenuItems.Add(this.mnuDone);
            this.mnuMenu.Text = "Menu";
            this.mnuMenu.Popup += new System.EventHandler(this.mnuMenu_Popup);
            // 
            // mnuPicture
            // 
            this.mnuPicture.Text = "Add Picture";
            this.mnuPicture.Click += new System.EventHandler(this.mnuPicture_Click);
            this.mnuPicture.Popup += new System.EventHandler(this.mnuPicture_Popup);
            // 
            // mnuFindFriend
            // 
            this.mnuFindFriend.Text = "Find Friend";
            this.mnuFindFriend.Click += new System.EventHandler(this.mnuFindFriend_Click);
            // 
            // mnuSMS
            // 
            this.mnuSMS.Text = "Send via SMS";
            this.mnuSMS.Click += new System.EventHandler(this.mnuSMS_Click);
            // 
            // mnuClear
            // 
            this.mnuClear.Text = "Clear";
            this.mnuClear.Click += new System.EventHandler(this.mnuClear_Click);
            // 
            // mnuDone
            // 
            this.mnuDone.Text = "Cancel";
            this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.panelHeader.Controls.Add(this.lblCharsLeft);
            this.panelHeader.Controls.Add(this.labelOptions);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(176, 19);
            // 
            // lblCharsLeft
            // 
            this.lblCharsLeft.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.lblCharsLeft.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblCharsLeft.ForeColor = System.Drawing.Color.White;
            this.lblCharsLeft.Location = new System.Drawing.Point(143, 3);
            this.lblCharsLeft.Name = "lblCharsLeft";
            this.lblCharsLeft.Size = new System.Drawing.Size(28, 17);
            this.lblCharsLeft.Text = "140";
            this.lblCharsLeft.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelOptions
            // 
            this.labelOptions.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.labelOptions.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.labelOptions.ForeColor = System.Drawing.Color.White;
            this.labelOptions.Location = new System.Drawing.Point(0, 3);
            this.labelOptions.Name = "labelOptions";
            this.labelOptions.Size = new System.Drawing.Size(143, 17);
            this.labelOptions.Text = "[Caption]";
            // 
            // panelText
            // 
            this.panelText.Controls.Add(this.pctAttachment);
            this.panelText.Controls.Add(this.lblImage);
            this.panelText.Controls.Add(this.txtInput);
            this.panelText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelText.Location = new System.Drawing.Point(0, 19);
            this.panelText.Name = "panelText";
            this.panelText.Size = new System.Drawing.Size(176, 161);
            // 
            // pctAttachment
            // 
            this.pctAttachment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pctAttachment.Image = ((System.Drawing.Image)(resources.GetObject("pctAttachment.Image")));
            this.pctAttachment.Location = new System.Drawing.Point(0, 138);
            this.pctAttachment.Name = "pctAttachment";
            this.pctAttachment.Size = new System.Drawing.Size(22, 22);
            this.pctAttachment.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // lblImage
            // 
            this.lblImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblImage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.lblImage.ForeColor = System.Drawing.Color.White;
            this.lblImage.Location = new System.Drawing.Point(22, 138);
            this.lblImage.Name = "lblImage";
            this.lblImage.Size = new System.Drawing.Size(154, 22);
            this.lblImage.Visible = false;
            // 
            // txtInput
            // 
            this.txtInput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtInput.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.txtInput.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(62)))), ((int)(((byte)(62)))));
            this.txtInput.Location = new System.Drawing.Point(0, 0);
            this.txtInput.MaxLength = MESSAGE_MAX_LENGTH;
            this.txtInput.Multiline = true;
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(176, 138);
            this.txtInput.TabIndex = 5;
            this.txtInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtInput_KeyPress);
            this.txtInput.TextChanged += new System.EventHandler(this.txtInput_TextChanged);
            // 
            // FrmUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.panelText);
            this.Controls.Add(this.panelHeader);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "FrmUpdate";
            this.Text = "Tiny Twitter";
            this.Deactivate += new System.EventHandler(this.FrmUpdate_Deactivate);
            this.Activated += new System.EventHandler(this.FrmUpdate_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmUpdate_Closing);
            this.GotFocus += new System.EventHandler(this.FrmUpdate_GotFocus);
            this.Load += new System.EventHandler(this.FrmUpdate_Load);
            this.panelHeader.ResumeLayout(false);
            this.panelText.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
