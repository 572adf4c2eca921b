/*
 * Reports an exception to the user by showing its message in a message box, below a fixed heading
 * and a blank line.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace TinyTwitter.Common
{
    public class EventLogger
    {
        public static void Error(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("An application error has occurred.\r\n\r\n");
            sb.Append(ex.Message);

            MessageBox.Show(sb.ToString());
        }
    }
}
