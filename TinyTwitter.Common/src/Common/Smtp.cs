/*
 * Sends one email over SMTP. A caller fills the public fields and calls Send, which connects to
 * server on port 25, logs in with AUTH LOGIN and names the sender and every To, Cc and Bcc
 * recipient. It then sends headers, body and any file attachments. Each step writes a command with
 * Write, reads the reply with Response and checks the reply's three-digit code, and a wrong code
 * throws SmtpException. Attachments are Base64-encoded into the sb field before DATA and written
 * after the body as MIME parts.
 */
using System;
using System.IO;
using System.Collections;
using System.Net.Sockets;
using System.Text;

namespace TinyTwitter.Common
{
    public class Smtp : TcpClient
    {
        // Data accessible by clients
        public string from;
        public ArrayList to;
        public ArrayList cc;
        public ArrayList bcc;
        public ArrayList attachments;
        public string subject;
        public string bodyText;
        public string bodyHtml;
        public string server;
        public string user;
        public string password;
    	private StringBuilder sb = new StringBuilder(); //holds the attachments, encoded as Base64

        /// <summary>
        /// The four lists start empty so Send can loop over them; from, subject, the bodies, server
        /// and the credentials stay null until the caller sets them.
        /// </summary>
        public Smtp() 
        {
            to= new ArrayList();
            cc= new ArrayList();
            bcc= new ArrayList();
            attachments= new ArrayList();
        }
        
        public void Send()
        {
            try 	
            {
                Connect(server, 25);
                string recString;
                string sendString;
                string fileString;
                byte[] fileBytes;
                
		        // Connection request
                recString = Response();
                // An empty reply, which Response returns when the server has closed the
                // connection, makes Substring throw ArgumentOutOfRangeException instead of
                // SmtpException.
                if(recString.Substring(0, 3) != "220")
                    throw new SmtpException(recString);

                // HELO
                sendString = "HELO me" + "\r\n";
                Write(sendString);
                recString = Response();
                if(recString.Substring(0, 3) != "250")
                    throw new SmtpException(recString);
                // AUTH LOGIN 
                sendString = "auth login" + "\r\n";
                Write(sendString);
                recString = Response();
                // 334 is the server's prompt for the next login field; user and then password are
                // each sent as Base64 of their UTF-8 bytes, and 235 means the login was accepted.
                if(recString.Substring(0, 3) != "334")
                    throw new SmtpException(recString);

                //Base64 encode user ID
                sendString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(user)) + "\r\n";

                Write(sendString);
                recString = Response();
                if(recString.Substring(0, 3) != "334")
                    throw new SmtpException(recString);

                //Base64 encode password
                sendString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)) + "\r\n";

                Write(sendString);
                recString = Response();
                if(recString.Substring(0, 3) != "235")
                    throw new SmtpException(recString);

                // MAIL From:  
                sendString = "MAIL FROM:<" + StripLineBreaks(this.from) + ">\r\n";
                Write(sendString);
                recString = Response();
                if(recString.Substring(0, 3) != "250")
                    throw new SmtpException(recString);

                // RCPT TO:  for each recepient 
                foreach(string s in to)
                {
                    // A refused recipient is printed to the console and skipped, so the message
                    // still goes to the others; any exception other than SmtpException leaves the
                    // loop and ends Send.
                    try 
                    {
                        sendString = "RCPT TO:<" + StripLineBreaks(s) + ">\r\n";
                        Write(sendString);
                        recString = Response();
                        //can ignore errors here if we have multiple recepients. Just log it and forget it.
                        if(recString.Substring(0, 3) != "250")
                            throw new SmtpException(recString);
                    }
                    catch(SmtpException ex)
                    {
                        Console.WriteLine("{0}", ex.What());
                    }
                }
                //Same for ccs
                foreach(string s in cc)
                {
                    try 
                    {
                        sendString = "RCPT TO:<" + StripLineBreaks(s) + ">\r\n";
                        Write(sendString);
                        recString = Response();
                        //can ignore errors here if we have multiple recepients. Just log it and forget it.
                        if(recString.Substring(0, 3) != "250")
                            throw new SmtpException(recString);
                    }
                    catch(SmtpException ex)
                    {
                        Console.WriteLine("{0}", ex.What());
                    }
                }
                //Same for bccs
                foreach(string s in bcc)
                {
                    // Bcc addresses get RCPT commands but no header line later, which keeps them
                    // hidden from the other recipients.
                    try 
                    {
                        sendString = "RCPT TO:<" + StripLineBreaks(s) + ">\r\n";
                        Write(sendString);
                        recString = Response();
                        //can ignore errors here if we have multiple recepients. Just log it and forget it.
                        if(recString.Substring(0, 3) != "250")
                            throw new SmtpException(recString);
                    }
                    catch(SmtpException ex)
                    {
                        Console.WriteLine("{0}", ex.What());
                    }
                }

