// Stand-in for the web services (twitter, twitpic, tinyurl, geonames, brightkite, update server)
// and the mail server, for running and testing the client here. Every answer is computed from
// in-memory state seeded from data.xml and changed by the requests. This file: state, data file,
// the HTTP server and the helpers shared by the services.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Services
{
    public partial class StandIn : IDisposable
    {
        class User { public int Id; public string Screen, Name, Password, Location; public HashSet<int> Follows = new HashSet<int>(); }
        // A status, or a direct message when To is set.
        class Post { public long Id; public User Author, To; public string Text, Source; public DateTime At; public HashSet<int> FavBy = new HashSet<int>(); }
        class Place { public string Id, Name, Country, Code, Number, Street, Town, Admin; public double Lat, Lng; }
        // One user's check-ins and notes at one place (brightkite).
        class Mark { public User U; public Place P; public int Checkins; public List<string> Notes = new List<string>(); }
        class Pic { public byte[] Data; public string Type, Message; public User By; }
        class Reply { public int Code; public string Type; public byte[] Body; public string Header, Value; }
        class Request
        {
            public string Method, Url;
            public byte[] Body;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Header(string name) { string v; return Headers.TryGetValue(name, out v) ? v : ""; }
        }

        // Text read from a connection, bytes kept one to one as Latin-1 chars.
        class Session
        {
            public NetworkStream S;
            public string Pending = "";
            readonly byte[] buffer = new byte[65536];

            // Text up to the next end marker, reading as needed; null when the other side has gone.
            public string Read(string end)
            {
                int from = 0, i;
                while ((i = Pending.IndexOf(end, from, StringComparison.Ordinal)) < 0)
                {
                    from = Math.Max(0, Pending.Length - end.Length + 1);
                    if (!More()) return null;
                }
                string text = Pending.Substring(0, i);
                Pending = Pending.Substring(i + end.Length);
                return text;
            }

            public string Take(int n)
            {
                while (Pending.Length < n) if (!More()) throw new EndOfStreamException("Request body cut short");
                string text = Pending.Substring(0, n);
                Pending = Pending.Substring(n);
                return text;
            }

            bool More()
            {
                int n = S.Read(buffer, 0, buffer.Length);
                if (n > 0) Pending += Latin1.GetString(buffer, 0, n);
                return n > 0;
            }

            public void Write(string text) { byte[] b = Latin1.GetBytes(text); S.Write(b, 0, b.Length); }
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        const string DateFormat = "ddd MMM dd HH:mm:ss '+0000' yyyy";

        readonly List<User> users = new List<User>();
        readonly List<Post> posts = new List<Post>();
        readonly List<Place> places = new List<Place>();
        readonly List<Mark> marks = new List<Mark>();
        readonly List<Pic> pics = new List<Pic>();
        readonly List<string> urls = new List<string>();
        readonly Dictionary<string, string> versions = new Dictionary<string, string>();
        readonly string mailFolder, mailUser, mailPassword;
        readonly object gate = new object();
        // Ids grow across restarts too (a hundred a second), since the client keeps the newest id it saw.
        long lastId = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * 100;
        int mailCount;
        string host; // Host header of the request being answered, for the URLs in the answers
        TcpListener http, smtp;

        public StandIn(string dataFile, string mailFolder)
        {
            this.mailFolder = mailFolder;
            var doc = new XmlDocument();
            doc.Load(dataFile);
            XmlElement root = doc.DocumentElement;
            DateTime now = Second(DateTime.UtcNow);
            foreach (XmlElement e in root.SelectNodes("user"))
                users.Add(new User { Id = int.Parse(A(e, "id"), Inv), Screen = A(e, "screen_name"), Name = A(e, "name"), Password = A(e, "password"), Location = A(e, "location") });
            foreach (XmlElement e in root.SelectNodes("user"))
                foreach (string f in A(e, "follows").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    Known(A(e, "screen_name")).Follows.Add(Known(f).Id);
            var seeds = new List<Post>();
            foreach (XmlElement e in root.SelectNodes("status|message"))
                seeds.Add(new Post
                {
                    Author = Known(A(e, "from")), To = e.Name == "message" ? Known(A(e, "to")) : null,
                    Text = e.InnerText, Source = A(e, "source"), At = now.AddMinutes(-double.Parse(A(e, "minutesAgo"), Inv))
                });
            foreach (Post p in seeds.OrderBy(p => p.At)) { p.Id = ++lastId; posts.Add(p); }
            foreach (XmlElement e in root.SelectNodes("place"))
                places.Add(new Place
                {
                    Id = A(e, "id"), Name = A(e, "name"), Country = A(e, "countryName"), Code = A(e, "countryCode"),
                    Lat = double.Parse(A(e, "lat"), Inv), Lng = double.Parse(A(e, "lng"), Inv),
                    Number = A(e, "streetNumber"), Street = A(e, "street"), Town = A(e, "placename"), Admin = A(e, "adminName1")
                });
            foreach (XmlElement e in root.SelectNodes("checkin"))
                marks.Add(new Mark { U = Known(A(e, "user")), P = places.First(p => p.Id == A(e, "place")), Checkins = int.Parse(A(e, "count"), Inv) });
            foreach (XmlElement e in root.SelectNodes("version"))
                versions[A(e, "name")] = e.InnerText.Trim();
            var mail = (XmlElement)root.SelectSingleNode("mail");
            mailUser = A(mail, "user");
            mailPassword = A(mail, "password");
        }

        public void Start(int httpPort, int smtpPort)
        {
            http = Listen(httpPort);
            Background(() => Accept(http, ServeHttp));
            if (smtpPort == 0) return;
            smtp = Listen(smtpPort);
            Background(() => Accept(smtp, Converse));
        }

        public void Dispose()
        {
            foreach (TcpListener l in new[] { http, smtp })
                try { if (l != null) l.Stop(); } catch (Exception) { }
        }

        static TcpListener Listen(int port)
        {
            // Only the loopback address is bound, so the client has to run on the same machine,
            // whereas the real services it stands in for are reached over the internet.
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            return l;
        }

        static void Background(ThreadStart run) { new Thread(run) { IsBackground = true }.Start(); }

        // One thread per connection; ends when the listener is stopped.
        static void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                Background(() => { using (c) try { serve(c); } catch (Exception e) { Console.WriteLine("Connection ended: " + e.Message); } });
            }
        }

        // A small HTTP/1.1 server, one request per connection. (Mono's HttpListener answers 411 to
        // a POST without Content-Length, which is what HttpWebRequest sends for a POST with no body.)
        void ServeHttp(TcpClient client)
        {
            var t = new Session { S = client.GetStream() };
            t.S.ReadTimeout = 60000;
            string head = t.Read("\r\n\r\n");
            if (head == null) return;
            string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None), first = lines[0].Split(' ');
            var q = new Request { Method = first[0], Url = first.Length > 1 ? first[1] : "/" };
            foreach (string line in lines.Skip(1))
                if (line.IndexOf(':') > 0) q.Headers[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
            if (string.Equals(q.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase)) t.Write("HTTP/1.1 100 Continue\r\n\r\n");
            var body = new StringBuilder();
            Reply r = null;
            try
            {
                if (q.Header("Transfer-Encoding").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                    for (int n; (n = Convert.ToInt32(t.Read("\r\n").Split(';')[0].Trim(), 16)) > 0; t.Read("\r\n")) body.Append(t.Take(n));
                else if (q.Header("Content-Length").Length > 0) body.Append(t.Take(int.Parse(q.Header("Content-Length"), Inv)));
            }
            catch (FormatException) { r = Text(400, "Bad request body"); }
            q.Body = Latin1.GetBytes(body.ToString());
            try { if (r == null) lock (gate) r = Route(q); }
            catch (Exception e) { r = Text(500, e.GetType().Name + ": " + e.Message); }
            Console.WriteLine("HTTP {0} {1} -> {2}", q.Method, q.Url, r.Code);
            // Every reply carries Connection: close and the socket is closed after it, so the
            // HTTP/1.1 default of keep-alive is never offered and clients open a new connection
            // for each request.
            t.Write("HTTP/1.1 " + r.Code + " " + Phrase(r.Code) + "\r\nContent-Type: " + r.Type + "\r\nContent-Length: " + r.Body.Length
                + (r.Header == null ? "" : "\r\n" + r.Header + ": " + r.Value) + "\r\nConnection: close\r\n\r\n");
            if (q.Method != "HEAD") t.S.Write(r.Body, 0, r.Body.Length);
        }

        static string Phrase(int code)
        {
            switch (code)
            {
                case 200: return "OK";
                case 301: return "Moved Permanently";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                default: return "Internal Server Error";
            }
        }

        Reply Route(Request q)
        {
            // Scheme and host are stripped from an absolute URL, and the service is then chosen by
            // the first path segment: /twitter/statuses/friends_timeline.xml goes to Twitter with
            // rest set to statuses/friends_timeline.xml, while the real services each live on
            // their own host name.
            string raw = Regex.Replace(q.Url, "^https?://[^/]*", ""), query = "";
            int mark = raw.IndexOf('?');
            string path = mark < 0 ? raw : raw.Substring(0, mark);
            if (mark >= 0) query = raw.Substring(mark + 1);
            var qs = new Dictionary<string, string>();
            foreach (string pair in query.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (pair.Length > 0) qs[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            host = q.Header("Host");
            Match m = Regex.Match(path, "^/([^/]*)/?(.*)$");
            string rest = m.Groups[2].Value;
            switch (m.Groups[1].Value)
            {
                case "twitter": return Twitter(q, rest, qs);
                case "twitpic": return Twitpic(q, rest);
                case "tinyurl": return Tinyurl(rest, query);
                case "geonames": return Geonames(rest, qs);
                case "brightkite": return Brightkite(q, rest, qs);
                case "updates":
                    Match v = Regex.Match(rest, @"^versions/(.+)\.xml$");
                    string version;
                    if (v.Success && versions.TryGetValue(v.Groups[1].Value, out version)) return Xml(E("version", version));
                    break;
            }
            return NotFound();
        }

        // Basic authentication against the users of the data file; null when missing or wrong.
        User SignedIn(Request q)
        {
            string h = q.Header("Authorization"), pair;
            if (!h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim())); }
            catch (FormatException) { return null; }
            int colon = pair.IndexOf(':');
            return colon < 0 ? null : Check(pair.Substring(0, colon), pair.Substring(colon + 1));
        }

        // The user of that screen name (any case) when the password is theirs, else null.
        User Check(string name, string password)
        {
            User u = users.FirstOrDefault(x => string.Equals(x.Screen, name, StringComparison.OrdinalIgnoreCase));
            return u != null && u.Password == password ? u : null;
        }

        // By screen name (any case) or numeric id.
        User FindUser(string name)
        {
            return users.FirstOrDefault(u => string.Equals(u.Screen, name, StringComparison.OrdinalIgnoreCase) || u.Id.ToString(Inv) == name);
        }

        User Known(string name)
        {
            User u = FindUser(name);
            if (u == null) throw new InvalidDataException("data file names an unknown user: " + name);
            return u;
        }

        static string A(XmlElement e, string name) { return e.GetAttribute(name); }

        static DateTime Second(DateTime t) { return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc); }

        // <tag>value</tag>, XML-escaped, without characters XML cannot carry.
        static string E(string tag, object value)
        {
            string s = Regex.Replace(Convert.ToString(value, Inv) ?? "", @"[\x00-\x08\x0B\x0C\x0E-\x1F]", "");
            return "<" + tag + ">" + SecurityElement.Escape(s) + "</" + tag + ">";
        }

        static Reply Make(int code, string type, byte[] body) { return new Reply { Code = code, Type = type, Body = body }; }
        static Reply Text(int code, string text) { return Make(code, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text)); }
        static Reply NotFound() { return Text(404, "Not found"); }
        static Reply Xml(string xml) { return Make(200, "application/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + xml)); }
        static Reply Challenge(string realm)
        {
            Reply r = Text(401, "Could not authenticate you.");
            r.Header = "WWW-Authenticate";
            r.Value = "Basic realm=\"" + realm + "\"";
            return r;
        }

        // A 16x16 PNG filled with a colour derived from the user id.
        static byte[] Png(int id)
        {
            using (var bitmap = new Bitmap(16, 16))
            using (var stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.FromArgb(60 + id * 67 % 180, 60 + id * 131 % 180, 60 + id * 197 % 180));
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
