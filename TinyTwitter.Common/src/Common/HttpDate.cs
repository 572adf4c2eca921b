/*
 * Parses timestamps written in TwitterDateFormat and formats dates in RFC 1123 form for HTTP
 * headers.
 */
using System;
using System.Globalization;

namespace TinyTwitter.Common
{
    public class HttpDate
    {
        public static readonly string TwitterDateFormat = 
            "ddd MMM dd HH:mm:ss zzz yyyy";

        private HttpDate()
        {

        }

        /// <summary>
        /// Any parse failure, null input included, returns the current local time instead of
        /// throwing.
        /// </summary>
        public static DateTime Parse(string s)
        {
            try
            {
                return DateTime.ParseExact(s, 
                    HttpDate.TwitterDateFormat, 
                    CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // swallow bad dates
                return DateTime.Now;
            }
        }

        public static string Convert(DateTime dt)
        {
            // The value is converted to UTC first because the RFC 1123 pattern writes a literal
            // GMT without converting the value.
            return dt.ToUniversalTime().ToString(
                CultureInfo.InvariantCulture.DateTimeFormat.RFC1123Pattern);
        }
    }
}
