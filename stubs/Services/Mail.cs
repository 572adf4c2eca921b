// Stand-in for the web services (twitter, twitpic, tinyurl, geonames, brightkite, update server)
// and the mail server, for running and testing the client here. This file: the mail server, which
// answers each command with exactly one reply line (the client reads one reply per command) and
// keeps each message as a file in the mail folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Services
{
    public partial class StandIn
    {
        void Converse(TcpClient client)
        {
            var t = new Session { S = client.GetStream() };
            t.S.ReadTimeout = 120000;
            string line, user = null, from = null;
            var to = new List<string>();
            int state = 0; // 1: user name expected, 2: password expected, 3: signed in
            Say(t, "220 127.0.0.1 stand-in mail server ready");
            while ((line = t.Read("\r\n")) != null)
            {
                string cmd = line.Trim().ToUpperInvariant();
                Console.WriteLine("SMTP < " + (state == 1 || state == 2 || cmd.StartsWith("AUTH LOGIN ") ? "(credentials)" : line));
                if (state == 1) { user = Unbase64(line); state = 2; Say(t, "334 UGFzc3dvcmQ6"); }
                else if (state == 2)
                {
                    // A wrong user name or password ends the session at once after the 535 reply,
                    // whereas a real SMTP server keeps the connection open so the client can try
                    // AUTH again.
                    if (user != mailUser || Unbase64(line) != mailPassword) { Say(t, "535 5.7.8 Authentication failed"); return; }
                    state = 3;
                    Say(t, "235 2.7.0 Authentication successful");
                }
                else if (cmd.StartsWith("HELO") || cmd.StartsWith("EHLO")) Say(t, "250 127.0.0.1 hello");
                else if (cmd == "AUTH LOGIN") { state = 1; Say(t, "334 VXNlcm5hbWU6"); }
                else if (cmd.StartsWith("AUTH LOGIN ")) { user = Unbase64(line.Trim().Substring(11)); state = 2; Say(t, "334 UGFzc3dvcmQ6"); }
                else if (cmd.StartsWith("AUTH")) Say(t, "504 5.5.4 Only AUTH LOGIN");
                else if (cmd == "QUIT") { Say(t, "221 2.0.0 Bye"); return; }
                else if (cmd == "NOOP") Say(t, "250 OK");
                else if (cmd == "RSET") { from = null; to.Clear(); Say(t, "250 OK"); }
                else if (state != 3) Say(t, "530 5.7.0 Authentication required");
                else if (cmd.StartsWith("MAIL FROM:")) { from = line.Trim().Substring(10).Trim(); to.Clear(); Say(t, "250 OK"); }
                else if (cmd.StartsWith("RCPT TO:"))
                {
                    if (from == null) Say(t, "503 5.5.1 MAIL first");
                    else { to.Add(line.Trim().Substring(8).Trim()); Say(t, "250 OK"); }
                }
                else if (cmd == "DATA")
                {
                    if (to.Count == 0) { Say(t, "503 5.5.1 RCPT first"); continue; }
                    Say(t, "354 End data with <CR><LF>.<CR><LF>");
                    t.Pending = "\r\n" + t.Pending; // so that an empty message ends at once
                    string message = t.Read("\r\n.\r\n");
                    if (message == null) return;
                    message = message.Replace("\r\n..", "\r\n.").Substring(2) + "\r\n";
                    // The message is only written to a file in the mail folder, and nothing is
                    // delivered to the recipients named in RCPT TO as a real mail server would do.
                    string file = Save(message);
                    Console.WriteLine("SMTP message from {0} to {1}, {2} bytes, saved as {3}", from, string.Join(", ", to), message.Length, file);
                    from = null;
                    to.Clear();
                    Say(t, "250 OK queued as " + Path.GetFileName(file));
                }
                else Say(t, "500 5.5.2 Command not recognized");
            }
        }

        static void Say(Session t, string line)
        {
            t.Write(line + "\r\n");
            Console.WriteLine("SMTP > " + line);
        }

        static string Unbase64(string s)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(s.Trim())); }
            catch (FormatException) { return null; }
        }

        string Save(string message)
        {
            lock (mailFolder)
            {
                Directory.CreateDirectory(mailFolder);
                string file;
                do file = Path.Combine(mailFolder, "mail-" + (++mailCount) + ".eml"); while (File.Exists(file));
                File.WriteAllText(file, message, Latin1);
                return file;
            }
        }
    }
}
