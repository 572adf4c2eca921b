using System;
using System.Drawing;
using System.Windows.Forms;

using TinyTwitter.Common;

namespace TinyTwitter.Client
{
    /// <summary>
    /// Splash screen FrmHome shows modally while its worker thread starts up; FrmHome closes it.
    /// </summary>
    public class FrmStartup : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox picLogo;

        public FrmStartup()
        {
            InitializeComponent();

            // The logo is a manifest resource of the library; GDI+ keeps reading the stream, so it
            // stays open as long as the image.
            picLogo.Image = new Bitmap(typeof(Lookup).Assembly.GetManifestResourceStream(Lookup.Resources.StartupLogo));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && picLogo.Image != null)
            {
                picLogo.Image.Dispose();
                picLogo.Image = null;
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
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(176, 180);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // FrmStartup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(146)))), ((int)(((byte)(206)))));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.ControlBox = false;
            this.Controls.Add(this.picLogo);
            this.Name = "FrmStartup";
            this.Text = "Tiny Twitter";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
