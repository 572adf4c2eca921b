/*
 * Lets the user pick a picture from the folder named by the ImageDirectory setting. The
 * constructor wires the key filter's events and loads the folder into a name-sorted array, with
 * index marking the picture on screen. The filter is added on Load and Activated, and removed on
 * Deactivate, on Closing and while the folder dialog is open, so the arrow keys reach only the
 * active form. Navigate steps through the array through ShowPicture, and Select copies the current
 * entry into FileInformation. Every close shows parentForm again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using OpenNETCF.Windows.Forms;
using TalmeLio.TinyTwitter.Utils;
using TinyTwitter.Common;

namespace TinyTwitter.Client
{
    /// <summary>
    /// Shows the pictures of the "ImageDirectory" folder one at a time; Left and Right step
    /// through them, Select returns the one shown in FileInformation.
    /// </summary>
    public class FrmImageViewer : System.Windows.Forms.Form
    {
        /// <summary>
        /// These are compared against FileInfo.Extension after ToLower, so each entry must be lower
        /// case and include the leading dot; "Photo.JPG" matches ".jpg".
        /// </summary>
        private static readonly string[] extensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem mnuSelect;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuFolder;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.PictureBox picImage;

        private Settings settings;
        private Form parentForm;
        /// <summary>
        /// One instance serves the form's whole life; adding and removing this same object is what
        /// lets AddKeyFilter avoid registering it twice.
        /// </summary>
        private KeyFilter keyFilter = new KeyFilter();
        /// <summary>
        /// Starts as an empty array, not null, so ShowPicture and mnuSelect_Click can test Length
        /// before or after any load. LoadFolder replaces it whole.
        /// </summary>
        private FileInfo[] files = new FileInfo[0];
        /// <summary>
        /// After ShowPicture runs on a non-empty array, this lies in 0..Length-1. It is only
        /// meaningful while files holds at least one picture.
        /// </summary>
        private int index;
        /// <summary>
        /// mnuSelect_Click is the only code here that sets this, so it keeps its earlier value when
        /// the form is cancelled.
        /// </summary>
        private FileInfo fileInformation;

        public FileInfo FileInformation
        {
            get { return fileInformation; }
            set { fileInformation = value; }
        }

        public FrmImageViewer(Settings settings, Form parentForm)
        {
            // The controls must exist before LoadFolder, because ShowPicture writes to picImage
            // and lblName.
            InitializeComponent();

            this.settings = settings;
            this.parentForm = parentForm;
            keyFilter.Navigate += new KeyFilter.NavigateEvent(keyFilter_Navigate);
            keyFilter.MessageCaught += new KeyFilter.MessageEvent(keyFilter_MessageCaught);

            LoadFolder();
        }

        /// <summary>
        /// Reads the pictures of the folder, sorted by name, and shows the first.
        /// </summary>
        private void LoadFolder()
        {
            // The stored folder is appended directly to DeviceRoot, so the setting is expected to
            // start with a backslash, as the default does. A folder that does not exist leaves the
            // list empty.
            DirectoryInfo dir = new DirectoryInfo(Lookup.FileLocations.DeviceRoot + settings.GetSetting("ImageDirectory", "\\My Documents\\My Pictures"));
            List<FileInfo> pictures = new List<FileInfo>();
            if (dir.Exists)
            {
                foreach (FileInfo file in dir.GetFiles())
                {
                    if (Array.IndexOf(extensions, file.Extension.ToLower()) >= 0)
                        pictures.Add(file);
                }
            }
            // Sorting ignores case, so "A.png" comes before "b.jpg". This gives Left and Right a
            // fixed order.
            pictures.Sort(delegate(FileInfo a, FileInfo b) { return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });
            files = pictures.ToArray();
            ShowPicture(0);
        }

        /// <summary>
        /// Shows the picture at position, wrapping around at both ends. The picture is copied so
        /// its file is not kept open, and the previous one is disposed.
        /// </summary>
        private void ShowPicture(int position)
        {
            // The old image is detached from the box before it is disposed, so the box never holds
            // a disposed image.
            Image previous = picImage.Image;
            picImage.Image = null;
            if (previous != null)
                previous.Dispose();

            // With no pictures, index keeps its old value; mnuSelect_Click checks Length before it
            // uses index.
            if (files.Length == 0)
            {
                lblName.Text = "No pictures in this folder";
                return;
            }

            // Adding Length keeps a step back from 0 positive. With 5 files, Left at index 0 gives
            // (-1+5)%5 = 4, and Right at index 4 gives (5+5)%5 = 0.
            index = (position + files.Length) % files.Length;
            // The using block disposes the image loaded from the file as soon as the Bitmap copy
            // is made.
            using (Image image = Image.FromFile(files[index].FullName))
                picImage.Image = new Bitmap(image);
            // The count is 1-based: index 2 of 5 shows "name (3/5)".
            lblName.Text = files[index].Name + " (" + (index + 1) + "/" + files.Length + ")";
        }

        private void keyFilter_Navigate(bool next)
        {
            ShowPicture(index + (next ? 1 : -1));
        }

        private void keyFilter_MessageCaught()
        {
            // Setting DialogResult on a modal form closes it, so this message ends the viewer as
            // cancelled.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Runs on Load and on Activated, so the keys work while this form is the active one;
        /// the filter is removed first so it is never registered twice.
        /// </summary>
        private void AddKeyFilter(object sender, EventArgs e)
        {
            ApplicationEx.RemoveMessageFilter(keyFilter);
            ApplicationEx.AddMessageFilter(keyFilter);
        }

        private void RemoveKeyFilter(object sender, EventArgs e)
        {
            ApplicationEx.RemoveMessageFilter(keyFilter);
        }

        private void FrmImageViewer_Closing(object sender, CancelEventArgs e)
        {
            // This runs for every close, whether by OK or Cancel, so the filter never outlives the
            // form.
            RemoveKeyFilter(sender, e);
            parentForm.Show();
        }

        private void mnuSelect_Click(object sender, EventArgs e)
        {
            // An empty folder has nothing to return, so Select leaves the form open.
            if (files.Length == 0)
                return;

            fileInformation = files[index];
            DialogResult = DialogResult.OK;
        }

        private void mnuFolder_Click(object sender, EventArgs e)
        {
            // FrmExplore stores the chosen folder as ImageDirectory. The arrows are its own while
            // it is open.
            RemoveKeyFilter(sender, e);
            // The folder is reread only when the explorer returns OK. LoadFolder then starts again
            // at the first picture.
            using (FrmExplore explore = new FrmExplore(settings))
            {
                if (explore.ShowDialog() == DialogResult.OK)
                    LoadFolder();
            }
            // Activated also calls AddKeyFilter when this form regains focus; the remove-then-add
            // there keeps the filter registered once.
            AddKeyFilter(sender, e);
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The box holds the Bitmap copy made in ShowPicture, which this form owns and must
            // dispose itself.
            if (disposing && picImage.Image != null)
            {
                picImage.Image.Dispose();
                picImage.Image = null;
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
            this.mnuSelect = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuFolder = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.lblName = new System.Windows.Forms.Label();
            this.picImage = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuSelect);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuSelect
            // 
            this.mnuSelect.Text = "Select";
            this.mnuSelect.Click += new System.EventHandler(this.mnuSelect_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuFolder);
            this.mnuMenu.MenuItems.Add(this.mnuCancel);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuFolder
            // 
            this.mnuFolder.Text = "Folder...";
            this.mnuFolder.Click += new System.EventHandler(this.mnuFolder_Click);
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // lblName
            // 
            this.lblName.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.lblName.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblName.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Bold);
            this.lblName.ForeColor = System.Drawing.Color.White;
            this.lblName.Location = new System.Drawing.Point(0, 0);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(176, 18);
            // 
            // picImage
            // 
            this.picImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picImage.Location = new System.Drawing.Point(0, 18);
            this.picImage.Name = "picImage";
            this.picImage.Size = new System.Drawing.Size(176, 162);
            this.picImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // FrmImageViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(227)))), ((int)(((byte)(255)))));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.picImage);
            this.Controls.Add(this.lblName);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "FrmImageViewer";
            this.Text = "Tiny Twitter";
            this.Activated += new System.EventHandler(this.AddKeyFilter);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmImageViewer_Closing);
            this.Deactivate += new System.EventHandler(this.RemoveKeyFilter);
            this.Load += new System.EventHandler(this.AddKeyFilter);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
