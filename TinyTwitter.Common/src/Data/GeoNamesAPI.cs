/*
 * Queries the GeoNames web service about what lies near a latitude and longitude, and returns the
 * response body as trimmed text without parsing it. The three public methods differ only in the
 * path they append to ServiceAddresses.GeoNames. Each returns an empty string without any request
 * while a phone call is active. Otherwise it sends the request through an optional proxy, reads
 * the body as UTF-8, and turns failures into exceptions with short user-facing messages. A
 * one-shot Timer aborts a request that runs past the request timeout plus a 30-second margin;
 * nothing is kept between calls.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using Microsoft.WindowsMobile.Status;

namespace TinyTwitter.Data
{
    public class GeoNamesAPI
    {
        /// <summary>
        /// Sixty seconds in milliseconds, used as HttpWebRequest.Timeout and as the base of the
        /// 90-second watchdog.
        /// </summary>
        private const int API_TIMEOUT = 60000;

        /// <summary>
        /// Runs on a thread-pool thread. Aborting makes a blocked GetResponse or Read throw a
        /// WebException without a response, which the catch below reports as "Check your
        /// connection".
        /// </summary>
        private static void APITimeoutHandler(Object obj)
        {
            if (obj != null && obj is HttpWebRequest)
            {
                HttpWebRequest req = (HttpWebRequest)obj;
                req.Abort();
            }
        }

        /// <summary>
        /// lat and lon are inserted into the URL as given, without escaping. proxyIP must not be
        /// null because its Length is read; an empty string means no proxy.
        /// </summary>
        public static string FindNearby(string lat, string lon, string proxyIP, int proxyPort)
        {
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;
            Stream httpStream = null;

            StringBuilder result = new StringBuilder();
            Timer tmrTimeout = null;

            try
            {
                // Stays 0 if reading the phone state throws, so the request goes ahead when the
                // call count cannot be read.
                int callCount = 0;

                try
                {
                    callCount = SystemState.PhoneActiveCallCount;
                }
                catch
                {
                }

                if (callCount > 0)
                {
                    // Returning inside the try still runs the finally block, where every resource
                    // is still null and so skipped.
                    return string.Empty;
                }
                else
                {
                    // The base address is joined before formatting, so for lat "47.6" and lon
                    // "-122.3" the URL is the base followed by /findNearby?lat=47.6&lng=-122.3.
                    string url = string.Format(TinyTwitter.Common.Lookup.ServiceAddresses.GeoNames + "/findNearby?lat={0}&lng={1}", lat, lon);

                    httpRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpRequest.Timeout = API_TIMEOUT;

                    // A proxy is set only for a non-empty address and a port of zero or more.
                    if ((proxyIP.Length > 0) && (proxyPort >= 0))
                    {
                        httpRequest.Proxy = new WebProxy(proxyIP, proxyPort);
                    }

                    // Fires once after 90 000 ms (60 000 + 30 000); Timeout.Infinite stops it
                    // repeating. Unlike Timeout, it also bounds the body reads below.
                    tmrTimeout = new Timer(new TimerCallback(APITimeoutHandler), httpRequest, API_TIMEOUT + 30000, Timeout.Infinite);

                    httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                    httpStream = httpResponse.GetResponseStream();

                    byte[] bResponse = new byte[1024];
                    // One decoder for the whole body, so a character split between two chunks stays whole.
                    Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                    // Sized for the most characters that one 1024-byte chunk can decode to.
                    char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(1024)];

                    int bytesRead = 0;

                    // Reads in 1024-byte chunks until Read returns 0; only the whole text is trimmed.
                    bytesRead = httpStream.Read(bResponse, 0, 1024);
                    // The first read happens before the loop. The last read returns 0 and decodes
                    // nothing, so an empty body gives an empty string.
                    string resString = new string(chars, 0, decoder.GetChars(bResponse, 0, bytesRead, chars, 0));
                    result.Append(resString);

                    while (bytesRead > 0)
                    {
                        bytesRead = httpStream.Read(bResponse, 0, 1024);
                        resString = new string(chars, 0, decoder.GetChars(bResponse, 0, bytesRead, chars, 0));
                        result.Append(resString);
                    }
                }
            }
            catch (WebException we)
            {
                Exception errorResult = null;

                // Look at exception detail to provide best error message
                if (we.Response != null)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)we.Response;

                    // A 304 returns an empty string, the same result as during a phone call, so
                    // the caller cannot tell the two apart.
                    if (errorResponse.StatusCode == HttpStatusCode.NotModified)
                    {
                        return string.Empty;
                    }

                    // Check for authentication issues
                    if ((errorResponse.StatusCode == HttpStatusCode.Unauthorized)
                        || (errorResponse.StatusCode == HttpStatusCode.Forbidden)
                        || (errorResponse.StatusCode == HttpStatusCode.NotFound))
                    {
                        // Statuses 401, 403 and 404 all produce this message; every other status
                        // produces the connection message with an exclamation mark.
                        errorResult = new Exception("Your credentials appear to be invalid!");
                    }
                    else
                    {
                        errorResult = new Exception("Check your connection!");
                    }

                }
                else
                {
                    // No response at all, such as a name lookup failure, a timeout or an abort by
                    // the watchdog.
                    errorResult = new Exception("Check your connection");
                }

                // Thrown from inside a catch, so the general catch below does not handle it and
                // the caller receives this message.
                throw errorResult;
            }
            catch
            {
                // Any other failure, such as a NullReferenceException from a null proxyIP or a
                // UriFormatException from a bad address, is replaced by this message and the
                // original exception is dropped.
                throw new Exception("Check your connection");
            }
            finally
            {
                // Disposed first so the watchdog cannot fire while the request is being torn down.
                if (tmrTimeout != null)
                {
                    tmrTimeout.Dispose();
                }
                if (httpStream != null)
                {
                    httpStream.Close();
                }

                if (httpRequest != null)
                {
                    // Called on the success path as well; by then the body has been fully read, so
                    // the returned text is unaffected.
                    httpRequest.Abort();
                }

                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
            }

            // Only reached on success; leading and trailing whitespace of the whole body is
            // removed.
            return result.ToString().Trim();
        }

        /// <summary>
        /// Same flow as FindNearby, but against the findNearbyPlaceName path.
        /// </summary>
        public static string FindNearbyPlaceName(string lat, string lon, string proxyIP, int proxyPort)
        {
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;
            Stream httpStream = null;

            StringBuilder result = new StringBuilder();
            Timer tmrTimeout = null;

            try
            {
                int callCount = 0;

                try
                {
                    callCount = SystemState.PhoneActiveCallCount;
                }
                catch
                {
                }

                if (callCount > 0)
                {
                    return string.Empty;
                }
                else
                {
                    // For lat "47.6" and lon "-122.3" this gives the base followed by
                    // /findNearbyPlaceName?lat=47.6&lng=-122.3.
                    string url = string.Format(TinyTwitter.Common.Lookup.ServiceAddresses.GeoNames + "/findNearbyPlaceName?lat={0}&lng={1}", lat, lon);

                    httpRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpRequest.Timeout = API_TIMEOUT;

                    if ((proxyIP.Length > 0) && (proxyPort >= 0))
                    {
                        httpRequest.Proxy = new WebProxy(proxyIP, proxyPort);
                    }

                    // Same 90-second one-shot watchdog as in FindNearby.
                    tmrTimeout = new Timer(new TimerCallback(APITimeoutHandler), httpRequest, API_TIMEOUT + 30000, Timeout.Infinite);

                    httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                    httpStream = httpResponse.GetResponseStream();

                    byte[] bResponse = new byte[1024];
                    // One decoder for the whole body, so a character split between two chunks stays whole.
                    Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                    char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(1024)];

                    int bytesRead = 0;

                    bytesRead = httpStream.Read(bResponse, 0, 1024);
                    string resString = new string(chars, 0, decoder.GetChars(bResponse, 0, bytesRead, chars, 0));
                    result.Append(resString);

                    while (bytesRead > 0)
                    {
                        bytesRead = httpStream.Read(bResponse, 0, 1024);
                        resString = new string(chars, 0, decoder.GetChars(bResponse, 0, bytesRead, chars, 0));
                        result.Append(resString);
                    }
                }
            }
            catch (WebException we)
            {
                Exception errorResult = null;

                // Look at exception detail to provide best error message
                if (we.Response != null)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)we.Response;

                    if (errorResponse.StatusCode == HttpStatusCode.NotModified)
                    {
                        // A 304 again yields an empty string, not an exception.
                        return string.Empty;
                    }

                    // Check for authentication issues
                    if ((errorResponse.StatusCode == HttpStatusCode.Unauthorized)
                        || (errorResponse.StatusCode == HttpStatusCode.Forbidden)
                        || (errorResponse.StatusCode == HttpStatusCode.NotFound))
                    {
                        errorResult = new Exception("Your credentials appear to be invalid!");
                    }
                    else
                    {
                        errorResult = new Exception("Check your connection!");
                    }

                }
                else
                {
                    errorResult = new Exception("Check your connection");
                }

                throw errorResult;
            }
            catch
            {
                throw new Exception("Check your connection");
            }
            finally
            {
                if (tmrTimeout != null)
                {
                    tmrTimeout.Dispose();
                }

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

            return result.ToString().Trim();
        }

        /// <summary>
        /// Same flow as FindNearby, but against the findNearestAddress path.
        /// </summary>
        public static string FindNearestAddress(string lat, string lon, string proxyIP, int proxyPort)
        {
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;
            Stream httpStream = null;

            StringBuilder result = new StringBuilder();
            Timer tmrTimeout = null;

            try
            {
                int callCount = 0;

                try
                {
                    callCount = SystemState.PhoneActiveCallCount;
                }
                catch
                {
                }

                if (callCount > 0)
                {
                    return string.Empty;
                }
                else
                {
                    // For lat "47.6" and lon "-122.3" this gives the base followed by
                    // /findNearestAddress?lat=47.6&lng=-122.3.
                    string url = string.Format(TinyTwitter.Common.Lookup.ServiceAddresses.GeoNames + "/findNearestAddress?lat={0}&lng={1}", lat, lon);

                    httpRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpRequest.Timeout = API_TIMEOUT;

                    if ((proxyIP.Length > 0) && (proxyPort >= 0))
                    {
                        httpRequest.Proxy = new WebProxy(proxyIP, proxyPort);
                    }

                    // Same 90-second one-shot watchdog as in FindNearby.
                    tmrTimeout = new Timer(new TimerCallback(APITimeoutHandler), httpRequest, API_TIMEOUT + 30000, Timeout.Infinite);

                    httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                    httpStream = httpResponse.GetResponseStream();

                    byte[] bResponse = new byte[1024];
                    // One decoder for the whole body, so a character split between two chunks stays whole.
                    Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                    char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(1024)];

                    int bytesRead = 0;

                    bytesRead = httpStream.Read(bResponse, 0, 1024);
                    string resString = new string(chars, 0, decoder.GetChars(bResponse, 0, bytesRead, chars, 0));
                    result.Append(resString);

                    while (bytesRead > 0)
                    {
                        bytesRead = httpStream.Read(bResponse, 0, 1024);
                        resString = new string(chars, 0, decoder.GetChars(bResponse, 0, bytesRead, chars, 0));
                        result.Append(resString);
                    }
                }
            }
            catch (WebException we)
            {
                Exception errorResult = null;

                // Look at exception detail to provide best error message
                if (we.Response != null)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)we.Response;

                    if (errorResponse.StatusCode == HttpStatusCode.NotModified)
                    {
                        return string.Empty;
                    }

                    // Check for authentication issues
                    if ((errorResponse.StatusCode == HttpStatusCode.Unauthorized)
                        || (errorResponse.StatusCode == HttpStatusCode.Forbidden)
                        || (errorResponse.StatusCode == HttpStatusCode.NotFound))
                    {
                        errorResult = new Exception("Your credentials appear to be invalid!");
                    }
                    else
                    {
                        errorResult = new Exception("Check your connection!");
                    }

                }
                else
                {
                    errorResult = new Exception("Check your connection");
                }

                throw errorResult;
            }
            catch
            {
                // As in the other two methods, any non-web failure is reported with the generic
                // connection message.
                throw new Exception("Check your connection");
            }
            finally
            {
                if (tmrTimeout != null)
                {
                    tmrTimeout.Dispose();
                }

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

            // Trimmed whole body, or an empty string for an empty response.
            return result.ToString().Trim();
        }
    }
}
