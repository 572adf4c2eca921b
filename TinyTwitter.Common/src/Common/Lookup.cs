namespace TinyTwitter.Common
{
    public class Lookup
    {
        private Lookup() { }

        public class FileLocations
        {
            public FileLocations() { }
            /// <summary>
            /// Every cache file and the profile image folder sit under one per-user application
            /// data subfolder, so moving it means changing only this path.
            /// </summary>
            public static string AppDataFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "TinyTwitter");
            public static string ProfileImageFolder = System.IO.Path.Combine(AppDataFolder, "pimg");
            public static string Followers = System.IO.Path.Combine(AppDataFolder, "fllwrs.dat");
            public static string FriendsTimeline = System.IO.Path.Combine(AppDataFolder, "frtmln.dat");
            public static string Inbox = System.IO.Path.Combine(AppDataFolder, "inbx.dat");
            /// <summary>
            /// Folder that stands for the device's root "\\" in the folder picker and the picture
            /// viewer; empty on the phone itself.
            /// </summary>
            public static string DeviceRoot = string.Empty;
        }

        public class Resources
        {
            public Resources() { }
            /// <summary>
            /// Names of embedded manifest resources, so they must match the assembly's default
            /// namespace plus the resource folder and file name.
            /// </summary>
            public static string DefaultProfileImage = "TinyTwitter.Common.Resource.default.png";
            public static string StartupLogo = "TinyTwitter.Common.Resource.love.png";
        }

        public class ServiceAddresses
        {
            public ServiceAddresses() { }
            /// <summary>
            /// Base address of each web service the API classes call, without a trailing slash.
            /// Program.Main may point them elsewhere from the settings file.
            /// </summary>
            public static string Twitter = "https://twitter.com";
            public static string TwitPic = "https://twitpic.com";
            public static string Tinyurl = "http://tinyurl.com";
            public static string GeoNames = "http://ws.geonames.org";
            public static string BrightKite = "https://brightkite.com";
            public static string Updates = "http://updates.example";
        }
    }
}
