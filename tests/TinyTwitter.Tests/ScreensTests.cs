using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Services;
using TalmeLio.TinyTwitter.Utils;
using TinyTwitter.Client;
using TinyTwitter.Common;
using TinyTwitter.Controls;
using TinyTwitter.Data;
using Xunit;
using Message = Microsoft.WindowsCE.Forms.Message;

namespace TinyTwitter.Tests
{
    /// <summary>
    /// The screens, driven through their own menus and controls. They need an X display: run
    /// under xvfb-run.
    /// </summary>
    public class ScreensTests
    {
        /// <summary>
        /// These wrappers call the list's protected key and mouse handlers directly, so a test can
        /// press keys and tap without focus or a real pointer.
        /// </summary>
        private class TestList : ItemList
        {
            public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
            public void Tap(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // The search covers nested controls and takes the first match. A name with no match
            // throws IndexOutOfRangeException.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>A fetched Settings over a file that does not exist yet, the way Settings names it.</summary>
        internal static Settings NewSettings(string name)
        {
            // The name has to resolve to the same path Settings uses, or the delete would miss the
            // file. File.Delete does nothing when the file is absent.
            File.Delete(SettingsFile(name));
            Settings settings = new Settings(name);
            settings.Fetch();
            return settings;
        }

        private static string SettingsFile(string name)
        {
            // The directory is joined with a backslash instead of Path.Combine so the result
            // matches Settings' own naming of the file.
            return Path.GetDirectoryName(typeof(Settings).Assembly.GetModules()[0].FullyQualifiedName) + "\\" + name;
        }

        /// <summary>What the file holds, read by a fresh Settings; the file is deleted.</summary>
        internal static Settings ReadBack(string name)
        {
            Settings settings = new Settings(name);
            // Fetch loads the values into memory before the delete, so the returned Settings still
            // holds them.
            settings.Fetch();
            File.Delete(SettingsFile(name));
            return settings;
        }

        /// <summary>The web services' stand-in on a free port, with the addresses pointed at it.</summary>
        private static StandIn StartStandIn()
        {
            int port = ServiceTests.FreePort();
            StandIn standIn = new StandIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"), Path.GetTempPath());
            standIn.Start(port, 0);
            Lookup.ServiceAddresses.Twitter = "http://127.0.0.1:" + port + "/twitter";
            Lookup.ServiceAddresses.GeoNames = "http://127.0.0.1:" + port + "/geonames";
            return standIn;
        }

        /// <summary>A home screen that is never shown (showing it starts the sign-in), signed in as alice.</summary>
        private static FrmHome NewHome(string settingsName)
        {
            FrmHome home = new FrmHome();
            home.MySettings = NewSettings(settingsName);
            home.MySettings.SetSetting("UserName", "alice");
            home.MySettings.SetSetting("Password", "secret");
            home.MySettings.SetSetting("FetchProfileImages", "0");
            return home;
        }

        private static object Field(object form, string name)
        {
            // A renamed or missing field gives a null FieldInfo, and GetValue on it throws
            // NullReferenceException.
            return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void HomeSyncOnTheWorkerDoesNotWaitForTheScreenWhileHoldingItsLock()
        {
            using (StandIn standIn = StartStandIn())
            using (FrmHome home = NewHome("screens-home.xml"))
            {
                // Reading Handle creates the window, which calls marshalled onto the screen's
                // thread need even though the form is never shown.
                IntPtr handle = home.Handle;
                MethodInfo fetch = typeof(FrmHome).GetMethod("FetchTimeline", BindingFlags.NonPublic | BindingFlags.Instance);
                // It ends on the inbox, which only the start-up builds.
                Thread worker = new Thread(() => { try { fetch.Invoke(home, new object[] { true, false }); } catch (Exception) { } });
                worker.IsBackground = true;
                worker.Start();
                // The screen pumps nothing, as while a menu handler (Delete, Favorite) waits for the lock.
                while (worker.IsAlive && Monitor.TryEnter(home))
                    Monitor.Exit(home);
                // The test waits up to three seconds for the lock without pumping messages. If the
                // worker held the lock while waiting on the screen's thread, this would time out
                // and free would be false.
                bool free = Monitor.TryEnter(home, 3000);
                if (free)
                    Monitor.Exit(home);
                // Messages are then pumped for up to ten seconds so the worker can finish any
                // calls it is making on the screen's thread before the count is read.
                for (DateTime end = DateTime.Now.AddSeconds(10); worker.IsAlive && DateTime.Now < end; Thread.Sleep(10))
                    Application.DoEvents();
                Assert.True(free);
                Assert.Equal(5, ((StatusList)Field(home, "_timeline")).Count);
            }
            // ReadBack is called here only to delete the settings file.
            ReadBack("screens-home.xml");
        }

        [Fact]
        public void HomePopUpRingsUnderAnOrdinaryProfileAndIsSilentUnderSilent()
        {
            using (FrmHome home = NewHome("screens-popup.xml"))
            {
                try
                {
                    // These private fields are set so ShowNotifications sees an inactive screen
                    // with two new tweets.
                    typeof(FrmHome).GetField("formActivated", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(home, false);
                    typeof(FrmHome).GetField("_newTweetCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(home, 2);
                    Environment.SetEnvironmentVariable("PHONE_PROFILE", "Normal");
                    home.ShowNotifications();
                    // previousNotification holds the popup the last call showed.
                    NotificationWithSoftKeys shown = (NotificationWithSoftKeys)Field(home, "previousNotification");
                    Assert.True(shown != null && shown.Visible);
                    Assert.False(shown.Silent);

                    Environment.SetEnvironmentVariable("PHONE_PROFILE", "Silent");
                    home.ShowNotifications();
                    Assert.True(((NotificationWithSoftKeys)Field(home, "previousNotification")).Silent);
                }
                finally
                {
                    // The profile is cleared and the last popup disposed even on failure, so
                    // neither outlives the test.
                    Environment.SetEnvironmentVariable("PHONE_PROFILE", null);
                    ((NotificationWithSoftKeys)Field(home, "previousNotification"))?.Dispose();
                }
            }
            ReadBack("screens-popup.xml");
        }

        [Fact]
        public void ListWithoutAListFetchesTheUserTimeline()
        {
            using (StandIn standIn = StartStandIn())
            using (FrmHome home = NewHome("screens-list.xml"))
            using (FrmList list = new FrmList(home, FrmList.UPDATE_TYPE.userTimeline, "bob", null, new FollowersList(60), false))
            {
                // Load's fetch, from below: Load reports a failure in a message box.
                typeof(FrmList).GetMethod("Fetch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, null);
                StatusList items = Find<ItemList>(list, "lstList").Items;
                Assert.NotEmpty(items);
                // Every row must be bob's, which the fetch gives only when it takes the user
                // timeline.
                Assert.All(items, item => Assert.Equal("bob", item.ScreenName));
            }
            ReadBack("screens-list.xml");
        }

        [Fact]
        public void LocationFindAddressFillsTheAddressAndRestoresTheCursor()
        {
            Settings settings = NewSettings("screens-location.xml");
            using (StandIn standIn = StartStandIn())
            using (Form parent = new Form())
            using (FrmLocation location = new FrmLocation(settings, parent))
            {
                // the fix the GPS gave
                typeof(FrmLocation).GetField("latitude", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(location, "47.6062");
                typeof(FrmLocation).GetField("longitude", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(location, "-122.3321");
                // The item is found by its position in the menus, so reordering the menus breaks
                // this test.
                location.Menu.MenuItems[1].MenuItems[0].MenuItems[2].PerformClick();
                Assert.Equal("Near 400 Pine St Seattle Washington US (47.606 -122.332)", location.MyLocation);
                // The cursor is checked after the lookup has returned, so a wait cursor left set
                // would fail here.
                Assert.Equal(Cursors.Default, Cursor.Current);
            }
            ReadBack("screens-location.xml");
        }

        [Fact]
        public void StartupShowsTheLogo()
        {
            using (FrmStartup startup = new FrmStartup())
                Assert.Equal(new Size(176, 180), Find<PictureBox>(startup, "picLogo").Image.Size);
        }

        [Fact]
        public void LoginStoresAndWritesTheThreeSettingsAndPrefillsThemNextTime()
        {
            Settings settings = NewSettings("screens-login.xml");
            using (FrmLogin login = new FrmLogin(ref settings, true))
            {
                Find<TextBox>(login, "txtUserName").Text = "alice";
                Find<TextBox>(login, "txtPassword").Text = "secret";
                Find<CheckBox>(login, "chkRememberMe").Checked = false;
                // The left soft key accepts the form and stores the three values.
                login.Menu.MenuItems[0].PerformClick();
                Assert.Equal(DialogResult.OK, login.DialogResult);
            }

            Settings again = ReadBack("screens-login.xml");
            Assert.Equal("alice", again.GetSetting("UserName", ""));
            Assert.Equal("secret", again.GetSetting("Password", ""));
            // An unchecked RememberMe is still written, as "false", and the password is stored
            // along with it.
            Assert.Equal("false", again.GetSetting("RememberMe", ""));
            using (FrmLogin login = new FrmLogin(ref again, false))
            {
                // With false as the second argument, the left soft key reads "Done" and the fields
                // start from the saved values.
                Assert.Equal("Done", login.Menu.MenuItems[0].Text);
                Assert.Equal("alice", Find<TextBox>(login, "txtUserName").Text);
                Assert.False(Find<CheckBox>(login, "chkRememberMe").Checked);
                // The first item under the right-hand menu cancels.
                login.Menu.MenuItems[1].MenuItems[0].PerformClick();
                Assert.Equal(DialogResult.Cancel, login.DialogResult);
            }
        }

        [Fact]
        public void SettingsCancelLeavesThemAndDoneStoresAndWritesThem()
        {
            Settings settings = NewSettings("screens-settings.xml");
            using (Form parent = new Form())
            using (FrmSettings form = new FrmSettings(settings, parent))
            {
                // On a fresh file the form shows 60 for the status cache and the fifteen-minute
                // sync interval.
                Assert.Equal("60", Find<TextBox>(form, "txtStatusCache").Text);
                Assert.Equal((int)FrmSettings.syncInterval.fifteenMinutes, Find<ComboBox>(form, "cboSyncInterval").SelectedIndex);
                Find<TextBox>(form, "txtStatusCache").Text = "25";
                Find<CheckBox>(form, "chkUseProxy").Checked = true;
                Find<ComboBox>(form, "cboSyncInterval").SelectedIndex = (int)FrmSettings.syncInterval.hour;

                form.Menu.MenuItems[1].MenuItems[1].PerformClick();
                Assert.Equal(DialogResult.Cancel, form.DialogResult);
                // After Cancel, StatusCache is still missing, so none of the edits reached the
                // settings.
                Assert.Equal("absent", settings.GetSetting("StatusCache", "absent"));

                // Account... opens the sign-in in its Done mode on the same settings.
                string leftKey = null;
                EventHandler signIn = null;
                // The sign-in opens as a dialog with its own message loop, and that loop raises
                // Application.Idle. The handler finds the FrmLogin there, removes itself so it
                // runs once, and presses the dialog's left key.
                signIn = delegate
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (!(open is FrmLogin))
                            continue;
                        Application.Idle -= signIn;
                        leftKey = open.Menu.MenuItems[0].Text;
                        Find<TextBox>(open, "txtUserName").Text = "alice";
                        Find<TextBox>(open, "txtPassword").Text = "corrected";
                        open.Menu.MenuItems[0].PerformClick();
                        return;
                    }
                };
                Application.Idle += signIn;
                form.Menu.MenuItems[1].MenuItems[0].PerformClick();
                Assert.Equal("Done", leftKey);
                // The sign-in works on the same Settings object, so the corrected password is
                // visible at once, before Done writes anything.
                Assert.Equal("corrected", settings.GetSetting("Password", ""));

                form.Menu.MenuItems[0].PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }

            Settings again = ReadBack("screens-settings.xml");
            Assert.Equal("25", again.GetSetting("StatusCache", ""));
            Assert.Equal("1", again.GetSetting("UseProxy", ""));
            // "3" is the index of the hour entry chosen above, and UseProxy is stored as "1"
            // rather than "true".
            Assert.Equal("3", again.GetSetting("SyncIntervalIndex", ""));
            // SMSCode and UseSkweezer are written by Done although the test never touched them.
            Assert.Equal("40404", again.GetSetting("SMSCode", ""));
            Assert.Equal("0", again.GetSetting("UseSkweezer", ""));
        }

        [Fact]
        public void ImageViewerStepsThroughThePicturesWithTheKeysAndSelectsOne()
        {
            // A unique folder keeps parallel or repeated runs from sharing pictures.
            string root = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "pics"));
            // The names are written out of order and in mixed case. The viewer shows them as
            // a.png, b.PNG and c.png, counts the .PNG file, and leaves out notes.txt, giving
            // three.
            foreach (string name in new string[] { "b.PNG", "a.png", "c.png" })
            {
                using (Bitmap bitmap = new Bitmap(4, 4))
                    bitmap.Save(Path.Combine(root, "pics", name));
            }
            File.WriteAllText(Path.Combine(root, "pics", "notes.txt"), "not a picture");
            string deviceRoot = Lookup.FileLocations.DeviceRoot;
            // With DeviceRoot moved, the setting "/pics" resolves inside the temp folder; the old
            // root is put back in finally.
            Lookup.FileLocations.DeviceRoot = root;
            try
            {
                Settings settings = new Settings("screens-viewer.xml");
                settings.Fetch();
                settings.SetSetting("ImageDirectory", "/pics");
                using (Form parent = new Form())
                using (FrmImageViewer viewer = new FrmImageViewer(settings, parent))
                {
                    // Show and one DoEvents let the form load and show its first picture.
                    viewer.Show();
                    Application.DoEvents();
                    Label label = Find<Label>(viewer, "lblName");
                    Assert.Equal("a.png (1/3)", label.Text);

                    // the key-up messages of Right and Left (WM_KEYUP, VK_RIGHT / VK_LEFT)
                    KeyFilter filter = (KeyFilter)Field(viewer, "keyFilter");
                    Message right = new Message { Msg = 257, WParam = (IntPtr)39 };
                    Message left = new Message { Msg = 257, WParam = (IntPtr)37 };
                    // The filter returns true, so the key message counts as handled, and Right
                    // moves from 1/3 to 2/3.
                    Assert.True(filter.PreFilterMessage(ref right));
                    Assert.Equal("b.PNG (2/3)", label.Text);
                    filter.PreFilterMessage(ref left);
                    // Two Lefts go from b.PNG to a.png, then wrap from the first picture to the
                    // last, c.png.
                    filter.PreFilterMessage(ref left);
                    Assert.Equal("c.png (3/3)", label.Text);

                    viewer.Menu.MenuItems[0].PerformClick();
                    Assert.Equal(DialogResult.OK, viewer.DialogResult);
                    // FileInformation gives the full path of the picture that was shown when the
                    // selection was made.
                    Assert.Equal(Path.Combine(root, "pics", "c.png"), viewer.FileInformation.FullName);
                }
            }
            finally
            {
                Lookup.FileLocations.DeviceRoot = deviceRoot;
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ItemListSelectsMovesFollowsLinksAndDeletes()
        {
            StatusList items = new StatusList(60);
            for (int i = 0; i < 3; i++)
            {
                StatusItem item = new StatusItem();
                item.Id = (ulong)(i + 1);
                item.ScreenName = "user" + i;
                item.Text = "http://example.com/" + i;
                items.Add(item);
            }

            using (TestList list = new TestList())
            {
                string url = null;
                list.UrlSelection += delegate(object source, string selected) { url = selected; };
                list.Size = new Size(176, 164);
                list.Items = items;
                // Setting Items selects the first row.
                Assert.Equal(0, list.SelectedIndex);

                list.Key(Keys.Down);
                Assert.Same(items[1], list.SelectedItem);

                // row 0 holds the name, then its text "[1]" from the left of the text column
                list.Tap(170, 2);
                Assert.Equal(0, list.SelectedIndex);
                Assert.Null(url);
                // The tap moves down row 0 at x = 40 until one hits the link, so the test doesn't
                // depend on the exact row height.
                for (int y = 0; y < 36 && url == null; y++)
                    list.Tap(40, y);
                Assert.Equal("http://example.com/0", url);

                list.SelectedIndex = 2;
                // Deleting the selected last row moves the selection to the new last row, 2 to 1.
                // It also removes the item from the shared StatusList, 3 to 2.
                list.Delete(2);
                Assert.Equal(1, list.SelectedIndex);
                Assert.Equal(2, items.Count);
            }
        }

        [Fact]
        public void NotificationRightKeyRaisesRightSoftKeyClick()
        {
            NotificationWithSoftKeys notification = new NotificationWithSoftKeys();
            notification.Caption = "New Tweets!";
            notification.Text = "<b>1</b> new tweet!";
            notification.InitialDuration = 90;
            notification.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Left, "Close");
            notification.RightSoftKey = new NotificationSoftKey(SoftKeyType.Right, "Open");
            object clicked = null;
            // The handler disposes the popup, which is why the notification is no longer visible
            // after the click.
            notification.RightSoftKeyClick += delegate(object sender, EventArgs e)
            {
                clicked = sender;
                ((NotificationWithSoftKeys)sender).Dispose();
            };
            notification.Visible = true;
            Application.DoEvents();

            Button button = null;
            // The popup's window is found among the open forms by its button named btnRight. If no
            // form has one, button stays null and the next line throws.
            foreach (Form form in Application.OpenForms)
            {
                if (form.Controls.Find("btnRight", true).Length > 0)
                    button = (Button)form.Controls.Find("btnRight", true)[0];
            }
            Assert.Equal("Open", button.Text);
            button.PerformClick();
            Assert.Same(notification, clicked);
            Assert.False(notification.Visible);
        }

        [Fact]
        public void FindFriendFiltersTheFollowersAndPrefixesTheTweet()
        {
            FollowersList followers = new FollowersList(60);
            followers.AddFollower(new User { Id = 2, Name = "Bob Baker", ScreenName = "bob" });
            followers.AddFollower(new User { Id = 3, Name = "Carol Chen", ScreenName = "carol" });
            using (Form parent = new Form())
            using (FrmFindFriend find = new FrmFindFriend(followers, parent))
            {
                find.Show();
                // The filter ignores case, so "CAR" matches Carol Chen and leaves out Bob.
                Find<TextBox>(find, "txtFriendName").Text = "CAR";
                Assert.Equal("Carol Chen (carol)", Find<ListView>(find, "lstFriends").Items[0].Text);
                Assert.Single(Find<ListView>(find, "lstFriends").Items);
                // The two items under the right-hand menu set the text prefix, "d carol " for a
                // direct message and "@carol " for a mention, without marking it for insertion.
                find.Menu.MenuItems[1].MenuItems[0].PerformClick();
                // The prefix ends with a space, so the tweet's text does not run into the name.
                Assert.Equal("d carol ", find.MessageText);
                find.Menu.MenuItems[1].MenuItems[1].PerformClick();
                Assert.Equal("@carol ", find.MessageText);
                Assert.False(find.Insert);

                // With the box empty, the one row left is the hint, which no handler takes.
                Find<TextBox>(find, "txtFriendName").Text = "";
                find.DialogResult = DialogResult.None;
                // Enter is passed straight to the private handler with a null sender; DialogResult
                // staying None shows that the hint row is not taken as a friend.
                typeof(FrmFindFriend).GetMethod("lstFriends_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(find, new object[] { null, new KeyEventArgs(Keys.Enter) });
                Assert.Equal(DialogResult.None, find.DialogResult);
            }
        }

        [Fact]
        public void VolumeComesFromThePhone()
        {
            // Only a nonzero volume is required, not any particular level.
            Assert.NotEqual(0, NotificationWithSoftKeys.GetVolume());
        }
    }
}
