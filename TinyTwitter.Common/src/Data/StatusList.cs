/*
 * Keeps a list of StatusItem entries, newest first, and refreshes it from four Twitter XML feeds:
 * a user's timeline, the friends' timeline, replies and direct messages. Each refresh method locks
 * Items, fetches XML through TwitterAPI and streams it with an XmlTextReader into StatusItems held
 * in a scratch StatusList. Each post's author goes to the shared FollowersList, so a profile image
 * already cached there is reused. The new items are then merged in, at the head for the timeline
 * methods or by date for replies and messages. The caller keeps, for each feed, a ref pair of the
 * newest id and its created_at timestamp, which the methods raise from the list and from the first
 * item read; the timestamp is passed to the TwitterAPI call.
 */
using System;
using System.Xml;
using System.IO;
using TinyTwitter.Common;

namespace TinyTwitter.Data
{
    /// <summary>
    /// Items is both the list content and the lock object. Every update method holds that lock for
    /// its whole run, network fetch included, so two refreshes of one list never interleave their
    /// inserts. Replies and direct messages can share one list and are told apart by Type 0 and
    /// Type 1.
    /// </summary>
    public class StatusList : BindingListBase<StatusItem>
    {
        /// <summary>
        /// Handed to every scratch list built during an update, so author records and their images
        /// collect in one FollowersList. It is null after the cacheSize-only constructor, and every
        /// update then fails at the first user or sender element, which dereferences this field.
        /// </summary>
        public FollowersList followers;

        /// <summary>
        /// Limit the timeline methods trim to; both constructors overwrite this default. The reply
        /// and inbox merges trim at a fixed 60 instead of this value.
        /// </summary>
        private int cacheSize = 60;

        /// <summary>
        /// Leaves followers null, so this list can hold items but cannot parse a response that
        /// contains authors unless followers is assigned first.
        /// </summary>
        public StatusList(int cacheSize)
        {
            this.cacheSize = cacheSize;
        }

        /// <summary>
        /// The ref parameter only lets the reference be read here; the field keeps that reference,
        /// and later reassigning the caller's variable does not change it.
        /// </summary>
        public StatusList(ref FollowersList followers, int cacheSize)
        {
            this.followers = followers;
            this.cacheSize = cacheSize;
        }

