// Stand-in for the web services (twitter, twitpic, tinyurl, geonames, brightkite, update server)
// and the mail server, for running and testing the client here.
// Usage: mono Services.exe [http-port=8080] [smtp-port=25, 0 for none] [mail-folder=mail beside the exe]
using System;
using System.IO;
using System.Threading;

namespace Services
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            int httpPort = args.Length > 0 ? int.Parse(args[0]) : 8080, smtpPort = args.Length > 1 ? int.Parse(args[1]) : 25;
            string mail = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(dir, "mail"));
            var standIn = new StandIn(Path.Combine(dir, "data.xml"), mail);
            standIn.Start(httpPort, smtpPort);
            Console.WriteLine("Stand-in services on http://127.0.0.1:{0}/ (twitter, twitpic, tinyurl, geonames, brightkite, updates)", httpPort);
            Console.WriteLine(smtpPort == 0 ? "No mail server" : "Mail server on 127.0.0.1:" + smtpPort + ", messages kept in " + mail);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
