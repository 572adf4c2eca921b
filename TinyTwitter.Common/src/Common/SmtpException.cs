using System;
using System.Net.Sockets;

namespace TinyTwitter.Common
{
    /// <summary>
    /// Exception raised by the SMTP client.
    /// </summary>
    public class SmtpException : Exception
    {

        /// <summary>
        /// The base Exception message is not set from this text; read it through What.
        /// </summary>
        private string message;

        public SmtpException(string str)
        {

            message = str;

        }

        public string What()
        {

            return message;

        }

    }

}