        /// <summary>
        /// Returns true when at least one status newer than the current top item was parsed. Login,
        /// password and proxy settings go straight to TwitterAPI.GetUserTimeline.
        /// </summary>
        public bool UpdateUserTimeline(string login, string password, string screenName, string proxyIP, int proxyPort)
        {
            // Set when a status is accepted, before the cacheSize check, so it reports what was
            // parsed rather than what ended up in the list.
            bool hasMore = false;

            lock (this.Items)
            {
                // Parsed items wait in this scratch list, so the live list changes only after
                // parsing finishes; if a parse error is thrown midway, nothing is merged and Items
                // stays as it was.
                StatusList newItems = new StatusList(ref this.followers, this.cacheSize);

                string xml = TwitterAPI.GetUserTimeline(login, password, screenName, proxyIP, proxyPort);

                using (StringReader reader = new StringReader(xml))
                {
                    XmlTextReader xmlReader = null;

                    StatusItem newItem = null;

                    // Cut-off Id: the current top item's Id, or 0 for an empty list, so that every
                    // status with a positive Id then counts as new.
                    ulong mostRecentId = 0;

                    if (this.Items.Count > 0)
                        mostRecentId = this.Items[0].Id;

                    try
                    {
                        xmlReader = new XmlTextReader(reader);
                        // With WhitespaceHandling.None, whitespace-only nodes are not returned, so
                        // each Read lands on elements, text or end tags; a null XmlResolver stops
                        // the reader from resolving external DTDs or entities.
                        xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                        xmlReader.XmlResolver = null;

                        if (xmlReader != null)
                        {
                            while (xmlReader.Read())
                            {
                                // A status is judged at its end tag, after all its child fields
                                // have been read.
                                if (xmlReader.NodeType == XmlNodeType.EndElement && string.Compare(xmlReader.LocalName, "status", true) == 0)
                                {
                                    // The response is taken as newest first: at the first status
                                    // whose Id is not above the cut-off, the loop stops and the
                                    // rest is not read. Example: top Id 500 and a response of 520,
                                    // 510, 500, 490 keeps 520 and 510, then stops at 500.
                                    if (newItem != null && newItem.Id > mostRecentId)
                                    {
                                        hasMore = true;
                                        newItems.Items.Add(newItem);
                                    }
                                    else
                                        break;
                                }
                                else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.IsStartElement())
                                {
                                    // A new StatusItem starts at each status element. The field
                                    // branches below write into newItem, so they rely on one being
                                    // open.
                                    if (string.Compare(xmlReader.LocalName, "status", true) == 0)
                                        newItem = new StatusItem();
                                    else if (string.Compare(xmlReader.LocalName, "id", true) == 0)
                                    {
                                        // Only the status's own id reaches this branch, because
                                        // the author's id inside user is taken by the inner loop
                                        // below. ulong.Parse throws on empty or non-numeric text,
                                        // and that aborts the whole update.
                                        newItem.Id = ulong.Parse(xmlReader.ReadString());
                                    }
                                    else if (string.Compare(xmlReader.LocalName, "created_at", true) == 0)
                                        newItem.CreatedAt = xmlReader.ReadString();
                                    else if (string.Compare(xmlReader.LocalName, "text", true) == 0)
                                        newItem.Text = HttpUtility.HtmlDecode(xmlReader.ReadString());
                                    else if (string.Compare(xmlReader.LocalName, "source", true) == 0)
                                        newItem.Source = xmlReader.ReadString();
                                    else if (string.Compare(xmlReader.LocalName, "user", true) == 0)
                                    {
                                        // The user block is read by its own loop up to its end
                                        // tag, so its id, name and screen_name never reach the
                                        // outer branches; in particular, its id would otherwise
                                        // overwrite the status Id.
                                        ulong iId = 0;
                                        string iName = string.Empty, iScreenName = string.Empty, iImageUrl = string.Empty;

                                        // On entry the reader sits on the user start tag, so the
                                        // condition holds; it fails only once the reader reaches
                                        // the matching user end tag.
                                        while (string.Compare(xmlReader.LocalName, "user", true) != 0 || xmlReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            // IsStartElement tests only start tags; text and end
                                            // tags of the children fall through to the next Read.
                                            if (xmlReader.Read() && xmlReader.IsStartElement())
                                            {
                                                if (string.Compare(xmlReader.LocalName, "id", true) == 0)
                                                    newItem.UserId = iId = ulong.Parse(xmlReader.ReadString());
                                                else if (string.Compare(xmlReader.LocalName, "name", true) == 0)
                                                    iName = xmlReader.ReadString();
                                                else if (string.Compare(xmlReader.LocalName, "screen_name", true) == 0)
                                                    newItem.ScreenName = iScreenName = xmlReader.ReadString();
                                                else if (string.Compare(xmlReader.LocalName, "profile_image_url", true) == 0)
                                                    iImageUrl = xmlReader.ReadString();
                                            }
                                        }

                                        // A fresh User record is built for each post and given the
                                        // followers' ImageWriterLock and this list's cacheSize.
                                        // AddFollower returns the index of the matching entry in
                                        // the shared followers list.
                                        User fUser = new User(this.followers.ImageWriterLock, this.cacheSize);

                                        fUser.Id = iId;
                                        fUser.Name = iName;
                                        fUser.ScreenName = iScreenName;
                                        fUser.ProfileImageUrl = iImageUrl;

                                        int followerIndex = this.followers.AddFollower(fUser);

                                        // The post borrows the image already held by that follower
                                        // entry; when the entry has none, the item's Image is left
                                        // untouched.
                                        if (this.followers[followerIndex].Image != null)
                                            newItem.Image = this.followers[followerIndex].Image;

                                    }
                                }
                            }

                            // Inserting at index i keeps the new posts in response order ahead of
                            // the older ones. When the count goes past cacheSize the last entry is
                            // dropped; for example, with cacheSize 60, 58 cached and 5 new, three
                            // old entries are removed. New posts past cacheSize are not inserted.
                            for (int i = 0; i < newItems.Count && i < this.cacheSize; i++)
                            {
                                this.Items.Insert(i, newItems.Items[i]);

                                if (this.Items.Count > this.cacheSize)
                                    this.Items.RemoveAt(this.cacheSize);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        throw exception;
                    }
                    finally
                    {
                        // Closing in finally runs on normal end, after the early break and when a
                        // parse error propagates.
                        if (xmlReader != null)
                            xmlReader.Close();
                    }
                }

                // Can be true while the list is unchanged; for example, with cacheSize 0 nothing
                // is inserted.
                return hasMore;
            }
        }

        /// <summary>
        /// Returns the number of statuses parsed as new. The timestamp is sent to
        /// TwitterAPI.GetFriendUpdates as the caller passed it. When the response is empty, the
        /// method returns 0 and leaves both ref values unchanged.
        /// </summary>
        public int Update(string login, string password, string proxyIP, int proxyPort, ref ulong mostRecentTimelineTweetId, ref string mostRecentTimelineTweetTimeStamp)
        {
            lock (this.Items)
            {
                StatusList newItems = new StatusList(ref this.followers, this.cacheSize);

                string xml = TwitterAPI.GetFriendUpdates(login, password, proxyIP, proxyPort, mostRecentTimelineTweetTimeStamp);

                // An empty response skips parsing, the mark updates and the merge entirely.
                if (xml.Length > 0)
                {
                    using (StringReader reader = new StringReader(xml))
                    {
                        XmlTextReader xmlReader = null;

                        StatusItem newItem = null;

                        try
                        {
                            xmlReader = new XmlTextReader(reader);

                            if (xmlReader != null)
                            {
                                xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                                xmlReader.XmlResolver = null;

                                //reset the mostRecentTimelineTweetId parameter to
                                //make sure that the top most tweet is always valid
                                //and in the list of recent friend tweets displayed
                                if (this.Items.Count > 0 && this.Items[0].Id > mostRecentTimelineTweetId)
                                {
                                    // Raised before parsing, so the cut-off below is the newer of
                                    // the caller's id and the list's top item. Example: caller
                                    // passes 100 and the top item is 120, so the threshold is 120
                                    // and both ref values now describe that item.
                                    mostRecentTimelineTweetId = this.Items[0].Id;
                                    mostRecentTimelineTweetTimeStamp = this.Items[0].CreatedAt;
                                }

                                while (xmlReader.Read())
                                {
                                    if (xmlReader.NodeType == XmlNodeType.EndElement && string.Compare(xmlReader.LocalName, "status", true) == 0)
                                    {
                                        // Same newest-first cut-off as UpdateUserTimeline: the
                                        // first status not above the mark, or a missing item, ends
                                        // the read.
                                        if (newItem != null && newItem.Id > mostRecentTimelineTweetId)
                                            newItems.Items.Add(newItem);
                                        else
                                            break;
                                    }
                                    else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.IsStartElement())
                                    {
                                        // Field mapping matches UpdateUserTimeline: top-level id,
                                        // created_at, text and source go to the item, and the user
                                        // block is read separately.
                                        if (string.Compare(xmlReader.LocalName, "status", true) == 0)
                                            newItem = new StatusItem();
                                        else if (string.Compare(xmlReader.LocalName, "id", true) == 0)
                                        {
                                            newItem.Id = ulong.Parse(xmlReader.ReadString());
                                        }
                                        else if (string.Compare(xmlReader.LocalName, "created_at", true) == 0)
                                            newItem.CreatedAt = xmlReader.ReadString();
                                        else if (string.Compare(xmlReader.LocalName, "text", true) == 0)
                                            newItem.Text = HttpUtility.HtmlDecode(xmlReader.ReadString());
                                        else if (string.Compare(xmlReader.LocalName, "source", true) == 0)
                                            newItem.Source = xmlReader.ReadString();
                                        else if (string.Compare(xmlReader.LocalName, "user", true) == 0)
                                        {
                                            // Author fields are gathered until the user end tag so
                                            // the author's id cannot replace the status Id.
                                            ulong iId = 0;
                                            string iName = string.Empty, iScreenName = string.Empty, iImageUrl = string.Empty;

                                            while (string.Compare(xmlReader.LocalName, "user", true) != 0 || xmlReader.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (xmlReader.Read() && xmlReader.IsStartElement())
                                                {
                                                    if (string.Compare(xmlReader.LocalName, "id", true) == 0)
                                                        newItem.UserId = iId = ulong.Parse(xmlReader.ReadString());
                                                    else if (string.Compare(xmlReader.LocalName, "name", true) == 0)
                                                        iName = xmlReader.ReadString();
                                                    else if (string.Compare(xmlReader.LocalName, "screen_name", true) == 0)
                                                        newItem.ScreenName = iScreenName = xmlReader.ReadString();
                                                    else if (string.Compare(xmlReader.LocalName, "profile_image_url", true) == 0)
                                                        iImageUrl = xmlReader.ReadString();
                                                }
                                            }

                                            // The author is registered with the shared followers,
                                            // and an image already cached for that entry is copied
                                            // onto the post.
                                            User fUser = new User(this.followers.ImageWriterLock, this.cacheSize);

                                            fUser.Id = iId;
                                            fUser.Name = iName;
                                            fUser.ScreenName = iScreenName;
                                            fUser.ProfileImageUrl = iImageUrl;

                                            int followerIndex = this.followers.AddFollower(fUser);

                                            if (this.followers[followerIndex].Image != null)
                                                newItem.Image = this.followers[followerIndex].Image;

                                        }
                                    }
                                }


                                //take the mostRecentTimelineTweetId parameters
                                //from the newest tweet retrieved
                                if (newItems.Items.Count > 0 && newItems.Items[0] != null)
                                {
                                    // newItems[0] is the first accepted status in response order,
                                    // the newest one for a newest-first response; its id and
                                    // created_at become the caller's marks for the next call.
                                    mostRecentTimelineTweetId = newItems.Items[0].Id;
                                    mostRecentTimelineTweetTimeStamp = newItems.Items[0].CreatedAt;
                                }

                                // Head insertion with the cacheSize trim, as in
                                // UpdateUserTimeline.
                                for (int i = 0; i < newItems.Count && i < this.cacheSize; i++)
                                {
                                    this.Items.Insert(i, newItems.Items[i]);

                                    if (this.Items.Count > this.cacheSize)
                                        this.Items.RemoveAt(this.cacheSize);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            throw exception;
                        }
                        finally
                        {
                            if (xmlReader != null)
                                xmlReader.Close();
                        }
                    }
                }

                // Counts statuses parsed past the mark, which can exceed the number kept when it
                // is larger than cacheSize.
                return newItems.Count;
            }
        }

        /// <summary>
        /// Returns the number of replies parsed as new. The list's first Type 0 entry counts as the
        /// newest reply already held, and new replies are merged by date among the other entries.
        /// </summary>
        public int UpdateReplies(string login, string password, string proxyIP, int proxyPort, ref ulong mostRecentReplyTweetId, ref string mostRecentReplyTweetTimeStamp)
        {
            lock (this.Items)
            {
                StatusList newItems = new StatusList(ref this.followers, this.cacheSize);

                string xml = TwitterAPI.GetReplies(login, password, proxyIP, proxyPort, mostRecentReplyTweetTimeStamp);

                using (StringReader reader = new StringReader(xml))
                {
                    XmlTextReader xmlReader = null;

                    StatusItem newItem = null;

                    try
                    {
                        xmlReader = new XmlTextReader(reader);

                        if (xmlReader != null)
                        {
                            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                            xmlReader.XmlResolver = null;

                            // Only the first Type 0 entry is checked, as the list is kept newest
                            // first; if its Id is higher, it raises both ref values. This runs
                            // after GetReplies has been called, so it moves the cut-off and the
                            // marks returned, not the timestamp already sent.
                            for (int t = 0; t < this.Items.Count; t++)
                            {
                                if (this.Items[t].Type == 0)
                                {
                                    if (this.Items[t].Id > mostRecentReplyTweetId)
                                    {
                                        mostRecentReplyTweetId = this.Items[t].Id;
                                        mostRecentReplyTweetTimeStamp = this.Items[t].CreatedAt;
                                    }

                                    break;
                                }
                            }

                            while (xmlReader.Read())
                            {
                                // An old status does not end the loop here: the whole response is
                                // read and every status above the mark is kept, so a reply listed
                                // after an older one is still taken.
                                if (xmlReader.NodeType == XmlNodeType.EndElement && string.Compare(xmlReader.LocalName, "status", true) == 0)
                                {
                                    if (newItem != null && newItem.Id > mostRecentReplyTweetId)
                                    {
                                        // Source is cleared and Type set to 0, so the Type 0 scans
                                        // before parsing and during the merge find this entry as a
                                        // reply.
                                        newItem.Source = string.Empty;
                                        newItem.Type = 0;

                                        newItems.Items.Add(newItem);
                                    }
                                }
                                else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.IsStartElement())
                                {
                                    if (string.Compare(xmlReader.LocalName, "status", true) == 0)
                                        newItem = new StatusItem();
                                    else if (string.Compare(xmlReader.LocalName, "id", true) == 0)
                                        newItem.Id = ulong.Parse(xmlReader.ReadString());
                                    else if (string.Compare(xmlReader.LocalName, "created_at", true) == 0)
                                        newItem.CreatedAt = xmlReader.ReadString();
                                    else if (string.Compare(xmlReader.LocalName, "text", true) == 0)
                                        newItem.Text = HttpUtility.HtmlDecode(xmlReader.ReadString());
                                    else if (string.Compare(xmlReader.LocalName, "source", true) == 0)
                                        newItem.Source = xmlReader.ReadString();
                                    else if (string.Compare(xmlReader.LocalName, "user", true) == 0)
                                    {
                                        ulong iId = 0;
                                        string iName = string.Empty, iScreenName = string.Empty, iImageUrl = string.Empty;

                                        while (string.Compare(xmlReader.LocalName, "user", true) != 0 || xmlReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            if (xmlReader.Read() && xmlReader.IsStartElement())
                                            {
                                                if (string.Compare(xmlReader.LocalName, "id", true) == 0)
                                                    newItem.UserId = iId = ulong.Parse(xmlReader.ReadString());
                                                else if (string.Compare(xmlReader.LocalName, "name", true) == 0)
                                                    iName = xmlReader.ReadString();
                                                else if (string.Compare(xmlReader.LocalName, "screen_name", true) == 0)
                                                    newItem.ScreenName = iScreenName = xmlReader.ReadString();
                                                else if (string.Compare(xmlReader.LocalName, "profile_image_url", true) == 0)
                                                    iImageUrl = xmlReader.ReadString();
                                            }
                                        }

                                        User fUser = new User(this.followers.ImageWriterLock, this.cacheSize);

                                        fUser.Id = iId;
                                        fUser.Name = iName;
                                        fUser.ScreenName = iScreenName;
                                        fUser.ProfileImageUrl = iImageUrl;

                                        int followerIndex = this.followers.AddFollower(fUser);

                                        if (this.followers[followerIndex].Image != null)
                                            newItem.Image = this.followers[followerIndex].Image;

                                    }
                                }
                            }

                            // The first reply in response order sets the marks; if none were new,
                            // the values from the list scan stay.
                            if (newItems.Items.Count > 0)
                            {
                                mostRecentReplyTweetId = newItems.Items[0].Id;                                
                                mostRecentReplyTweetTimeStamp = newItems.Items[0].CreatedAt;
                            }

                            // Each new reply goes before the first existing entry whose CreatedAt
                            // is not later than its own, comparing HttpDate.Parse results, so the
                            // list stays in time order across both kinds of entry. Example:
                            // existing times 12:05, 12:00, 11:50 and a reply at 12:02 give
                            // insertAt 1. If no entry is that old, insertAt ends at Count and the
                            // reply is appended.
                            for (int n = 0; n < newItems.Count; n++)
                            {
                                int insertAt = 0;
                                bool alreadyExists = false;

                                for (; insertAt < this.Items.Count; insertAt++)
                                {
                                    if (HttpDate.Parse(newItems.Items[n].CreatedAt).CompareTo(HttpDate.Parse(this.Items[insertAt].CreatedAt)) >= 0)
                                    {
                                        // Duplicate check: starting after insertAt, the first Type
                                        // 0 entry is compared by Id, and a match keeps the reply
                                        // out. Only that one entry is compared, and no check runs
                                        // when the reply is appended at the end.
                                        for (int t = insertAt + 1; t < this.Items.Count; t++)
                                        {
                                            if (this.Items[t].Type == 0)
                                            {
                                                if (this.Items[t].Id == newItems.Items[n].Id)
                                                    alreadyExists = true;

                                                break;
                                            }
                                        }

                                        break;
                                    }
                                }

                                if (!alreadyExists)
                                {
                                    this.Items.Insert(insertAt, newItems.Items[n]);

                                    // Trims at a fixed 60 entries by dropping the last, oldest
                                    // one, whatever cacheSize is.
                                    if (this.Items.Count > 60)
                                        this.Items.RemoveAt(60);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        throw exception;
                    }
                    finally
                    {
                        if (xmlReader != null)
                            xmlReader.Close();
                    }
                }

                // Counts replies parsed as new, including any skipped as duplicates or trimmed
                // off.
                return newItems.Count;
            }
        }

        /// <summary>
        /// Direct-message counterpart of UpdateReplies: same marks, parse and date merge, with
        /// direct_message in place of status, sender in place of user, and Type 1.
        /// </summary>
        public int UpdateInbox(string login, string password, string proxyIP, int proxyPort, ref ulong mostRecentInboxTweetId, ref string mostRecentInboxTweetTimeStamp)
        {
            lock (this.Items)
            {
                StatusList newItems = new StatusList(ref this.followers, this.cacheSize);

                string xml = TwitterAPI.GetInbox(login, password, proxyIP, proxyPort, mostRecentInboxTweetTimeStamp);

                using (StringReader reader = new StringReader(xml))
                {
                    XmlTextReader xmlReader = null;

                    StatusItem newItem = null;

                    try
                    {
                        xmlReader = new XmlTextReader(reader);

                        if (xmlReader != null)
                        {
                            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                            xmlReader.XmlResolver = null;

                            // The first Type 1 entry stands for the newest message held; its Id
                            // and CreatedAt raise the caller's marks when higher.
                            for (int t = 0; t < this.Items.Count; t++)
                            {
                                if (this.Items[t].Type == 1)
                                {
                                    if (this.Items[t].Id > mostRecentInboxTweetId)
                                    {
                                        mostRecentInboxTweetId = this.Items[t].Id;
                                        mostRecentInboxTweetTimeStamp = this.Items[t].CreatedAt;
                                    }

                                    break;
                                }
                            }

                            while (xmlReader.Read())
                            {
                                // A message is judged at its direct_message end tag, and the loop
                                // goes on through the whole response.
                                if (xmlReader.NodeType == XmlNodeType.EndElement && string.Compare(xmlReader.LocalName, "direct_message", true) == 0)
                                {
                                    if (newItem != null && newItem.Id > mostRecentInboxTweetId)
                                    {
                                        // Source is cleared and Type set to 1, so the inbox scans
                                        // tell messages apart from Type 0 replies.
                                        newItem.Source = string.Empty;
                                        newItem.Type = 1;

                                        newItems.Items.Add(newItem);
                                    }
                                }
                                else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.IsStartElement())
                                {
                                    // The recipient subtree is skipped to its end tag because it
                                    // holds its own id and name elements; without this, the
                                    // recipient's id would overwrite the message Id through the id
                                    // branch below.
                                    if (string.Compare(xmlReader.LocalName, "recipient", true) == 0)
                                    {
                                        while (xmlReader.Read())
                                        {
                                            if (xmlReader.NodeType == XmlNodeType.EndElement && string.Compare(xmlReader.LocalName, "recipient", true) == 0)
                                                break;
                                        }
                                    }
                                    else if (string.Compare(xmlReader.LocalName, "direct_message", true) == 0)
                                        newItem = new StatusItem();
                                    else if (string.Compare(xmlReader.LocalName, "id", true) == 0)
                                        newItem.Id = ulong.Parse(xmlReader.ReadString());
                                    else if (string.Compare(xmlReader.LocalName, "created_at", true) == 0)
                                        newItem.CreatedAt = xmlReader.ReadString();
                                    else if (string.Compare(xmlReader.LocalName, "text", true) == 0)
                                        newItem.Text = HttpUtility.HtmlDecode(xmlReader.ReadString());
                                    else if (string.Compare(xmlReader.LocalName, "source", true) == 0)
                                        newItem.Source = xmlReader.ReadString();
                                    else if (string.Compare(xmlReader.LocalName, "sender", true) == 0)
                                    {
                                        // The sender block is read like a user block: its id and
                                        // screen_name go to the item, and the rest build a User
                                        // for the followers list.
                                        ulong iId = 0;
                                        string iName = string.Empty, iScreenName = string.Empty, iImageUrl = string.Empty;

                                        while (string.Compare(xmlReader.LocalName, "sender", true) != 0 || xmlReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            if (xmlReader.Read() && xmlReader.IsStartElement())
                                            {
                                                if (string.Compare(xmlReader.LocalName, "id", true) == 0)
                                                    newItem.UserId = iId = ulong.Parse(xmlReader.ReadString());
                                                else if (string.Compare(xmlReader.LocalName, "name", true) == 0)
                                                    iName = xmlReader.ReadString();
                                                else if (string.Compare(xmlReader.LocalName, "screen_name", true) == 0)
                                                    newItem.ScreenName = iScreenName = xmlReader.ReadString();
                                                else if (string.Compare(xmlReader.LocalName, "profile_image_url", true) == 0)
                                                    iImageUrl = xmlReader.ReadString();
                                            }
                                        }

                                        // Registering the sender lets the message reuse any image
                                        // already cached for that follower entry.
                                        User fUser = new User(this.followers.ImageWriterLock, this.cacheSize);

                                        fUser.Id = iId;
                                        fUser.Name = iName;
                                        fUser.ScreenName = iScreenName;
                                        fUser.ProfileImageUrl = iImageUrl;

                                        int followerIndex = this.followers.AddFollower(fUser);

                                        if (this.followers[followerIndex].Image != null)
                                            newItem.Image = this.followers[followerIndex].Image;

                                    }
                                }
                            }

                            // The first new message in response order sets both marks for the next
                            // call.
                            if (newItems.Items.Count > 0)
                            {
                                mostRecentInboxTweetId = newItems.Items[0].Id;
                                mostRecentInboxTweetTimeStamp = newItems.Items[0].CreatedAt;
                            }

                            for (int n = 0; n < newItems.Count; n++)
                            {
                                int insertAt = 0;
                                bool alreadyExists = false;

                                // Same date placement as the reply merge: the first entry with a
                                // CreatedAt not later than the new message's gives insertAt;
                                // otherwise the message is appended.
                                for (; insertAt < this.Items.Count; insertAt++)
                                {
                                    if (HttpDate.Parse(newItems.Items[n].CreatedAt).CompareTo(HttpDate.Parse(this.Items[insertAt].CreatedAt)) >= 0)
                                    {
                                        for (int t = insertAt + 1; t < this.Items.Count; t++)
                                        {
                                            // Only the first Type 1 entry after insertAt is
                                            // compared by Id to reject a duplicate.
                                            if (this.Items[t].Type == 1)
                                            {
                                                if (this.Items[t].Id == newItems.Items[n].Id)
                                                    alreadyExists = true;

                                                break;
                                            }
                                        }

                                        break;
                                    }
                                }

                                if (!alreadyExists)
                                {
                                    this.Items.Insert(insertAt, newItems.Items[n]);

                                    // Fixed 60-entry trim, independent of cacheSize, dropping the
                                    // oldest entry.
                                    if (this.Items.Count > 60)
                                        this.Items.RemoveAt(60);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        throw exception;
                    }
                    finally
                    {
                        if (xmlReader != null)
                            xmlReader.Close();
                    }
                }

                // Counts messages parsed as new, not the number actually inserted.
                return newItems.Count;
            }
        }

    }
}