                //Get any attachments named in attachment array and add them to email if they exist.
                if (attachments.Count > 0)
                {
                    // Each non-null entry is taken as a file path through ToString; the whole file
                    // is read into memory, and every part is labelled image/jpeg whatever its
                    // contents.
                    foreach (object o in attachments)
                        if (o != null) 
                        {
                            FileInfo theFile = new FileInfo(o.ToString());
                            sb.Append("--mailboundary\r\n");
                            sb.Append("Content-Type: image/jpeg; file=" + theFile.Name + "\r\n");
                            sb.Append("Content-Transfer-Encoding: base64\r\n");
                            sb.Append("Content-Disposition: attachment; filename=" + theFile.Name + "\r\n");
                            sb.Append("\r\n");

                            FileStream strm = theFile.OpenRead();
                            fileBytes = new byte[strm.Length];
                            strm.Read(fileBytes, 0, (int)strm.Length);
                            strm.Close();

                            //Convert it to Base64
                            fileString = Convert.ToBase64String(fileBytes, 0, fileBytes.Length);

                            //100 character chunks
                            for (int x = 0, y = 0; x < fileString.Length; x+=y)
                            {
                                // Lines hold 100 Base64 characters; for 250 characters the steps
                                // take 100, then 100, then y becomes 250 - 200 = 50, and x reaches
                                // 250 to end the loop.
                                y = 100;
                                if (fileString.Length - (x+y) < 0)
                                {
                                    y = fileString.Length - x;
                                }
                                sb.Append(fileString.Substring(x,y));
                                sb.Append("\r\n");
                            }
                        }
                }

                // DATA -- BREAKING STANDARDS TO SEND ATTACHMENTS
                sendString = "DATA\r\n";
                // Attachments were read before DATA, so a missing file throws before any message
                // data is sent.
                Write(sendString);
                recString = Response();
                if(recString.Substring(0, 3) != "354")
                    throw new SmtpException(recString);
                // Headers are built in order: Subject, one To line per recipient, one Cc line
                // each, From, then MIME headers when there are attachments.
                sendString = "Subject: " + StripLineBreaks(subject) + "\r\n";

                foreach(string s in to)
                {
                    sendString = sendString + "To: " + StripLineBreaks(s) + "\r\n";
                }
                foreach(string s in cc)
                {
                    sendString = sendString + "Cc: " + StripLineBreaks(s) + "\r\n";
                }
                sendString = sendString + "From: " + StripLineBreaks(from) + "\r\n";
                //add attachment MIME info
                if (attachments.Count > 0)
                {
                    // The boundary declared here matches the --mailboundary line that opens the
                    // body part and each attachment part in sb.
                    sendString += "Mime-Version: 1.0\r\nContent-Type: MULTIPART/MIXED; BOUNDARY=\"mailboundary\";\r\n charset=\"iso-8859-1\"\r\n";
                    sendString+= "\r\n";
                    sendString+= "--mailboundary\r\n";
                }

                // A non-empty HTML body wins over bodyText; a null bodyText gives an empty body
                // line.
                if (bodyHtml != null && bodyHtml.Length > 0){
                    sendString+= "Content-Type: text/html\r\n\r\n";
                    sendString+= bodyHtml + "\r\n";
                }
                else{
                    sendString+= "Content-Type: text/plain\r\n\r\n";
                    sendString+= bodyText + "\r\n";
                }

                // A line that starts with a dot gets a second one, so it can't end the data early.
                Write(sendString.Replace("\r\n.", "\r\n.."));

                // Attachment text is written without dot doubling; its Base64 lines and part
                // header lines never begin with a dot.
                if (attachments.Count > 0)
                {
                   Write(sb.ToString());
                }

                //send ending carriage return, CRLF, and PERIOD
                sendString = "\r\n.\r\n";
                // The leading CRLF ends the last line, and the lone dot then closes the data; 250
                // means the message was accepted.
                Write(sendString);
                recString = Response();
                if(recString.Substring(0, 3) != "250")
                    throw new SmtpException(recString);

                // QUIT
                sendString = "QUIT" + "\r\n";
                Write(sendString);
                recString = Response();
                // The QUIT reply is accepted if 221 appears anywhere in it, not only at its start.
                if(recString.IndexOf("221") == -1)
                    throw new SmtpException(recString);
            }
            catch(Exception e) 
            {
                throw e;
            }
        }

        /// <summary>
        /// Each message is encoded as ISO-8859-1 and written in one call; characters outside that
        /// set become question marks through the encoding's default fallback. GetBytes replaces the
        /// 1024-byte array, so that array does not limit message length.
        /// </summary>
        public void Write(string message)
        {
            // iso-8859-1, the charset that a mail with attachments declares.
            Encoding encoder = Encoding.GetEncoding("iso-8859-1");
            byte[] buffer= new byte[1024];
            buffer = encoder.GetBytes(message);
            NetworkStream stream = GetStream();
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns what a single Read delivers, at most 1024 bytes decoded as ASCII, and an empty
        /// string when the server has closed the connection.
        /// </summary>
        public string Response()
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] serverbuff = new Byte[1024];
            NetworkStream stream = GetStream();
            int count = stream.Read(serverbuff, 0, 1024);
            if(count == 0)
                return "";
            return encoding.GetString(serverbuff, 0, count);
        }

        /// <summary>
        /// Null passes through unchanged; otherwise every CR and LF is removed, so "a\r\nb" becomes
        /// "ab".
        /// </summary>
        private static string StripLineBreaks(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\r", "").Replace("\n", "");
        }
    }
}
