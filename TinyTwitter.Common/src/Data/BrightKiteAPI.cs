/*
 * Wraps calls to the BrightKite web service over HttpWebRequest with NetworkCredential
 * credentials: GetPlacemarks fetches the user's placemarks as XML text, while Checkin and SendNote
 * post to a place and ignore the response body. Each method adds a proxy only when proxyIP is
 * non-empty and proxyPort is not negative, and turns failures into plain exceptions whose message
 * says whether the credentials or the connection is at fault.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.WindowsMobile.Status;
using TinyTwitter.Common;

namespace TinyTwitter.Data
{
	public class BrightKiteAPI
	{
		const int API_TIMEOUT = 60000;
		
		/// <summary>
		/// Timer callback for GetPlacemarks: aborts the request passed as state, which makes a
		/// GetResponse or Read still blocked on it throw and ends the call.
		/// </summary>
		private static void APITimeoutHandler(object obj)
		{
			if ( obj != null && obj is HttpWebRequest )
			{
				((HttpWebRequest)obj).Abort();
			}
		}

		public static string GetPlacemarks(string userName, string password, string proxyIP, int proxyPort)
		{
			HttpWebRequest webRequest = null;
			HttpWebResponse webResponse = null;
			Stream stream				= null;
			StringBuilder response		= new StringBuilder();
			Timer apiTimer				= null;
			
			try
			{
				int callStatus		= 0;
				
				try
				{
					// Reads the phone's active call count; if reading it throws, the count stays 0
					// and the request goes ahead. With a call in progress the method returns an
					// empty string without touching the network.
					callStatus	= SystemState.PhoneActiveCallCount;
				}
				catch{}
				if ( callStatus > 0 )
				{
				    return string.Empty;
				}
				
				string	apiUrl = TinyTwitter.Common.Lookup.ServiceAddresses.BrightKite + "/me/placemarks.xml";
								
				webRequest					= (HttpWebRequest) WebRequest.Create(apiUrl);
				webRequest.Credentials		= new NetworkCredential(userName, password);
				webRequest.Timeout			= API_TIMEOUT;
				
				if (proxyIP.Length > 0 && proxyPort >= 0)
				{
					webRequest.Proxy		= new WebProxy(proxyIP, proxyPort);
				}
				
				// A one-shot timer (period -1) set to 1.5 × 60000 = 90000 ms, longer than the
				// request's own Timeout, aborts the request if it is still running by then.
				apiTimer	= new Timer(APITimeoutHandler, webRequest, Convert.ToInt32(API_TIMEOUT * 1.5), -1) ;					
				webResponse	= (HttpWebResponse)webRequest.GetResponse();
				stream		= webResponse.GetResponseStream();
		
				byte[] buffer	= new byte[1024];
				// One decoder for the whole body, so a character split between two chunks stays whole.
				Decoder decoder	= System.Text.Encoding.UTF8.GetDecoder();
				char[] chars	= new char[System.Text.Encoding.UTF8.GetMaxCharCount(1024)];

				int count	= 0;
				
				// The first chunk is read before the loop; the loop's last Read returns 0, which
				// decodes to an empty string and ends it.
				count		= stream.Read(buffer, 0, 1024);
				string txt = new string(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
				// Chunks are appended as they are; only the whole text is trimmed.
				response.Append(txt);
				while (count > 0)
				{
					count			= stream.Read(buffer, 0, 1024);
					txt				= new string(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
					response.Append(txt);
				}
			}
			catch(System.Net.WebException webEx)
			{
				System.Exception ex = null;
				
				if (webEx.Response != null)
				{
					HttpWebResponse httpResponse = (HttpWebResponse) webEx.Response;
					
					// A 304 Not Modified is not treated as an error: it yields an empty string,
					// the same as an active call.
					if ( httpResponse.StatusCode == HttpStatusCode.NotModified)
					{
						httpResponse.Close();
						return string.Empty;
					}
					
					// 401, 403 and 404 are all reported as bad credentials; any other status as a
					// connection problem.
					if ( httpResponse.StatusCode == HttpStatusCode.Unauthorized ||
						httpResponse.StatusCode == HttpStatusCode.Forbidden		||
						httpResponse.StatusCode == HttpStatusCode.NotFound )
					{
						ex = new Exception("Your credentials appear to be invalid!");
					}
					else
					{
						ex = new Exception ("Check your connection!" );
					}
					httpResponse.Close();
				}
				else
				{
					ex = new Exception ("Check your connection");
				}

				throw ex;
			}
			catch(Exception ex)
			{
				// Any other failure loses its details and becomes the generic connection message.
				// Exceptions thrown by the WebException handler above are not caught here.
				throw new Exception ("Check your connection");
			}
			finally
			{
				// Runs on every exit, including the early returns; each resource is checked for
				// null because a return or failure can come before it was created.
				if (apiTimer != null)
				{
					apiTimer.Dispose();
				}

				if (stream != null)
				{
					stream.Close();
				}
				
				if (webRequest != null)
				{
					webRequest.Abort();
				}
				
				if (webResponse != null)
				{
					webResponse.Close();
				}
			}
			
			return response.ToString().Trim();
		}

		/// <summary>
		/// Posts a check-in to placeId with no request body and discards the response, so success
		/// shows only as the absence of an exception. Unlike GetPlacemarks it sets no Timeout or
		/// abort timer and does not check for an active call.
		/// </summary>
		public static void Checkin(string userName, string password, string proxyIP, int proxyPort, string placeId)
		{
			HttpWebRequest webRequest	= null;
			Stream stream				= null;
			
			try
			{
				// placeId is inserted into the URL path as given, without encoding.
				string apiUrl = string.Format(TinyTwitter.Common.Lookup.ServiceAddresses.BrightKite + "/places/{0}/checkins", placeId);

				webRequest					= (HttpWebRequest) WebRequest.Create(apiUrl);
				webRequest.Method			= "POST";
				webRequest.Credentials		= new NetworkCredential(userName, password);
				
				if (proxyIP.Length > 0 && proxyPort >= 0)
				{
					webRequest.Proxy		= new WebProxy(proxyIP, proxyPort);
				}
				
				HttpWebResponse webResponse	= (HttpWebResponse)webRequest.GetResponse();
				webResponse.Close();
			}
			catch(System.Net.WebException webEx)
			{
				System.Exception ex = null;
				
				if (webEx.Response != null)
				{
					HttpWebResponse httpResponse = (HttpWebResponse) webEx.Response;
					if ( httpResponse.StatusCode == HttpStatusCode.Unauthorized ||
						httpResponse.StatusCode == HttpStatusCode.Forbidden		||
						httpResponse.StatusCode == HttpStatusCode.NotFound )
					{
						ex = new Exception("Your credentials appear to be invalid!");
					}
					else
					{
						ex = new Exception ("Check your connection!" );
					}
					httpResponse.Close();
				}
				else
				{
					ex = new Exception ("Check your connection");
				}

				throw ex;
			}
			catch(Exception ex)
			{
				throw new Exception ("Check your connection");
			}
			finally
			{				
				if (stream != null)
				{
					stream.Close();
				}
				
				if (webRequest != null)
				{
					webRequest.Abort();
				}
			}
		}

		/// <summary>
		/// Posts a note to placeId. The note is URL-encoded into the request URL as the query
		/// note[body]=..., and there is no request body.
		/// </summary>
		public static void SendNote(string userName, string password, string proxyIP, int proxyPort, string placeId, string note)
		{
			HttpWebRequest webRequest	= null;
			Stream stream				= null;
			
			try
			{
				// Only note is URL-encoded; placeId goes into the path as given.
				string apiUrl = string.Format(TinyTwitter.Common.Lookup.ServiceAddresses.BrightKite + "/places/{0}/notes?note[body]={1}", placeId, HttpUtility.UrlEncode(note));

				webRequest					= (HttpWebRequest) WebRequest.Create(apiUrl);
				webRequest.Method			= "POST";
				webRequest.Credentials		= new NetworkCredential(userName, password);
				
				if (proxyIP.Length > 0 && proxyPort >= 0)
				{
					webRequest.Proxy		= new WebProxy(proxyIP, proxyPort);
				}
				
				HttpWebResponse webResponse	= (HttpWebResponse)webRequest.GetResponse();
				webResponse.Close();
			}
			catch(System.Net.WebException webEx)
			{
				System.Exception ex = null;
				
				if (webEx.Response != null)
				{
					HttpWebResponse httpResponse = (HttpWebResponse) webEx.Response;
					if ( httpResponse.StatusCode == HttpStatusCode.Unauthorized ||
						httpResponse.StatusCode == HttpStatusCode.Forbidden		||
						httpResponse.StatusCode == HttpStatusCode.NotFound )
					{
						ex = new Exception("Your credentials appear to be invalid!");
					}
					else
					{
						ex = new Exception ("Check your connection!" );
					}
					httpResponse.Close();
				}
				else
				{
					ex = new Exception ("Check your connection");
				}

				throw ex;
			}
			catch(Exception ex)
			{
				throw new Exception ("Check your connection");
			}
			finally
			{				
				if (stream != null)
				{
					stream.Close();
				}
				
				if (webRequest != null)
				{
					webRequest.Abort();
				}
			}
		}
		
		}
}
