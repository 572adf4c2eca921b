/*
 * Keeps the application's main form in a static field, runs the message loop on it, and disposes
 * the form and exits when it closes.
 */
using System;
using System.Windows.Forms;

namespace TinyTwitter.Common
{
    public class TwitterApplication
    {
        public static Form MainForm;

        /// <summary>
        /// Blocks in Application.Run until the form closes.
        /// </summary>
        public static void Initialize(Form form)
        {
            MainForm = form;

            // Init
            MainForm.Closed += MainForm_Closed;
            
            // Start
            Application.Run(MainForm);
        }

        /// <summary>
        /// Closing the form raises Closed, so MainForm_Closed does the disposing and the exit.
        /// </summary>
        public static void Exit()
        {
            if (MainForm != null)
                MainForm.Close();
        }

        static void MainForm_Closed(object sender, EventArgs e)
        {
            if (MainForm != null)
                MainForm.Dispose();

            Application.Exit();
        }
    }
}
