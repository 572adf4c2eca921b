// Stand-in for the web services (twitter, twitpic, tinyurl, geonames, brightkite, update server)
// and the mail server, for running and testing the client here. This file: twitpic, tinyurl,
// geonames and brightkite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Services
{
    public partial class StandIn
    {
        Reply Twitpic(Request q, string rest)
        {
            int n;
            if (int.TryParse(rest, NumberStyles.None, Inv, out n) && n >= 1 && n <= pics.Count)
                return Make(200, pics[n - 1].Type, pics[n - 1].Data);
            if (rest != "api/upload") return NotFound();
            if (q.Method != "POST") return Text(405, "Use POST");
            Match b = Regex.Match(q.Header("Content-Type"), "boundary=\"?([^\";]+)");
            if (!b.Success) return Text(400, "Expected multipart/form-data");
            var fields = new Dictionary<string, string>();
            Pic pic = null;
            // Latin-1 maps bytes to chars one to one, so the file bytes survive the split.
            foreach (string part in Latin1.GetString(q.Body).Split(new[] { "--" + b.Groups[1].Value }, StringSplitOptions.None).Skip(1))
            {
                int h = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (h < 0) continue;
                string head = part.Substring(0, h), content = part.Substring(h + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                string name = Regex.Match(head, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name != "media") { fields[name] = Encoding.UTF8.GetString(Latin1.GetBytes(content)); continue; }
                string type = Regex.Match(head, @"Content-Type:\s*([^\r\n]+)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                pic = new Pic { Data = Latin1.GetBytes(content), Type = type.Length > 0 ? type : "application/octet-stream" };
            }
            string user, password, message;
            fields.TryGetValue("username", out user);
            fields.TryGetValue("password", out password);
            User u = Check(user, password);
            if (u == null)
                return Xml("<rsp stat=\"fail\"><err code=\"1001\" msg=\"Invalid twitter username or password\"/></rsp>");
            if (pic == null || pic.Data.Length == 0)
                return Xml("<rsp stat=\"fail\"><err code=\"1002\" msg=\"Image not found\"/></rsp>");
            fields.TryGetValue("message", out message);
            pic.Message = message;
            pic.By = u;
            pics.Add(pic);
            Post last = posts.Where(p => p.Author == u && p.To == null).OrderBy(p => p.Id).LastOrDefault();
            return Xml("<rsp stat=\"ok\">" + E("statusid", last == null ? 0 : last.Id) + E("userid", u.Id) + E("mediaid", pics.Count)
                + E("mediaurl", "http://" + host + "/twitpic/" + pics.Count) + "</rsp>");
        }

        // The long URL arrives unencoded, so it is the raw rest of the query after url=.
        Reply Tinyurl(string rest, string query)
        {
            int n;
            if (int.TryParse(rest, NumberStyles.None, Inv, out n) && n >= 1 && n <= urls.Count)
                return new Reply { Code = 301, Type = "text/plain", Body = new byte[0], Header = "Location", Value = urls[n - 1] };
            if (rest != "api-create.php") return NotFound();
            string url = Regex.Match(query, "(^|&)url=(.*)$", RegexOptions.Singleline).Groups[2].Value;
            if (url.Length == 0) return Text(400, "Error");
            if (!urls.Contains(url)) urls.Add(url);
            return Text(200, "http://" + host + "/tinyurl/" + (urls.IndexOf(url) + 1));
        }

        Reply Geonames(string rest, Dictionary<string, string> qs)
        {
            if (rest != "findNearby" && rest != "findNearbyPlaceName" && rest != "findNearestAddress") return NotFound();
            string a, b;
            double lat, lng;
            if (!qs.TryGetValue("lat", out a) || !qs.TryGetValue("lng", out b)
                || !double.TryParse(a, NumberStyles.Float, Inv, out lat) || !double.TryParse(b, NumberStyles.Float, Inv, out lng)
                || Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
                return Text(400, "Bad or missing lat/lng");
            // GeoNames takes radius and maxRows for findNearby and findNearbyPlaceName; this stub
            // ignores them and always gives the single nearest place, however far away.
            Place p = places.OrderBy(x => (x.Lat - lat) * (x.Lat - lat) + (x.Lng - lng) * (x.Lng - lng)).FirstOrDefault();
            if (p == null) return Xml("<geonames></geonames>");
            if (rest == "findNearestAddress")
                return Xml("<geonames><address>" + E("street", p.Street) + E("streetNumber", p.Number) + E("lat", p.Lat) + E("lng", p.Lng)
                    + E("placename", p.Town) + E("adminName1", p.Admin) + E("countryCode", p.Code) + E("distance", Km(lat, lng, p)) + "</address></geonames>");
            return Xml("<geonames><geoname>" + E("name", p.Name) + E("lat", p.Lat) + E("lng", p.Lng) + E("geonameId", p.Id)
                + E("countryCode", p.Code) + E("countryName", p.Country) + E("distance", Km(lat, lng, p)) + "</geoname></geonames>");
        }

        // Great-circle distance in km, rounded to metres.
        static double Km(double lat, double lng, Place p)
        {
            double r = Math.PI / 180, dLat = (p.Lat - lat) * r, dLng = (p.Lng - lng) * r;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat * r) * Math.Cos(p.Lat * r) * Math.Pow(Math.Sin(dLng / 2), 2);
            return Math.Round(2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(h))), 3);
        }

        Reply Brightkite(Request q, string rest, Dictionary<string, string> qs)
        {
            User me = SignedIn(q);
            if (me == null) return Challenge("BrightKite API");
            if (rest == "me/placemarks.xml")
                return Xml("<placemarks type=\"array\">" + string.Concat(marks.Where(k => k.U == me).Select(k =>
                    "<placemark>" + PlaceXml(k.P) + E("checkins", k.Checkins) + E("notes", k.Notes.Count) + "</placemark>")) + "</placemarks>");
            Match m = Regex.Match(rest, "^places/([^/]+)/(checkins|notes)");
            if (!m.Success) return NotFound();
            if (q.Method != "POST") return Text(405, "Use POST");
            Place place = places.FirstOrDefault(x => x.Id == m.Groups[1].Value);
            if (place == null) return NotFound();
            Mark mark = marks.FirstOrDefault(x => x.U == me && x.P == place);
            string created = E("created_at", Second(DateTime.UtcNow).ToString(DateFormat, Inv)) + E("creator", me.Screen) + PlaceXml(place);
            if (m.Groups[2].Value == "checkins")
            {
                if (mark == null) marks.Add(mark = new Mark { U = me, P = place });
                mark.Checkins++;
                return Xml("<checkin>" + E("id", mark.Checkins) + created + "</checkin>");
            }
            string text;
            if (!qs.TryGetValue("note[body]", out text) || text.Trim().Length == 0) return Text(400, "Missing note[body]");
            if (mark == null) marks.Add(mark = new Mark { U = me, P = place });
            mark.Notes.Add(text);
            return Xml("<note>" + E("id", mark.Notes.Count) + E("body", text) + created + "</note>");
        }

        static string PlaceXml(Place p)
        {
            return "<place>" + E("id", p.Id) + E("name", p.Name) + E("latitude", p.Lat) + E("longitude", p.Lng) + "</place>";
        }
    }
}
