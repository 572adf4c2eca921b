/*
 * Builds one GET request to the Tinyurl service's api-create.php endpoint, reads the whole
 * response body through a StreamReader and returns that text, with every exception swallowed so
 * callers only ever see text or the initial empty result.
 */
using System;
using System.Net;
using System.IO;

namespace TinyTwitter.Data
{
    public class TinyurlAPI
    {
        private const int API_TIMEOUT = 60000;

        /// <summary>
        /// Returns the shortened link text, trimmed, or an empty string on any failure. url is
        /// inserted into the query string as given.
        /// </summary>
        public static string Shrink(string url)
        {
            // Starting empty means a failure anywhere before ReadToEnd leaves this value, and the
            // final Trim still works on it.
            string result = string.Empty;

            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;
            Stream httpStream = null;
            StreamReader httpStreamReader = null;

            try
            {
                string querystring = string.Format("{0}/api-create.php?url={1}", TinyTwitter.Common.Lookup.ServiceAddresses.Tinyurl, url);

                httpRequest = (HttpWebRequest)WebRequest.Create(querystring);
                httpRequest.Method = "GET";

                // Timeout in milliseconds (60 seconds).
                httpRequest.Timeout = API_TIMEOUT;

                // An error status code makes GetResponse throw WebException, which the empty catch
                // turns into an empty result.
                httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                httpStream = httpResponse.GetResponseStream();

                httpStreamReader = new StreamReader(httpStream);

                result = httpStreamReader.ReadToEnd();
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Each resource is released only if it was created, so a failure partway leaves
                // the later ones null and skipped.
                if (httpStreamReader != null)
                {
                    httpStreamReader.Close();
                }

                if (httpStream != null)
                {
                    httpStream.Close();
                }

                if (httpResponse != null)
                {
                    httpResponse.Close();
                }

                if (httpRequest != null)
                {
                    httpRequest.Abort();
                }
            }

            return result.Trim();
        }

    }
}
