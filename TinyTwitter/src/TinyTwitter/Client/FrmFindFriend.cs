/*
 * Dialog for picking a follower by typing a search pattern. Each text change rebuilds the list
 * from the followers whose "Name (ScreenName)" matches the typed text as a case-insensitive regex,
 * with the screen name kept in each item's Tag. The menu items and Enter turn the chosen item into
 * MessageText, sometimes set Insert, and set DialogResult to OK, so the caller reads those two
 * properties after the dialog closes. Closing the form always shows parentForm again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TinyTwitter.Data;
using System.Text.RegularExpressions;

namespace TinyTwitter.Client
{
    public class FrmFindFriend : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.TextBox txtFriendName;
        private System.Windows.Forms.ListView lstFriends;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuDirect;
        private System.Windows.Forms.MenuItem mnuReply;
        private System.Windows.Forms.MenuItem mnuInsert;
        /// <summary>
        /// Form shown again when this dialog closes, whatever the result.
        /// </summary>
        private System.Windows.Forms.Form parentForm;
        private FollowersList followers;
        /// <summary>
        /// Result text built from the chosen screen name; it stays null on Cancel.
        /// </summary>
        private string messageText;
        /// <summary>
        /// True only after the Insert menu or Enter, so the caller can tell insertion apart from
        /// replacing the text.
        /// </summary>
        private bool insert;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuDirect = new System.Windows.Forms.MenuItem();
            this.mnuReply = new System.Windows.Forms.MenuItem();
            this.mnuInsert = new System.Windows.Forms.MenuItem();
            this.txtFriendName = new System.Windows.Forms.TextBox();
            this.lstFriends = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuCancel);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuDirect);
            this.mnuMenu.MenuItems.Add(this.mnuReply);
            this.mnuMenu.MenuItems.Add(this.mnuInsert);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuDirect
            // 
            this.mnuDirect.Text = "Direct Message";
            this.mnuDirect.Click += new System.EventHandler(this.mnuDirect_Click);
            // 
            // mnuReply
            // 
            this.mnuReply.Text = "Reply";
            this.mnuReply.Click += new System.EventHandler(this.mnuReply_Click);
            // 
            // mnuInsert
            // 
            this.mnuInsert.Text = "Insert";
            this.mnuInsert.Click += new System.EventHandler(this.mnuInsert_Click);
            // 
            // txtFriendName
            // 
            this.txtFriendName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.txtFriendName.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.txtFriendName.Font = new System.Drawing.Font("Segoe Condensed", 11F, System.Drawing.FontStyle.Regular);
            this.txtFriendName.ForeColor = System.Drawing.Color.White;
            this.txtFriendName.Location = new System.Drawing.Point(0, 0);
            this.txtFriendName.Name = "txtFriendName";
            this.txtFriendName.Size = new System.Drawing.Size(176, 24);
            this.txtFriendName.TabIndex = 0;
            this.txtFriendName.TextChanged += new System.EventHandler(this.txtFriendName_TextChanged);
            // 
            // lstFriends
            // 
            this.lstFriends.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstFriends.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.lstFriends.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(62)))), ((int)(((byte)(62)))));
            this.lstFriends.FullRowSelect = true;
            this.lstFriends.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstFriends.Location = new System.Drawing.Point(0, 23);
            this.lstFriends.Name = "lstFriends";
            this.lstFriends.Size = new System.Drawing.Size(176, 157);
            this.lstFriends.TabIndex = 1;
            this.lstFriends.View = System.Windows.Forms.View.Details;
            this.lstFriends.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstFriends_KeyDown);
            // 
            // FrmFindFriend
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lstFriends);
            this.Controls.Add(this.txtFriendName);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "FrmFindFriend";
            this.Text = "Tiny Twitter";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmFindFriend_Closing);
            this.Load += new System.EventHandler(this.FrmFindFriend_Load);
            this.ResumeLayout(false);

        }
        #endregion

        public string MessageText
        {
            get { return messageText; }
            set { messageText = value; }
        }

        public bool Insert
        {
            get { return insert; }
            set { insert = value; }

        }

        public FrmFindFriend(FollowersList followers, Form parentForm)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.followers = followers;
            this.parentForm = parentForm;
        }

        /// <summary>
        /// Clear drops columns as well as items, so the single column is added back at the list's
        /// width. The placeholder item has no Tag, and the selection checks use that to reject it.
        /// </summary>
        private void ClearFriendsList()
        {
            lstFriends.Clear();
            lstFriends.Columns.Add("Friends", lstFriends.Size.Width, HorizontalAlignment.Left);
            if (txtFriendName.Text.Length == 0)
            {
                var newItem = new ListViewItem("<enter a friend name>");
                lstFriends.Items.Add(newItem);
            }

        }

        private void txtFriendName_TextChanged(object sender, System.EventArgs e)
        {
            lock (lstFriends)
            {
                // The typed text is used as a regex pattern. An invalid one such as "(" makes the
                // Regex constructor throw, and the empty catch leaves the list cleared with no
                // placeholder. For example, "jo" matches "John Smith (jsmith)".
                try
                {
                    ClearFriendsList();
                    if (txtFriendName.Text.Length > 0)
                    {
                        foreach (User user in followers)
                        {
                            string inName = (user.Name + " (" + user.ScreenName + ")");
                            string re = txtFriendName.Text;
                            Regex r = new Regex(re, RegexOptions.IgnoreCase);
                            Match m = r.Match(inName);
                            if (m.Success)
                            {
                                ListViewItem item = new ListViewItem(inName);
                                item.Tag = user.ScreenName;
                                lstFriends.Items.Add(item);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        private void FrmFindFriend_Load(object sender, System.EventArgs e)
        {
            ClearFriendsList();
        }

        /// <summary>
        /// Brings the parent back on every close, whether the dialog ended with OK or Cancel.
        /// </summary>
        private void FrmFindFriend_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            parentForm.Show();
        }

        private void mnuCancel_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult on a form shown as a dialog closes it.
            DialogResult = DialogResult.Cancel;
        }

        private void mnuDirect_Click(object sender, System.EventArgs e)
        {
            // Uses the first selected item, or the only item when exactly one is listed, so a
            // filter that leaves one match needs no selection. The Tag check rejects the
            // placeholder.
            int index = -1;
            if (lstFriends.SelectedIndices.Count > 0)
            {
                index = lstFriends.SelectedIndices[0];
            }
            else if (lstFriends.Items.Count == 1)
            {
                index = 0;
            }
            if (index >= 0 && lstFriends.Items[index].Tag != null)
            {
                var item = lstFriends.Items[index];
                // Builds a direct message prefix with a trailing space, e.g. "d jsmith ".
                MessageText = "d " + item.Tag + " ";
                DialogResult = DialogResult.OK;
            }
            else
            {
                var msg = "You gotta select a person from the list.";
                MessageBox.Show(msg, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
        private void mnuInsert_Click(object sender, System.EventArgs e)
        {
            int index = -1;
            if (lstFriends.SelectedIndices.Count > 0)
            {
                index = lstFriends.SelectedIndices[0];
            }
            else if (lstFriends.Items.Count == 1)
            {
                index = 0;
            }
            if (index >= 0 && lstFriends.Items[index].Tag != null)
            {
                var item = lstFriends.Items[index];
                // No trailing space, and Insert is set so the mention goes into the existing text,
                // e.g. "@jsmith".
                MessageText = "@" + item.Tag;
                Insert = true;
                DialogResult = DialogResult.OK;
            }
            else
            {
                var msg = "You gotta select a person from the list.";
                MessageBox.Show(msg, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
        private void mnuReply_Click(object sender, System.EventArgs e)
        {
            int index = -1;
            if (lstFriends.SelectedIndices.Count > 0)
            {
                index = lstFriends.SelectedIndices[0];
            }
            else if (lstFriends.Items.Count == 1)
            {
                index = 0;
            }
            if (index >= 0 && lstFriends.Items[index].Tag != null)
            {
                var item = lstFriends.Items[index];
                // Trailing space and Insert left false, e.g. "@jsmith ".
                MessageText = "@" + item.Tag + " ";
                DialogResult = DialogResult.OK;
            }
            else
            {
                var msg = "You gotta select a person from the list.";
                MessageBox.Show(msg, "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
        private void lstFriends_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            int index = -1;
            if (lstFriends.SelectedIndices.Count > 0)
            {
                index = lstFriends.SelectedIndices[0];
            }
            // Up on the first item sends focus back to the search box. With nothing selected,
            // index stays -1 and this does not fire.
            if (e.KeyCode == Keys.Up && index == 0)
            {
                txtFriendName.Focus();
                return;
            }
            // Down on the last item also returns focus to the box. On an empty list, Count - 1 is
            // -1, which matches the unselected index.
            if (e.KeyCode == Keys.Down && index == lstFriends.Items.Count - 1)
            {
                txtFriendName.Focus();
                return;
            }
            // Enter does the same as the Insert menu but shows no error when nothing usable is
            // chosen.
            if (e.KeyCode == Keys.Enter)
            {
                if (lstFriends.Items.Count == 1)
                {
                    index = 0;
                }
                if (index >= 0 && lstFriends.Items[index].Tag != null)
                {
                    var item = lstFriends.Items[index];
                    MessageText = "@" + item.Tag;
                    Insert = true;
                    DialogResult = DialogResult.OK;
                }
            }
        }

    }
}
