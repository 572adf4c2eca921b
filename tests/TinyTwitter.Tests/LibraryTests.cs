/*
 * Unit tests for the client's data layer that round-trip settings and cached lists through temp
 * files and check status-text parsing, timestamp wording and the followers cap. Status builds each
 * test item, dating it with TwitterDate. CaptureNativeOutput catches what the SMS call writes by
 * pointing the process's file descriptor 1 at a file through libc. Each test deletes the files it
 * creates once its assertions pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using TinyTwitter.Common;
using TinyTwitter.Data;
using Xunit;

namespace TinyTwitter.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// The invariant culture keeps the day and month names English on any machine, so the
        /// parser reading CreatedAt sees the same layout everywhere.
        /// </summary>
        internal static string TwitterDate(DateTime utc)
        {
            return utc.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", CultureInfo.InvariantCulture);
        }

        private static StatusItem Status(ulong id, string screenName, string text)
        {
            StatusItem item = new StatusItem();
            item.Id = id;
            // The user id is derived from the status id, so status 2 gets user 102.
            item.UserId = id + 100;
            item.ScreenName = screenName;
            // Status 2 is dated two minutes before now and status 1 one minute, so a higher id
            // here means an older status.
            item.CreatedAt = TwitterDate(DateTime.UtcNow.AddMinutes(-(int)id));
            item.Text = text;
            item.Source = "web";
            return item;
        }

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            // The settings file is deleted first, so the key is missing and the caller's fallback
            // comes back.
            Settings settings = ScreensTests.NewSettings("settings-test.xml");
            Assert.Equal("fallback", settings.GetSetting("UserName", "fallback"));
            settings.SetSetting("UserName", "alice");
            settings.SetSetting("RememberMe", "true");
            settings.SetSetting("Password", "");
            // UpdateFile writes the values to disk; ReadBack then reads them with a fresh Settings
            // and deletes the file.
            settings.UpdateFile();

            Settings again = ScreensTests.ReadBack("settings-test.xml");
            Assert.Equal("alice", again.GetSetting("UserName", ""));
            Assert.Equal("true", again.GetSetting("RememberMe", ""));
            // An empty value reads as the caller's default.
            Assert.Equal("none", again.GetSetting("Password", "none"));
        }

        [Fact]
        public void StatusListGoesThroughTheCacheFileAndBack()
        {
            string file = Path.GetTempFileName();
            StatusList list = new StatusList(60);
            list.Add(Status(2, "bob", "see http://example.org/a and @carol"));
            list.Add(Status(1, "carol", "hello @alice"));
            list.Serialize(file);

            StatusList read = new StatusList(60);
            read.Deserialize(file);
            Assert.Equal(2, read.Count);
            Assert.Equal(2UL, read[0].Id);
            Assert.Equal("bob", read[0].ScreenName);
            // The link is replaced by its number in brackets while the mention stays as written.
            Assert.Equal("see [1] and @carol", read[0].Text);
            // Retweet drafts from the raw text, so the cache keeps the links in it.
            Assert.Equal("see http://example.org/a and @carol", read[0].RawText);
            Assert.Equal(new[] { "http://example.org/a" }, read[0].Links);
            Assert.Equal(new[] { "carol" }, read[0].Users);
            // CreatedAt depends on the clock, so it is compared with the written item, not with a
            // fixed string.
            Assert.Equal(list[1].CreatedAt, read[1].CreatedAt);
            File.Delete(file);
        }

        [Fact]
        public void FollowersListGoesThroughTheCacheFileAndBack()
        {
            string file = Path.GetTempFileName();
            FollowersList followers = new FollowersList(60);
            followers.AddFollower(new User { Id = 7, Name = "Bob B", ScreenName = "bob", ProfileImageUrl = "http://h/bob.png" });
            followers.Serialize(file);

            FollowersList read = new FollowersList(60);
            read.Deserialize(file);
            User bob = read.GetUser(7);
            Assert.Equal("bob", bob.ScreenName);
            Assert.Equal("Bob B", bob.Name);
            Assert.Equal("http://h/bob.png", bob.ProfileImageUrl);
            File.Delete(file);
        }

        [Fact]
        public void ArraysInsideACachedListKeepTheirLengths()
        {
            MemoryStream stream = new MemoryStream();
            BinarySerializer serializer = new BinarySerializer(stream);
            // The string after the two arrays only reads back as "after" if the reader consumed
            // exactly three bytes and two chars before it.
            serializer.Write(new List<object> { new byte[] { 1, 2, 3 }, new[] { 'a', 'b' }, "after" });
            serializer.Flush();
            stream.Position = 0;
            IList<object> read = new BinaryDeserializer(stream).ReadList<object>();
            Assert.Equal(new byte[] { 1, 2, 3 }, read[0]);
            Assert.Equal(new[] { 'a', 'b' }, read[1]);
            Assert.Equal("after", read[2]);
        }

        [Fact]
        public void ACorruptCacheFileIsClearedAndDeleted()
        {
            string file = Path.GetTempFileName();
            StatusList list = new StatusList(60);
            list.Add(Status(1, "bob", "one"));
            list.Add(Status(2, "bob", "two"));
            list.Serialize(file);
            byte[] bytes = File.ReadAllBytes(file);
            // Cutting the last 100 bytes leaves a file whose list ends early, so reading fails
            // partway through.
            Array.Resize(ref bytes, bytes.Length - 100);
            File.WriteAllBytes(file, bytes);

            StatusList read = new StatusList(60);
            // The item already in the list shows that a failed read also empties the list.
            read.Add(Status(3, "carol", "already here"));
            read.Deserialize(file);
            Assert.Empty(read);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void StatusTextNumbersLinksAndCollectsMentions()
        {
            StatusItem item = Status(1, "bob", "  @alice look http://a.example/x?y=1 and https://b.example, @carol_2!  ");
            Assert.Equal("@alice look [1] and [2] @carol_2!", item.Text);
            Assert.Equal("@alice look http://a.example/x?y=1 and https://b.example, @carol_2!", item.RawText);
            Assert.Equal(new[] { "http://a.example/x?y=1", "https://b.example," }, item.Links);
            Assert.Equal(new[] { "alice", "carol_2" }, item.Users);
            // Comparing with null or with another type gives false without throwing.
            Assert.False(item.Equals(null));
            Assert.False(item.Equals("bob"));

            // An HTML anchor as the source is reduced to its link text; a plain source stays as
            // given.
            item.Source = "<a href=\"http://tinytwitter.example\">tinytwitter</a>";
            Assert.Equal("tinytwitter", item.Source);
            item.Source = "web";
            Assert.Equal("web", item.Source);
        }

        /// <summary>
        /// -5000 s is 1 h 23 min 20 s, shown without the seconds; -125 s is 2 min 5 s; fifteen days
        /// back falls to the fixed wording; a time an hour ahead gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(-5000, "1 hrs, 23 mins ago")]
        [InlineData(-125, "2 mins, 5 secs ago")]
        [InlineData(-15 * 24 * 3600, "some time ago")]
        [InlineData(3600, "")]
        public void TimestampWording(int secondsFromNow, string expected)
        {
            StatusItem item = new StatusItem();
            item.CreatedAt = TwitterDate(DateTime.UtcNow.AddSeconds(secondsFromNow));
            Assert.Equal(expected, item.GetTimestamp());
        }

        [Fact]
        public void TimestampUnderAMinuteCountsSeconds()
        {
            // Only the wording is checked, as the exact second count can shift while the test
            // runs.
            StatusItem item = new StatusItem();
            item.CreatedAt = TwitterDate(DateTime.UtcNow.AddSeconds(-30));
            Assert.EndsWith(" secs ago", item.GetTimestamp());
            Assert.DoesNotContain("mins", item.GetTimestamp());
        }

        [Fact]
        public void AddFollowerKeepsAKnownIdAndCapsTheList()
        {
            // A cache size of 1 is used so the cap is reached with few followers.
            FollowersList followers = new FollowersList(1);
            Assert.Equal(0, followers.AddFollower(new User { Id = 1, ScreenName = "a" }));
            // A new follower goes in at index 0, which pushes "a" to index 1.
            Assert.Equal(0, followers.AddFollower(new User { Id = 2, ScreenName = "b" }));
            // A known id answers its index and changes nothing.
            Assert.Equal(1, followers.AddFollower(new User { Id = 1, ScreenName = "other" }));
            Assert.Equal(2, followers.Count);
            // GetUser looks up by id, so id 1 still has the screen name "a" from its first add.
            Assert.Equal("a", followers.GetUser(1).ScreenName);

            // Ids 3 to 6 each go in at the front, so the newest three, 6, 5 and 4, are the ones
            // kept.
            for (ulong id = 3; id <= 6; id++)
                followers.AddFollower(new User { Id = id });
            // Twice the cache size, plus the newest one; the oldest are dropped.
            Assert.Equal(3, followers.Count);
            Assert.Equal(new ulong[] { 6, 5, 4 }, new[] { followers[0].Id, followers[1].Id, followers[2].Id });
        }

        /// <summary>
        /// These calls bind to a library named libc, so this capture only runs where that library
        /// exists.
        /// </summary>
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int open(string path, int flags, int mode);
        [DllImport("libc")] private static extern int close(int fd);

        /// <summary>Runs the action with the process's standard output (fd 1) going to a file, and returns what was written.</summary>
        internal static string CaptureNativeOutput(Action action)
        {
            string file = Path.GetTempFileName();
            // Flushing first keeps text already buffered by Console out of the captured file.
            Console.Out.Flush();
            // The duplicate keeps the original standard output so it can be put back afterwards.
            int saved = dup(1);
            int fd = open(file, 1 | 0x200, 0x1B6); // O_WRONLY | O_TRUNC
            // From here on fd 1 is the file; closing fd leaves fd 1 as its only handle.
            dup2(fd, 1);
            close(fd);
            try
            {
                action();
                // This flush pushes the action's buffered Console text into the file before fd 1
                // is switched back.
                Console.Out.Flush();
            }
            finally
            {
                // Standard output is restored in finally, even when the action throws.
                dup2(saved, 1);
                close(saved);
            }
            // The file is read only after fd 1 is restored, so everything written to it is already
            // there.
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }

        [Fact]
        public void SmsGoesOutThroughThePhone()
        {
            string output = CaptureNativeOutput(() => SMS.SendMessage("40404", "d bob héllo"));
            // The expected line keeps the non-ASCII é, so the captured output must keep the text's
            // characters intact.
            Assert.Contains("SMS to 40404: d bob héllo", output);
        }
    }
}
