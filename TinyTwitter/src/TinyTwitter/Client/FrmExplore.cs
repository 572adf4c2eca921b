/*
 * Shows a modal folder picker. On load it reads the device's whole directory tree into a TreeView
 * and preselects the node matching the saved ImageDirectory setting. Each node's Tag holds its
 * device path, built as the parent path plus a backslash and the folder name. Done writes the
 * selected node's Tag to ImageDirectory and closes with OK, while Cancel closes without changing
 * settings.
 */
using System;
using System.IO;
using System.Windows.Forms;
using TinyTwitter.Common;

namespace TinyTwitter.Client
{
    public class FrmExplore : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem mnuDone;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.TreeView treDirectory;

        public Settings settings;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuDone = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.treDirectory = new System.Windows.Forms.TreeView();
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
            this.mnuMenu.MenuItems.Add(this.mnuCancel);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // treDirectory
            // 
            this.treDirectory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treDirectory.Location = new System.Drawing.Point(0, 0);
            this.treDirectory.Name = "treDirectory";
            this.treDirectory.Size = new System.Drawing.Size(176, 180);
            this.treDirectory.TabIndex = 0;
            // 
            // FrmExplore
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.treDirectory);
            this.Menu = this.mainMenu;
            this.Name = "FrmExplore";
            this.Text = "Tiny Twitter";
            this.Load += new System.EventHandler(this.FrmExplore_Load);
            this.ResumeLayout(false);

        }

        #endregion

        // Constructor
        public FrmExplore(Settings settings)
        {
            InitializeComponent();

            this.settings = settings;
        }

        private void FrmExplore_Load(object sender, EventArgs e)
        {
            // Errors while building the tree are swallowed, leaving whatever nodes were already
            // added, and the finally block always restores the cursor.
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // The root's Tag is a single backslash, but its children are built from an empty
                // path, so they get tags like "\My Documents" without a doubled slash.
                TreeNode root = new TreeNode("\\");
                root.Tag = "\\";

                treDirectory.Nodes.Add(root);

                // Populate the root node
                DisplayChildNodes(root, string.Empty);
            }
            catch (Exception)
            { }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// When the string is longer than one character and starts with a backslash, drops its
        /// first two characters, so @"\\Temp" becomes "Temp". Otherwise it returns the string
        /// unchanged.
        /// </summary>
        public string StripExtraSlash(string str)
        {
            string retVal = string.Empty;

            if (str.Length > 1 && str.StartsWith("\\"))
            {
                retVal = str.Substring(2, str.Length - 2);
            }
            else
            {
                retVal = str;
            }

            return retVal;
        }

        /// <summary>
        /// Recursion reads every subdirectory up front. The path is device-relative and is empty
        /// for the root.
        /// </summary>
        private void DisplayChildNodes(TreeNode parentNode, string path)
        {
            DirectoryInfo dir = null;

            // Paths are the device's own ("\\My Documents"); Lookup.FileLocations.DeviceRoot is the
            // folder that stands for the device's root.
            if (path.Length == 0)
                dir = new DirectoryInfo(Lookup.FileLocations.DeviceRoot + "\\");
            else
                dir = new DirectoryInfo(Lookup.FileLocations.DeviceRoot + path);

            // The try wraps the whole loop, so one failing folder shows its message and stops its
            // remaining siblings. A failure deeper down only cuts off its own branch.
            try
            {
                foreach (DirectoryInfo child in dir.GetDirectories())
                {
                    TreeNode result = new TreeNode();

                    // Display the folder name
                    result.Text = child.Name;

                    // Create the expression and store this identifier in the Tag
                    string strPath = path + "\\" + result.Text;
                    result.Tag = strPath;

                    parentNode.Nodes.Add(result);

                    // Example: "\My Documents" plus "My Pictures" equals the default, so that node
                    // is selected when no setting is saved.
                    if (strPath.CompareTo(settings.GetSetting("ImageDirectory", "\\My Documents\\My Pictures")) == 0)
                    {
                        treDirectory.SelectedNode = result;
                    }

                    // Recursive call to load the children
                    DisplayChildNodes(result, strPath);
                }

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        private void mnuDone_Click(object sender, EventArgs e)
        {
            // With no selection, the click does nothing and the dialog stays open.
            if (treDirectory.SelectedNode == null)
                return;

            string path = (string)treDirectory.SelectedNode.Tag;

            settings.SetSetting("ImageDirectory", path);
            // Setting DialogResult closes a form shown with ShowDialog and hands this value back
            // to the caller.
            DialogResult = DialogResult.OK;
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
