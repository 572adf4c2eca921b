using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.IO;
using TinyTwitter.Common;
using static TinyTwitter.Common.Lookup;


namespace TinyTwitter.Data
{
    /// <summary>
    /// An data structure for holding
    /// twitter user information
    /// </summary>
    public class User : IBinaryObject
    {
        #region Data Members

        /// <summary>
        /// Container that holds a read/write 
        /// lock for profile images
        /// </summary>
        private object _imageWriterLock;

        /// <summary>
        /// Unique twitter userid
        /// </summary>
        private ulong _id;

        /// <summary>
        /// Human readable name
        /// </summary>
        private string _name = string.Empty;

        /// <summary>
        /// The username (aka handle)
        /// </summary>
        private string _screenname = string.Empty;

        /// <summary>
        /// The user's location
        /// </summary>
        private string _location = string.Empty;
        
        /// <summary>
        /// The users description of him/herself - or professed nonsense
        /// </summary>
        private string _description = string.Empty;

        /// <summary>
        /// A valid URL pointing to the user's profile image
        /// </summary>
        private string _profileImageUrl = string.Empty;

        /// <summary>
        /// URL Linking to a website if provided
        /// </summary>
        private string _url = string.Empty;

        /// <summary>
        /// User profile image stored locally
        /// </summary>
        private Bitmap _image;

        /// <summary>
        /// last time profile imaged was refreshed
        /// </summary>
        private DateTime _imageFetchedDate = DateTime.MinValue;

        /// <summary>
        /// Tracking how often the image fetching thread fails
        /// </summary>
        private int _fetchRetries;

        #endregion

        /// <summary>
        /// ImageChange is raised on the background fetch thread, so Windows Forms handlers must
        /// marshal to the UI thread themselves.
        /// </summary>
        public delegate void ImageEventHandler(object source);
        public event ImageEventHandler ImageChange;

        #region Properties

        /// <summary>
        /// Date and time the user's profile image was last fetched
        /// </summary>
        public DateTime ImageFetchedDate
        {
            get { return _imageFetchedDate; }
            set { _imageFetchedDate = value; }
        }

        /// <summary>
        /// Unique identifier for twitter user
        /// </summary>
        public ulong Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Full name  for twitter user
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Twitter handle
        /// </summary>
        public string ScreenName
        {
            get { return _screenname; }
            set { _screenname = value; }
        }

        /// <summary>
        /// User profile control defined location non-quantitative
        /// </summary>
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// User's description of him/herself
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// URL linking to a website if provided
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// URL to user profile image
        /// </summary>
        public string ProfileImageUrl
        {
            get { return _profileImageUrl; }
            set { _profileImageUrl = value; }
        }

        /// <summary>
        /// Bitmap Image of user
        /// </summary>
        public Bitmap Image
        {
            get { return _image; }
        }

        /// <summary>
        /// Object being utilized as a read/write lock on profile images
        /// </summary>
        public object ImageWriterLock
        {
            get { return _imageWriterLock; }
            set { _imageWriterLock = value; }
        }

        /// <summary>
        /// Once the profile image folder holds this many files, one file is deleted before each
        /// save.
        /// </summary>
        private int cacheSize = 60;

