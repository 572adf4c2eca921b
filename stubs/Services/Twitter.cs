// Stand-in for the web services (twitter, twitpic, tinyurl, geonames, brightkite, update server)
// and the mail server, for running and testing the client here. This file: the twitter service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Services
{
    public partial class StandIn
    {
        Reply Twitter(Request q, string rest, Dictionary<string, string> qs)
        {
            Match m = Regex.Match(rest, @"^images/(\w+)\.png$");
            if (m.Success)
            {
                User owner = FindUser(m.Groups[1].Value);
                return owner == null ? NotFound() : Make(200, "image/png", Png(owner.Id));
            }
            User me = SignedIn(q);
            if (me == null) return Challenge("Twitter API");
            DateTime since = DateTime.MinValue;
            string s;
            if (qs.TryGetValue("since", out s) && !DateTime.TryParseExact(s, "ddd MMM dd HH:mm:ss zzz yyyy", Inv, DateTimeStyles.AdjustToUniversal, out since))
                return Text(400, "Bad since date");
            IEnumerable<Post> statuses = posts.Where(p => p.To == null && p.At > since);
            // Only the since and id query parameters are read, and every matching post comes back
            // newest first with no count, page or since_id handling, whereas the real timelines
            // returned 20 statuses by default.
            switch (rest)
            {
                case "statuses/friends_timeline.xml":
                    return Statuses(statuses.Where(p => p.Author == me || me.Follows.Contains(p.Author.Id)), me);
                case "statuses/user_timeline.xml":
                    User u = qs.TryGetValue("id", out s) ? FindUser(s) : me;
                    return u == null ? NotFound() : Statuses(statuses.Where(p => p.Author == u), me);
                case "statuses/friends.xml":
                    return Xml("<users type=\"array\">" + string.Concat(users.Where(f => me.Follows.Contains(f.Id)).Select(f => UserXml(f, "user"))) + "</users>");
                case "replies.xml":
                    var at = new Regex("@" + Regex.Escape(me.Screen) + @"\b", RegexOptions.IgnoreCase);
                    return Statuses(statuses.Where(p => at.IsMatch(p.Text)), me);
                case "direct_messages.xml":
                    return Xml("<direct-messages type=\"array\">" + string.Concat(posts.Where(p => p.To == me && p.At > since).OrderByDescending(p => p.Id).Select(DmXml)) + "</direct-messages>");
            }
            m = Regex.Match(rest, @"^(statuses/update|account/update_location|favorites/create/(\d+)|friendships/(create|destroy)/(\w+))\.xml$");
            if (!m.Success) return NotFound();
            if (q.Method != "POST") return Text(405, "Use POST");
            if (m.Groups[2].Success)
            {
                Post p = posts.FirstOrDefault(x => x.To == null && x.Id.ToString(Inv) == m.Groups[2].Value);
                if (p == null) return NotFound();
                p.FavBy.Add(me.Id);
                return Xml(StatusXml(p, me));
            }
            if (m.Groups[3].Success)
            {
                User other = FindUser(m.Groups[4].Value);
                if (other == null) return NotFound();
                if (m.Groups[3].Value == "create") me.Follows.Add(other.Id); else me.Follows.Remove(other.Id);
                return Xml(UserXml(other, "user"));
            }
            if (rest == "account/update_location.xml")
            {
                if (!qs.TryGetValue("location", out s)) return Text(400, "Missing location");
                me.Location = s;
                return Xml(UserXml(me, "user"));
            }
            string text, source;
            // Text of any length is stored and returned as sent, whereas the real service limited
            // a status to 140 characters.
            if (!qs.TryGetValue("status", out text) || text.Trim().Length == 0) return Text(400, "Missing status");
            if (!qs.TryGetValue("source", out source) || source.Length == 0) source = "web";
            Match d = Regex.Match(text, @"^d\s+(\w+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (d.Success)
            {
                User to = FindUser(d.Groups[1].Value);
                return to == null ? NotFound() : Xml(DmXml(Add(me, to, d.Groups[2].Value, source)));
            }
            return Xml(StatusXml(Add(me, null, text, source), me));
        }

        Post Add(User from, User to, string text, string source)
        {
            var p = new Post { Id = ++lastId, Author = from, To = to, Text = text, Source = source, At = Second(DateTime.UtcNow) };
            posts.Add(p);
            return p;
        }

        Reply Statuses(IEnumerable<Post> list, User me)
        {
            return Xml("<statuses type=\"array\">" + string.Concat(list.OrderByDescending(p => p.Id).Select(p => StatusXml(p, me))) + "</statuses>");
        }

        string StatusXml(Post p, User me)
        {
            return "<status>" + E("created_at", p.At.ToString(DateFormat, Inv)) + E("id", p.Id) + E("text", p.Text) + E("source", p.Source)
                + E("favorited", p.FavBy.Contains(me.Id) ? "true" : "false") + UserXml(p.Author, "user") + "</status>";
        }

        string DmXml(Post p)
        {
            return "<direct_message>" + E("id", p.Id) + E("created_at", p.At.ToString(DateFormat, Inv)) + E("text", p.Text)
                + E("sender_id", p.Author.Id) + E("recipient_id", p.To.Id) + UserXml(p.Author, "sender") + UserXml(p.To, "recipient") + "</direct_message>";
        }

        string UserXml(User u, string tag)
        {
            return "<" + tag + ">" + E("id", u.Id) + E("name", u.Name) + E("screen_name", u.Screen) + E("location", u.Location)
                + E("profile_image_url", "http://" + host + "/twitter/images/" + u.Screen + ".png")
                + E("followers_count", users.Count(f => f.Follows.Contains(u.Id))) + "</" + tag + ">";
        }
    }
}
