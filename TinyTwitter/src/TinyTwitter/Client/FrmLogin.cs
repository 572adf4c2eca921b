/*
 * Reads UserName, Password and RememberMe from the settings into the fields. The left key writes
 * them back and saves the file, then closes with OK. Cancel closes without storing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TinyTwitter.Common;

namespace TinyTwitter.Client
{
    /// <summary>
    /// Asks for the Twitter user name and password. The left key stores them with the "remember
    /// me" choice in the settings and writes the settings file.
    /// </summary>
    public class FrmLogin : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem mnuLogin;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.CheckBox chkRememberMe;

        private Settings settings;

        /// <summary>
        /// startup is true when the program asks for the login before it starts; the left key
        /// then reads "Login", otherwise "Done".
        /// </summary>
        public FrmLogin(ref Settings settings, bool startup)
        {
            InitializeComponent();

            this.settings = settings;
            if (!startup)
                mnuLogin.Text = "Done";

            // "<Username>" is the placeholder the callers use when no user name is stored.
            string userName = settings.GetSetting("UserName", "<Username>");
            if (userName != "<Username>")
                txtUserName.Text = userName;
            // A missing password shows an empty box, so the user must type one before
            // mnuLogin_Click accepts the form.
            txtPassword.Text = settings.GetSetting("Password", "");
            // The ToUpper comparison reads "true", "True" or "TRUE" as checked. A missing setting
            // also means checked; any other value leaves it unchecked.
            chkRememberMe.Checked = settings.GetSetting("RememberMe", "true").ToUpper() == "TRUE";
        }

        private void mnuLogin_Click(object sender, EventArgs e)
        {
            // Both are needed to talk to the service; the form stays open until they are given.
            if (txtUserName.Text.Trim().Length == 0 || txtPassword.Text.Length == 0)
            {
                MessageBox.Show("Please enter your user name and password.", "Tiny Twitter", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            // All three values are set before a single UpdateFile, so the file is written once
            // with all of them.
            settings.SetSetting("UserName", txtUserName.Text.Trim());
            settings.SetSetting("Password", txtPassword.Text);
            // Stored as lower-case "true" or "false", which the constructor's ToUpper check reads
            // back.
            settings.SetSetting("RememberMe", chkRememberMe.Checked ? "true" : "false");
            settings.UpdateFile();
            DialogResult = DialogResult.OK;
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            // Nothing was set in the settings, so cancelling leaves the stored user name and
            // password unchanged.
            DialogResult = DialogResult.Cancel;
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuLogin = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.chkRememberMe = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuLogin);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuLogin
            // 
            this.mnuLogin.Text = "Login";
            this.mnuLogin.Click += new System.EventHandler(this.mnuLogin_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuCancel);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // lblUserName
            // 
            this.lblUserName.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblUserName.ForeColor = System.Drawing.Color.White;
            this.lblUserName.Location = new System.Drawing.Point(4, 8);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(168, 16);
            this.lblUserName.Text = "User name:";
            // 
            // txtUserName
            // 
            this.txtUserName.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.txtUserName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(62)))), ((int)(((byte)(62)))));
            this.txtUserName.Location = new System.Drawing.Point(4, 26);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(168, 21);
            this.txtUserName.TabIndex = 0;
            // 
            // lblPassword
            // 
            this.lblPassword.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblPassword.ForeColor = System.Drawing.Color.White;
            this.lblPassword.Location = new System.Drawing.Point(4, 56);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(168, 16);
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.txtPassword.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(62)))), ((int)(((byte)(62)))), ((int)(((byte)(62)))));
            this.txtPassword.Location = new System.Drawing.Point(4, 74);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(168, 21);
            this.txtPassword.TabIndex = 1;
            // 
            // chkRememberMe
            // 
            this.chkRememberMe.ForeColor = System.Drawing.Color.White;
            this.chkRememberMe.Location = new System.Drawing.Point(4, 104);
            this.chkRememberMe.Name = "chkRememberMe";
            this.chkRememberMe.Size = new System.Drawing.Size(168, 20);
            this.chkRememberMe.TabIndex = 2;
            this.chkRememberMe.Text = "Remember me";
            // 
            // FrmLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.chkRememberMe);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblUserName);
            this.Menu = this.mainMenu;
            this.Name = "FrmLogin";
            this.Text = "Tiny Twitter";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