        public int CacheSize
        {
            get
            {
                return cacheSize;
            }
            set
            {
                cacheSize = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public User()
        {
        }

        /// <summary>
        /// Constructor that accepts a Read/Write lock for profile images
        /// </summary>
        /// <param name="writerLock">Must be a valid object</param>
        public User(
            object writerLock,
            int cacheSize)
        {
            // Sharing one lock object across users keeps purges and saves in the shared folder
            // from interleaving. A null lock leaves saves unlocked.
            _imageWriterLock = writerLock;
            this.cacheSize = cacheSize;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~User()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Obtains users profile image if neccessary
        /// or after a duration has passed
        /// (to allow profile update)
        /// </summary>
        public bool FetchProfileImage()
        {
            // Starts a background download only when the image was never fetched or was last
            // fetched over a day ago, and returns true when a thread was started, not when an
            // image arrived. Example: last fetch 25 hours ago gives 1500 minutes, which is over
            // 1440, so it refetches.
            bool doFetch = false;
            // check last time image was refreshed
            DateTime now = DateTime.Now;
            TimeSpan span = now - _imageFetchedDate;

            // DateTime.MinValue means "never fetched". DeserializeObjectData resets the date to it
            // when the cached file can't be restored, which forces a download here.
            if (_imageFetchedDate.CompareTo(DateTime.MinValue) == 0)
            {
                Thread profileImageThread = new Thread(new ThreadStart(FetchProfileImageThread));
                profileImageThread.Start();
                doFetch = true;
            }
            else if (span.TotalMinutes > 24 * 60)
            {
                Thread profileImageThread = new Thread(new ThreadStart(FetchProfileImageThread));
                profileImageThread.Start();
                doFetch = true;
            }

            return doFetch;
        }

        private void FetchProfileImageThread()
        {
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;
            Stream httpStream = null;

            try
            {
                httpRequest = (HttpWebRequest)WebRequest.Create(_profileImageUrl);
                httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                httpStream = httpResponse.GetResponseStream();

                // The date is set only after the Bitmap decodes, so a failed download leaves it
                // unchanged and the next FetchProfileImage tries again.
                // A copy, since a bitmap needs its stream for as long as it lives.
                using (Bitmap downloaded = new Bitmap(httpStream))
                    _image = new Bitmap(downloaded);

                _imageFetchedDate = DateTime.Now;

                // The event fires before the file is written, so handlers see the new image even
                // if saving then fails.
                if (ImageChange != null)
                {
                    ImageChange(this);
                }

                if (_imageWriterLock != null)
                {
                    lock (_imageWriterLock)
                    {
                        PersistProfileImage();
                    }
                }
                else
                {
                    PersistProfileImage();
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (httpStream != null)
                {
                    httpStream.Close();
                }

                if (httpRequest != null)
                {
                    httpRequest.Abort();
                }

                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
            }
        }

        /// <summary>
        /// Loads &lt;id&gt;.png from the profile image folder. Returns false when the folder or the
        /// file is missing.
        /// </summary>
        private bool RestoreProfileImage()
        {
            bool retVal = false;
            if (Directory.Exists(FileLocations.ProfileImageFolder))
            {
                if (File.Exists(System.IO.Path.Combine(FileLocations.ProfileImageFolder, _id + ".png")))
                {
                    // A copy, so the file is not held open and can be saved over.
                    using (Bitmap stored = new Bitmap(System.IO.Path.Combine(FileLocations.ProfileImageFolder, _id + ".png")))
                        _image = new Bitmap(stored);
                    retVal = true;
                }
            }
            return retVal;
        }

        private void PersistProfileImage()
        {
            // make sure folder exists, if not create it and write images
            if (!Directory.Exists(FileLocations.ProfileImageFolder))
            {
                // create profile image folder and write file
                Directory.CreateDirectory(FileLocations.ProfileImageFolder);
            }

            // purge sufficiently stale images after cache limit is reached
            string[] files = Directory.GetFiles(FileLocations.ProfileImageFolder);

            // Exactly one file, the one with the earliest last-write time, is removed per save. On
            // ties the first one listed is kept as the candidate. A folder already above the limit
            // does not shrink back to it.
            if (files.Length >= cacheSize)
            {
                int purge = 0;
                // MaxValue as the starting point makes the first file always become the candidate.
                DateTime birth = DateTime.MaxValue;

                // find an old file to remove
                for (int i = 0; i < files.Length; i++)
                {
                    String file = files[i];
                    DateTime dt = File.GetLastWriteTime(System.IO.Path.Combine(FileLocations.ProfileImageFolder, file));
                    if (dt.CompareTo(birth) < 0)
                    {
                        purge = i;
                        birth = dt;
                    }
                }

                // delete it
                File.Delete(System.IO.Path.Combine(FileLocations.ProfileImageFolder,files[purge]));
            }

            try
            {
                // save new file
                _image.Save(
                    System.IO.Path.Combine(FileLocations.ProfileImageFolder, _id + ".png"),
                    System.Drawing.Imaging.ImageFormat.Png);

            }
            catch
            {
                // quietly fail
            }
        }

        #endregion

        #region IBinaryObject Members

        /// <summary>
        /// Field order must match DeserializeObjectData exactly. The bitmap itself is not
        /// serialized; it lives only in the cache folder.
        /// </summary>
        void IBinaryObject.SerializeObjectData(BinarySerializer serializer)
        {
            serializer.Write(Id);
            serializer.Write(Name);
            serializer.Write(ScreenName);
            serializer.Write(Location);
            serializer.Write(Description);
            serializer.Write(ProfileImageUrl);
            serializer.Write(Url);
            serializer.Write(ImageFetchedDate);
        }

        void IBinaryObject.DeserializeObjectData(BinaryDeserializer deserializer)
        {
            Id = deserializer.ReadUInt64();
            Name = deserializer.ReadString();
            ScreenName = deserializer.ReadString();
            Location = deserializer.ReadString();
            Description = deserializer.ReadString();
            ProfileImageUrl = deserializer.ReadString();
            Url = deserializer.ReadString();
            // Data without the trailing date falls back to MinValue, which triggers a fresh image
            // download.
            try
            {
                ImageFetchedDate = deserializer.ReadDateTime();
            }
            catch
            {
                ImageFetchedDate = DateTime.MinValue;
            }

            // When the cached file is missing or can't be decoded, the date is reset so the next
            // fetch downloads again even within the day.
            try
            {
                // acceptable way to support schema inconsistancies (can be very expensive use)
                if (!RestoreProfileImage())
                {
                    ImageFetchedDate = DateTime.MinValue;
                }
            }
            catch
            {
                ImageFetchedDate = DateTime.MinValue;
            }
        }

        #endregion
    }
}
