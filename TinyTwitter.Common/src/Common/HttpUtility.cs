using System.Net;

namespace TinyTwitter.Common
{
    /// <summary>
    /// URL and HTML encoding for the service calls, handed on to the framework's WebUtility.
    /// </summary>
    public class HttpUtility
    {
        private HttpUtility() { }

        public static string UrlEncode(string str)
        {
            return WebUtility.UrlEncode(str);
        }

        public static string HtmlEncode(string str)
        {
            return WebUtility.HtmlEncode(str);
        }

        public static string HtmlDecode(string str)
        {
            return WebUtility.HtmlDecode(str);
        }
    }
}
