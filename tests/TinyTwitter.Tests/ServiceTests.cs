/*
 * Runs the client library's service calls over HTTP and SMTP against a local StandIn server,
 * checking what each call returns and what it leaves in shared state. The constructor starts a
 * fresh StandIn per test on a port the OS just handed out and points every static service address
 * at it. Dispose stops it, clears the active-call environment variable and deletes the per-test
 * mail folder, so no test depends on another's order. Status lists share one FollowersList field
 * by reference, which is where users met in a timeline are looked up.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Services;
using TinyTwitter.Client;
using TinyTwitter.Common;
using TinyTwitter.Data;
using Xunit;

namespace TinyTwitter.Tests
{
    /// <summary>
    /// The library's service calls against the web services' stand-in, started afresh for each
    /// test on a free port, with the service addresses pointed at it as Program.Main does.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The message the client raises for any failed authenticated call here, including unknown
        /// users, ids and places, not just wrong passwords.
        /// </summary>
        private const string Invalid = "Your credentials appear to be invalid!";
        private static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
        /// <summary>
        /// A per-instance mail folder: the "N" format gives 32 hex digits with no hyphens, so
        /// parallel instances never share a folder, and Dispose removes it.
        /// </summary>
        private readonly string mail = Path.Combine(Path.GetTempPath(), "tt-mail-" + Guid.NewGuid().ToString("N"));
        private readonly StandIn standIn;
        private readonly string host;
        /// <summary>
        /// Passed by ref into every StatusList from NewList, so users gathered while reading a
        /// timeline land here and GetUser can resolve a status's UserId.
        /// </summary>
        private FollowersList followers = new FollowersList(60);

        public ServiceTests()
        {
            int port = FreePort();
            standIn = new StandIn(DataFile, mail);
            standIn.Start(port, 0);
            host = "http://127.0.0.1:" + port;
            // All six services go to sub-paths of the one host; because xUnit builds a new
            // instance per test, a test that repoints an address, as the error and proxy tests do,
            // is undone here for the next one.
            Lookup.ServiceAddresses.Twitter = host + "/twitter";
            Lookup.ServiceAddresses.TwitPic = host + "/twitpic";
            Lookup.ServiceAddresses.Tinyurl = host + "/tinyurl";
            Lookup.ServiceAddresses.GeoNames = host + "/geonames";
            Lookup.ServiceAddresses.BrightKite = host + "/brightkite";
            Lookup.ServiceAddresses.Updates = host + "/updates";
        }

        public void Dispose()
        {
            standIn.Dispose();
            // Cleared here as well as inside the test that sets it, so a failed assertion before
            // that reset cannot leave later tests making no requests.
            Environment.SetEnvironmentVariable("PHONE_ACTIVE_CALL_COUNT", null);
            if (Directory.Exists(mail))
                Directory.Delete(mail, true);
        }

        internal static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port; the listener is stopped right away so
            // StandIn can bind the same number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private StatusList NewList()
        {
            return new StatusList(ref followers, 60);
        }

        [Fact]
        public void TimelineUpdateTakesOnlyNewItemsNewestFirstAndMovesItsMarkers()
        {
            StatusList timeline = NewList();
            ulong id = 0;
            string stamp = string.Empty;
            // The first update takes all five timeline posts and moves id and stamp to the newest
            // one, which later calls start from.
            Assert.Equal(5, timeline.Update("alice", "secret", "", -1, ref id, ref stamp));
            Assert.Equal(new[] { "bob", "carol", "alice", "carol", "bob" }, timeline.Select(s => s.ScreenName));
            // Pairs each item with the next one; every pair must have a strictly smaller second
            // id, so the list is newest first with no repeats.
            Assert.True(timeline.Zip(timeline.Skip(1), (a, b) => a.Id > b.Id).All(x => x));
            Assert.Equal(timeline[0].Id, id);
            Assert.Equal(timeline[0].CreatedAt, stamp);
            Assert.Equal("Reading the notes at [1] before lunch", timeline[0].Text);
            Assert.Equal("http://example.com/docs?page=2&lang=en", timeline[0].Links[0]);
            Assert.Equal("web", timeline[0].Source);
            Assert.Equal("bob", followers.GetUser(timeline[0].UserId).ScreenName);

            // Waits over a second so bob's new post is created in a later second than the stamp
            // saved by the first update.
            System.Threading.Thread.Sleep(1100);
            TwitterAPI.SendUpdate("bob", "bobpass", "fish & chips for @alice", "", -1);
            // Only the one new post comes back, it goes on top (count 5 + 1 = 6), and id moves to
            // it.
            Assert.Equal(1, timeline.Update("alice", "secret", "", -1, ref id, ref stamp));
            Assert.Equal(6, timeline.Count);
            Assert.Equal("fish & chips for @alice", timeline[0].Text);
            Assert.Equal("tinytwitter", timeline[0].Source);
            Assert.Equal(timeline[0].Id, id);
        }

        [Fact]
        public void RepliesAndDirectMessagesMergeByDateAndADirectUpdateArrives()
        {
            StatusList inbox = NewList();
            ulong replyId = 0, inboxId = 0;
            string replyStamp = string.Empty, inboxStamp = string.Empty;
            // Two replies and one direct message land in a single list, ordered by date rather
            // than by the call that fetched them.
            Assert.Equal(2, inbox.UpdateReplies("alice", "secret", "", -1, ref replyId, ref replyStamp));
            Assert.Equal(1, inbox.UpdateInbox("alice", "secret", "", -1, ref inboxId, ref inboxStamp));
            Assert.Equal(new[] { "carol", "bob", "dave" }, inbox.Select(s => s.ScreenName));
            // Type 1 marks the direct message; inboxId matching index 1 confirms which item came
            // from UpdateInbox.
            Assert.Equal(new[] { 0, 1, 0 }, inbox.Select(s => s.Type));
            Assert.Equal("Hey @Alice, fish & chips <3", inbox[2].Text);
            Assert.Equal(inbox[1].Id, inboxId);

            System.Threading.Thread.Sleep(1100);
            // An update starting with "d alice" reaches alice as a direct message with that prefix
            // removed, not as a reply, so UpdateReplies finds nothing.
            TwitterAPI.SendUpdate("bob", "bobpass", "d alice ping & pong", "", -1);
            Assert.Equal(0, inbox.UpdateReplies("alice", "secret", "", -1, ref replyId, ref replyStamp));
            Assert.Equal(1, inbox.UpdateInbox("alice", "secret", "", -1, ref inboxId, ref inboxStamp));
            Assert.Equal("ping & pong", inbox[0].Text);
            Assert.Equal(1, inbox[0].Type);
            Assert.Equal(inbox[0].Id, inboxId);
        }

        [Fact]
        public void UserTimelineAddsOnlyPostsNewerThanItsTopItem()
        {
            StatusList bobs = NewList();
            Assert.True(bobs.UpdateUserTimeline("alice", "secret", "bob", "", -1));
            Assert.Equal(2, bobs.Count);
            // A second call with nothing newer than the top item returns false and leaves the list
            // unchanged.
            Assert.False(bobs.UpdateUserTimeline("alice", "secret", "bob", "", -1));

            TwitterAPI.SendUpdate("bob", "bobpass", "again", "", -1);
            Assert.True(bobs.UpdateUserTimeline("alice", "secret", "bob", "", -1));
            Assert.Equal(new[] { "again", "Reading the notes at [1] before lunch", "An old post from twenty days ago" }, bobs.Select(s => s.Text));
            // A cache smaller than the posts that arrive keeps the newest.
            StatusList small = new StatusList(ref followers, 1);
            Assert.True(small.UpdateUserTimeline("alice", "secret", "bob", "", -1));
            Assert.Equal(new[] { "again" }, small.Select(s => s.Text));
        }

        [Fact]
        public void FollowAndUnfollowChangeTheFriendsList()
        {
            Assert.Equal(2, new FollowersList(60).Fetch("alice", "secret", "", -1));
            TwitterAPI.Follow("alice", "secret", "", -1, "dave");
            FollowersList friends = new FollowersList(60);
            Assert.Equal(3, friends.Fetch("alice", "secret", "", -1));
            Assert.Equal("Dave Diaz", friends.Cast<User>().Single(u => u.ScreenName == "dave").Name);
            Assert.StartsWith(host + "/twitter/", friends[0].ProfileImageUrl);

            TwitterAPI.UnFollow("alice", "secret", "", -1, "dave");
            Assert.Equal(2, new FollowersList(60).Fetch("alice", "secret", "", -1));
            // Following an unknown user surfaces as the generic credentials message.
            Assert.Equal(Invalid, Assert.Throws<Exception>(() => TwitterAPI.Follow("alice", "secret", "", -1, "nobody")).Message);
        }

        [Fact]
        public void FavoriteAndLocationArePosted()
        {
            StatusList timeline = NewList();
            ulong id = 0;
            string stamp = string.Empty;
            timeline.Update("alice", "secret", "", -1, ref id, ref stamp);
            Assert.Contains("<id>" + id + "</id>", TwitterAPI.Favorite("alice", "secret", "", -1, id.ToString()));
            Assert.Equal(Invalid, Assert.Throws<Exception>(() => TwitterAPI.Favorite("alice", "secret", "", -1, "999999")).Message);

            TwitterAPI.SendLocation("alice", "secret", "", -1, "Near 400 Pine St (47.606 -122.332)");
            Assert.Contains("<location>Near 400 Pine St (47.606 -122.332)</location>", TwitterAPI.GetUserTimeline("bob", "bobpass", "alice", "", -1));
            // Over a kilobyte of two-byte characters and spaces: the answer is read in blocks.
            string far = string.Concat(Enumerable.Repeat("é ", 700)).Trim();
            TwitterAPI.SendLocation("alice", "secret", "", -1, far);
            Assert.Contains("<location>" + far + "</location>", TwitterAPI.GetUserTimeline("bob", "bobpass", "alice", "", -1));
        }

        [Fact]
        public void ErrorsReadAsTheirMessagesAndACallInProgressMakesNoRequest()
        {
            ulong id = 0;
            string stamp = string.Empty;
            // A wrong password and a protected or unknown user's timeline each surface as a plain
            // Exception whose message is the text shown to the user.
            Assert.Equal(Invalid, Assert.Throws<Exception>(() => NewList().Update("alice", "wrong", "", -1, ref id, ref stamp)).Message);
            Assert.Equal(Invalid, Assert.Throws<Exception>(() => TwitterAPI.SendUpdate("alice", "wrong", "hi", "", -1)).Message);
            Assert.Equal("You are not authorized to view nobody's timeline; it appears to be protected.",
                Assert.Throws<Exception>(() => NewList().UpdateUserTimeline("alice", "secret", "nobody", "", -1)).Message);

            // Nothing listens on port 1: a request would fail with "Check your connection".
            Lookup.ServiceAddresses.Twitter = "http://127.0.0.1:1/twitter";
            // With the variable at "1" the calls return at once: Update reports 0 new items and
            // Follow an empty string, and the unreachable port 1 never raises an error.
            Environment.SetEnvironmentVariable("PHONE_ACTIVE_CALL_COUNT", "1");
            Assert.Equal(0, NewList().Update("alice", "secret", "", -1, ref id, ref stamp));
            Assert.Equal(string.Empty, TwitterAPI.Follow("alice", "secret", "", -1, "dave"));
            Environment.SetEnvironmentVariable("PHONE_ACTIVE_CALL_COUNT", null);
            // Once the variable is cleared the same Follow does reach port 1 and fails with the
            // connection message.
            Assert.Equal("Check your connection", Assert.Throws<Exception>(() => TwitterAPI.Follow("alice", "secret", "", -1, "dave")).Message);
        }

        [Fact]
        public void TwitPicUploadAnswersTheAddressOfThePicture()
        {
            string picture = Path.Combine(Path.GetTempPath(), "tt-upload.png");
            File.WriteAllBytes(picture, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4, 5 });
            // Three uploads in a row each give an address whose download matches the file's bytes
            // exactly.
            for (int i = 0; i < 3; i++)
            {
                string url = TwitPicAPI.Upload("alice", "secret", "", -1, picture, "look & see");
                Assert.StartsWith(host + "/twitpic/", url);
                Assert.Equal(File.ReadAllBytes(picture), new WebClient().DownloadData(url));
            }
            // The upload has let go of the file.
            using (new FileStream(picture, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            // A failed upload raises TwitPicException rather than a plain Exception, with its own
            // message prefix.
            TwitPicException failed = Assert.Throws<TwitPicException>(() => TwitPicAPI.Upload("alice", "wrong", "", -1, picture, "x"));
            Assert.StartsWith("TwitPic Error: ", failed.Message);
            // With a proxy set, the upload goes through it: the stand-in answers for the host asked for.
            Lookup.ServiceAddresses.TwitPic = "http://twitpic.invalid/twitpic";
            Assert.StartsWith("http://twitpic.invalid/twitpic/", TwitPicAPI.Upload("alice", "secret", "127.0.0.1", new Uri(host).Port, picture, "via proxy"));
            File.Delete(picture);
        }

        [Fact]
        public void TinyurlShrinksToAnAddressThatRedirects()
        {
            string longUrl = "http://maps.live.com/default.aspx?cp=47.6~-122.3&style=o";
            string shortUrl = TinyurlAPI.Shrink(longUrl);
            Assert.StartsWith(host + "/tinyurl/", shortUrl);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(shortUrl);
            // Turned off so the response is the redirect itself and its Location header can be
            // read.
            request.AllowAutoRedirect = false;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                Assert.Equal(longUrl, response.Headers["Location"]);
        }

        [Fact]
        public void LocationLookupsNameTheNearestPlace()
        {
            using (FrmLocation location = new FrmLocation(new Settings("location-test.xml"), null))
            {
                Assert.Equal("Seattle", location.FetchPlace("47.61", "-122.33"));
                // The place name is followed by its country, and the address below joins its parts
                // with single spaces.
                Assert.Equal("Portland United States", location.FetchPlaceName("45.5", "-122.7"));
                Assert.Equal("400 Pine St Seattle Washington US", location.FetchAddress("47.60", "-122.30"));
            }
        }

        [Fact]
        public void BrightKiteCheckinsAndNotesShowInThePlacemarks()
        {
            // Place "3" gets one check-in and one note, each counted in the placemarks; unknown
            // place "99" fails with the credentials message.
            BrightKiteAPI.Checkin("bob", "bobpass", "", -1, "3");
            BrightKiteAPI.SendNote("bob", "bobpass", "", -1, "3", "rain & more rain");
            string placemarks = BrightKiteAPI.GetPlacemarks("bob", "bobpass", "", -1);
            Assert.Contains("<name>Vancouver</name>", placemarks);
            Assert.Contains("<checkins>1</checkins>", placemarks);
            Assert.Contains("<notes>1</notes>", placemarks);
            Assert.Equal(Invalid, Assert.Throws<Exception>(() => BrightKiteAPI.Checkin("bob", "bobpass", "", -1, "99")).Message);
        }

        [Fact]
        public void VersionCheckReadsThePublishedVersion()
        {
            Assert.Equal("1.0.1", TwitterAPI.GetCurrentVersion("windows_mobile").ToString());
            // A platform with no published version fails like a lost connection.
            Assert.Equal("Check your connection", Assert.Throws<Exception>(() => TwitterAPI.GetCurrentVersion("unknown")).Message);
        }

        [Fact]
        public void MailArrivesWithItsAttachment()
        {
            string attachment = Path.Combine(Path.GetTempPath(), "tt-attachment.jpg");
            File.WriteAllBytes(attachment, new byte[] { 1, 2, 3, 250, 251, 252 });
            string message = SendMail("Note: meet at 3pm\r\nat the cafe", attachment);
            Assert.Contains("Subject: A picture", message);
            Assert.Contains("To: bob@mail.example", message);
            // The part's headers end with an empty line, so a first line with a colon stays body.
            Assert.Contains("--mailboundary\r\nContent-Type: text/plain\r\n\r\nNote: meet at 3pm\r\nat the cafe", message);
            Assert.Contains("filename=tt-attachment.jpg", message);
            Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(attachment)), message);
            File.Delete(attachment);
        }

        [Fact]
        public void MailWithoutAttachmentEndsItsHeadersBeforeTheBody()
        {
            string message = SendMail("Note: meet at 3pm\r\nat the cafe");
            Assert.DoesNotContain("mailboundary", message);
            // With no attachment the message is not multipart: the body follows a blank line after
            // the headers and is followed by two line breaks.
            Assert.EndsWith("From: sender@mail.example\r\nContent-Type: text/plain\r\n\r\nNote: meet at 3pm\r\nat the cafe\r\n\r\n", message);
        }

        [Fact]
        public void MailKeepsALineOfADotAndLatinText()
        {
            // A line holding only a dot would end the SMTP DATA section, so it must come through
            // intact, as must the accented letters.
            string message = SendMail("Menu:\r\n.\r\ncafé crème");
            Assert.EndsWith("Content-Type: text/plain\r\n\r\nMenu:\r\n.\r\ncafé crème\r\n\r\n", message);
        }

        private string SendMail(string body, params string[] attachments)
        {
            // A second StandIn for mail, writing to the same folder; the using block stops it
            // before the file is read.
            using (StandIn mailServer = new StandIn(DataFile, mail))
            {
                mailServer.Start(FreePort(), 25);
                Smtp smtp = new Smtp();
                smtp.server = "127.0.0.1";
                smtp.from = "sender@mail.example";
                smtp.user = "sender@mail.example";
                smtp.password = "SMTP_PASSWORD";
                smtp.to.Add("bob@mail.example");
                smtp.subject = "A picture";
                smtp.bodyText = body;
                smtp.attachments.AddRange(attachments);
                smtp.Send();
                smtp.Close();
            }
            // Each test sends one mail, so the folder holds exactly one file. Code page 28591 is
            // Latin-1, which maps each byte to one char, so the raw bytes can be compared as text.
            return File.ReadAllText(Directory.GetFiles(mail).Single(), System.Text.Encoding.GetEncoding(28591));
        }
    }
}
