using System;
using System.Xml;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using TinyTwitter.Common;
using TinyTwitter.Common.Data;
using Microsoft.WindowsMobile.Status;

namespace TinyTwitter.Data
{										
	/// <summary>
	/// Static wrapper around the service's XML interface; each call builds its own request, signs
	/// in with the given credentials and returns the raw response text.
	/// </summary>
	public class TwitterAPI
	{			
		//API Request Timeout -------------------------
		private const int API_TIMEOUT = 60000;				
		
		/// <summary>
		/// Returns the current version of a dll or the program
		/// from a website
		/// </summary>		
		/// <param name="type">Name of the version document</param>
		/// <returns>TinyTwitter.Common.Data.Version object</returns>
		public static TinyTwitter.Common.Data.Version GetCurrentVersion(string type)
		{
			// Any failure below is thrown as "Check your connection", so the caller does not take
			// the empty Version for the published one.
			TinyTwitter.Common.Data.Version version = new TinyTwitter.Common.Data.Version();			
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StreamReader _StreamReader = null;
			try
			{
				StringBuilder URLString = new StringBuilder();				
				// The document name is appended as is, so a type of "app" requests app.xml under
				// this folder.
				URLString.Append(TinyTwitter.Common.Lookup.ServiceAddresses.Updates + "/versions/");
				URLString.Append(type);
				URLString.Append(@".xml");
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(URLString.ToString());
				_HTTPWebRequest.Method = "GET";
				_HTTPWebRequest.Timeout = API_TIMEOUT;
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				_StreamReader = new System.IO.StreamReader(	_ReceivedHTTPWebStream );
				string XMLData = _StreamReader.ReadToEnd();
				using (StringReader _StringReader = new StringReader(XMLData))
				{
					using (XmlTextReader _xmlTextReader = new XmlTextReader(_StringReader))
					{
						// With no resolver, the reader does not fetch external DTDs or entities
						// named in the downloaded document.
						_xmlTextReader.XmlResolver = null;
						while (_xmlTextReader.Read())
						{
							if (_xmlTextReader.NodeType == XmlNodeType.Element)
							{
								// Names are compared upper-cased, so "version" and "Version" both
								// match; if several such elements exist, the last one read wins.
								if (_xmlTextReader.Name.ToUpper() == "VERSION")
								{
									// XMLData is reused to hold the version text; if no element
									// matched it still holds the whole document and the parsing
									// below fails into the catch.
									XMLData = _xmlTextReader.ReadString().Trim();
								}
							}									
						}
								
						// Expects at least three dot-separated integers, e.g. "1.4.12" gives Major
						// 1, Minor 4, Build 12; fewer parts or non-numeric text end in the catch.
						string[] RawVersion = XMLData.Split('.');
						version.Major = Convert.ToInt32(RawVersion[0]);
						version.Minor = Convert.ToInt32(RawVersion[1]);
						version.Build = Convert.ToInt32(RawVersion[2]);
					}
				}	
			}
			catch (System.Exception ex)
			{
				throw new Exception("Check your connection");
			}
			finally
			{
				// Reader, stream and response are closed in that order whether or not the download
				// succeeded; the request is aborted last.
				if (_StreamReader != null)
					_StreamReader.Close();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
			}
			return version;
		}
		
		/// <summary>
		/// Timer callback: aborts the request it was handed, making the blocked GetResponse or Read
		/// throw on the calling thread.
		/// </summary>
		private static void APITimeoutHandler(object obj)
		{
			// The state object is checked, so a null or a different object is ignored.
			if (obj != null && obj is HttpWebRequest)
				((HttpWebRequest)(obj)).Abort();
		}
		/// <summary>
		/// Returns the timeline for the user specified including that
		/// user's updates
		/// </summary>		
		/// <param name="userName">Valid Twitter username</param>
		/// <param name="password">Valid Twitter password for the twitter username</param>
		/// <param name="userId">User's Twitter ID to view Timeline</param>
		/// <param name="proxyIP">The IP address of the proxy server to be used (otherwise blank)</param>
		/// <param name="proxyPort">The port of the proxy server to be used (otherwise 0)</param>
		/// <exception cref = "Exception"></exception>
		/// <returns>XML containing updates</returns>
		public static string GetUserTimeline(	string userName, string password, 
												string userId, string proxyIP, int proxyPort)
		{
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StringBuilder _StringBuilder = new StringBuilder();
			Timer _Timer = null;
			try
			{
				//stop from making HTTP request if in Phone Call
				int callCount = 0;
				// If the call count cannot be read it stays 0, so the request goes ahead.
				try { callCount = SystemState.PhoneActiveCallCount; }
				catch { }
				// During a call no request is made and the empty string is returned, the same
				// result as a 304 below, so callers cannot tell the two apart.
				if (callCount > 0) return string.Empty;
										
				// userId goes into the query string without encoding.
				string userTimelineURL = 	TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/statuses/user_timeline.xml?" + 
					"id=" + userId;
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(userTimelineURL);
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);
				_HTTPWebRequest.Timeout = API_TIMEOUT;				
				
				// A proxy is used only when an address is given; otherwise the platform default
				// applies.
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				// One-shot timer (period Infinite) that aborts the request after 90 s;
				// HttpWebRequest.Timeout (60 s) does not cover reading the body, so this bounds
				// the whole download.
				_Timer = new Timer(new TimerCallback(APITimeoutHandler),_HTTPWebRequest, 90000 , System.Threading.Timeout.Infinite );
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();					
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				const int KBSIZE = 1024;
				byte[] BytesRX = new byte[KBSIZE];
				// One decoder for the whole body, so a character split between two blocks stays whole.
				Decoder BlockDecoder = Encoding.UTF8.GetDecoder();
				char[] CharsRX = new char[Encoding.UTF8.GetMaxCharCount(KBSIZE)];
				Int32 BytesProcessed = 0;
				// The body is read in 1 KB blocks and decoded as UTF-8; only the whole text is trimmed.
				BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
				string BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
				_StringBuilder.Append(BlockText);
				// The loop ends when Read returns 0; that final empty read appends an empty
				// string.
				while(BytesProcessed > 0)
				{
					BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
					BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
					_StringBuilder.Append(BlockText);                     
				}
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					// 304 Not Modified counts as "nothing new" and returns the empty string
					// instead of throwing.
					if (WR.StatusCode == HttpStatusCode.NotModified)
					{
						return string.Empty;
					}
					else if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
							(WR.StatusCode == HttpStatusCode.Forbidden) || 
							(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception(string.Format("You are not authorized to view {0}'s timeline; it appears to be protected.",userId));					
					else									
						exception = new Exception("Check your connection!");
				}
				else
					exception = new Exception("Check your connection");
				// Thrown from inside a catch block, so the general catch below does not replace
				// this message; callers see the status-specific text.
				throw exception;
			}
			catch (System.Exception ex)
			{				
				// Any other failure, including the abort from the timer if it does not surface as
				// a WebException, is reported with this one generic message.
				throw new Exception("Check your connection");
			}
			finally
			{
				// The timer is disposed first so its callback cannot fire while or after the
				// request is torn down.
				if (_Timer != null)
					_Timer.Dispose();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				// Aborting after a successful read releases the connection; it has no effect on
				// the text already collected.
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
			}
			return _StringBuilder.ToString().Trim();
		}
		
		/// <summary>
		/// Returns the updates for the user's friends
		/// </summary>		
		/// <param name="userName">Valid Twitter username</param>
		/// <param name="password">Valid Twitter password for the twitter username</param>
		/// <param name="proxyIP">The IP address of the proxy server to be used (otherwise blank)</param>
		/// <param name="proxyPort">The port of the proxy server to be used (otherwise 0)</param>
		/// <param name="since">(Optional) Updates since the last time; solves duplicate results</param>
		/// <exception cref = "Exception"></exception>
		/// <returns>XML containing updates</returns>
		public static string GetFriendUpdates(string userName, string password, 
			string proxyIP, int proxyPort, string since)
		{
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StringBuilder _StringBuilder = new StringBuilder();
			Timer _Timer = null;
			try 
			{
				//stop from making HTTP request if in Phone Call
				int callCount = 0;
				try { callCount = SystemState.PhoneActiveCallCount; }
				catch { }
				if (callCount > 0) return string.Empty;
				
				// Without a since value the URL carries no query string and the service decides
				// how many updates to send.
				string friendUpdateURL = TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/statuses/friends_timeline.xml";				
				if (since.Length > 0)
				{
					// since is URL-encoded because it may hold spaces, commas or colons.
					friendUpdateURL = friendUpdateURL + "?since=" + TinyTwitter.Common.HttpUtility.UrlEncode(since);
				}
				
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(friendUpdateURL);
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);
				_HTTPWebRequest.Timeout = API_TIMEOUT;				
				
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				_Timer = new Timer(new TimerCallback(APITimeoutHandler),_HTTPWebRequest, 90000 , System.Threading.Timeout.Infinite );
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();					
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				const int KBSIZE = 1024;
				byte[] BytesRX = new byte[KBSIZE];
				// One decoder for the whole body, so a character split between two blocks stays whole.
				Decoder BlockDecoder = Encoding.UTF8.GetDecoder();
				char[] CharsRX = new char[Encoding.UTF8.GetMaxCharCount(KBSIZE)];
				Int32 BytesProcessed = 0;
				BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
				string BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
				_StringBuilder.Append(BlockText);
				while(BytesProcessed > 0)
				{
					BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
					BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
					_StringBuilder.Append(BlockText);                     
				}
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					if (WR.StatusCode == HttpStatusCode.NotModified)
					{
						return string.Empty;
					}
					else if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
							(WR.StatusCode == HttpStatusCode.Forbidden) || 
							(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception(WR.StatusDescription);
				}
				else
					exception = new Exception("Check your connection");
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_Timer != null)
					_Timer.Dispose();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
			}
			return _StringBuilder.ToString().Trim();
		}
		
		/// <summary>
		/// Returns users they are following
		/// </summary>		
		/// <param name="userName">Valid Twitter username</param>
		/// <param name="password">Valid Twitter password for the twitter username</param>
		/// <param name="proxyIP">The IP address of the proxy server to be used (otherwise blank)</param>
		/// <param name="proxyPort">The port of the proxy server to be used (otherwise 0)</param>		
		/// <exception cref = "Exception"></exception>
		/// <returns>XML containing friends</returns>
		public static string GetFriends(string userName, string password,
										string proxyIP, int proxyPort)
		{
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StringBuilder _StringBuilder = new StringBuilder();
			Timer _Timer = null;
			try 
			{
				//stop from making HTTP request if in Phone Call
				int callCount = 0;
				try { callCount = SystemState.PhoneActiveCallCount; }
				catch { }
				if (callCount > 0) return string.Empty;

				// lite=true is sent on every call; there is no since parameter for this list.
				String friendsURL = TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/statuses/friends.xml?lite=true";					
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(friendsURL);
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);
				_HTTPWebRequest.Timeout = API_TIMEOUT;			

				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				_Timer = new Timer(new TimerCallback(APITimeoutHandler),_HTTPWebRequest, 90000 , System.Threading.Timeout.Infinite );
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();					
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				const int KBSIZE = 1024;
				byte[] BytesRX = new byte[KBSIZE];
				// One decoder for the whole body, so a character split between two blocks stays whole.
				Decoder BlockDecoder = Encoding.UTF8.GetDecoder();
				char[] CharsRX = new char[Encoding.UTF8.GetMaxCharCount(KBSIZE)];
				Int32 BytesProcessed = 0;
				BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
				string BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
				_StringBuilder.Append(BlockText);
				while(BytesProcessed > 0)
				{
					BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
					BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
					_StringBuilder.Append(BlockText);                     
				}					
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					if (WR.StatusCode == HttpStatusCode.NotModified)
					{
						return string.Empty;
					}
					else if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
						(WR.StatusCode == HttpStatusCode.Forbidden) || 
						(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception(WR.StatusDescription);
				}
				else
					exception = new Exception(we.Message);
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_Timer != null)
					_Timer.Dispose();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
			}
			return _StringBuilder.ToString().Trim();
		}
		
		/// <summary>
		/// Returns the replies
		/// </summary>		
		/// <param name="userName">Valid Twitter username</param>
		/// <param name="password">Valid Twitter password for the twitter username</param>
		/// <param name="proxyIP">The IP address of the proxy server to be used (otherwise blank)</param>
		/// <param name="proxyPort">The port of the proxy server to be used (otherwise 0)</param>
		/// <param name="since">(Optional) Updates since the last time; solves duplicate results</param>
		/// <exception cref = "Exception"></exception>
		/// <returns>XML containing updates</returns>
		public static string GetReplies(string userName, string password, 
						string proxyIP, int proxyPort, string since)
		{
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StringBuilder _StringBuilder = new StringBuilder();
			Timer _Timer = null;
			try 
			{
				//stop from making HTTP request if in Phone Call
				int callCount = 0;
				try { callCount = SystemState.PhoneActiveCallCount; }
				catch { }
				if (callCount > 0) return string.Empty;
				
				string repliesURL = TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/replies.xml";
				if (since.Length > 0)
				{
					repliesURL = repliesURL + "?since=" + TinyTwitter.Common.HttpUtility.UrlEncode(since);
				}
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(repliesURL);
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);
				_HTTPWebRequest.Timeout = API_TIMEOUT;				
				
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				_Timer = new Timer(new TimerCallback(APITimeoutHandler),_HTTPWebRequest, 90000 , System.Threading.Timeout.Infinite );
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();					
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				const int KBSIZE = 1024;
				byte[] BytesRX = new byte[KBSIZE];
				// One decoder for the whole body, so a character split between two blocks stays whole.
				Decoder BlockDecoder = Encoding.UTF8.GetDecoder();
				char[] CharsRX = new char[Encoding.UTF8.GetMaxCharCount(KBSIZE)];
				Int32 BytesProcessed = 0;
				BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
				string BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
				_StringBuilder.Append(BlockText);
				while(BytesProcessed > 0)
				{
					BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
					BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
					_StringBuilder.Append(BlockText);                     
				}
		   }
		   catch (System.Net.WebException we)
		   {
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					if (WR.StatusCode == HttpStatusCode.NotModified)
					{
						return string.Empty;
					}
					else if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
						(WR.StatusCode == HttpStatusCode.Forbidden) || 
						(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception("Check your connection!");
				}
				else
					exception = new Exception("Check your connection");
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_Timer != null)
					_Timer.Dispose();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
			}
			return _StringBuilder.ToString().Trim();
		}
		
		/// <summary>
		/// Returns direct updates others have directly sent directly to the user
		/// </summary>		
		/// <param name="userName">Valid Twitter username</param>
		/// <param name="password">Valid Twitter password for the twitter username</param>
		/// <param name="proxyIP">The IP address of the proxy server to be used (otherwise blank)</param>
		/// <param name="proxyPort">The port of the proxy server to be used (otherwise 0)</param>
		/// <param name="since">(Optional) Updates since the last time; solves duplicate results</param>
		/// <exception cref = "Exception"></exception>
		/// <returns>XML containing updates</returns>
		public static string GetInbox(string userName, string password, 
			string proxyIP, int proxyPort, string since)
		{
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StringBuilder _StringBuilder = new StringBuilder();
			Timer _Timer = null;
			try 
			{
				//stop from making HTTP request if in Phone Call
				int callCount = 0;
				try { callCount = SystemState.PhoneActiveCallCount; }
				catch { }
				if (callCount > 0) return string.Empty;
				
				string inboxURL = TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/direct_messages.xml";
				if (since.Length > 0)
				{
					inboxURL = inboxURL + "?since=" + TinyTwitter.Common.HttpUtility.UrlEncode(since);
				}
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(inboxURL);
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);
				_HTTPWebRequest.Timeout = API_TIMEOUT;				
				
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				_Timer = new Timer(new TimerCallback(APITimeoutHandler),_HTTPWebRequest, 90000 , System.Threading.Timeout.Infinite );
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();					
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				const int KBSIZE = 1024;
				byte[] BytesRX = new byte[KBSIZE];
				// One decoder for the whole body, so a character split between two blocks stays whole.
				Decoder BlockDecoder = Encoding.UTF8.GetDecoder();
				char[] CharsRX = new char[Encoding.UTF8.GetMaxCharCount(KBSIZE)];
				Int32 BytesProcessed = 0;				
				BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
				string BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
				_StringBuilder.Append(BlockText);
				while(BytesProcessed > 0)
				{
					BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
					BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
					_StringBuilder.Append(BlockText);                     
				}					
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					if (WR.StatusCode == HttpStatusCode.NotModified)
					{
						return string.Empty;
					}
					else if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
						(WR.StatusCode == HttpStatusCode.Forbidden) || 
						(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception("Check your connection!");
				}
				else
					exception = new Exception("Check your connection");
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_Timer != null)
					_Timer.Dispose();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
			}
			return _StringBuilder.ToString().Trim();
		}
		
		/// <summary>
		/// Updates the Twitter Feed
		/// </summary>		
		/// <param name="userName">Valid Twitter username</param>
		/// <param name="password">Valid Twitter password for the twitter username</param>
		/// <param name="update">Text to the update</param>
		/// <param name="proxyIP">The IP address of the proxy server to be used (otherwise blank)</param>
		/// <param name="proxyPort">The port of the proxy server to be used (otherwise 0)</param>
		/// <exception cref = "Exception"></exception>
		public static void SendUpdate(	string userName, string password, string update,
										string proxyIP, int proxyPort) 
		{
			HttpWebRequest _HTTPWebRequest = null;
			Stream _ReceivedHTTPWebStream = null;
			try 
			{
				// The text is sent as typed, URL-encoded.
				// The status travels in the query string of a POST that has no body.
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(
										TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/statuses/update.xml?status=" + 
										TinyTwitter.Common.HttpUtility.UrlEncode(update) +
										"&source=tinytwitter");
				_HTTPWebRequest.Method = "POST";			
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);			
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				// The response is only used to confirm success; any non-2xx status arrives as a
				// WebException.
				HttpWebResponse _HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();									
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					
					// Posting treats 304 like any other failure status, since there is no
					// empty-result case for a write.
					if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
							(WR.StatusCode == HttpStatusCode.Forbidden) || 
							(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception("Check your connection!");
				}
				else
					exception = new Exception("Check your connection");
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
			}
		}

		/// <summary>
		/// Updates the user's location
		/// </summary>		
		/// <param name="userName">Valid Twitter username</param>
		/// <param name="password">Valid Twitter password for the twitter username</param>		
		/// <param name="proxyIP">The IP address of the proxy server to be used (otherwise blank)</param>
		/// <param name="proxyPort">The port of the proxy server to be used (otherwise 0)</param>
		/// <param name="location">geo access track string [lat,long]</param>
		/// <exception cref = "Exception"></exception>
		public static void SendLocation(string userName, string password,
										string proxyIP, int proxyPort, string location)
		{
			HttpWebRequest _HTTPWebRequest = null;
			Stream _ReceivedHTTPWebStream = null;
			try 
			{
				// location is passed through as given, URL-encoded, e.g. "47.6,-122.3"; no format
				// check is made.
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(
					TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/account/update_location.xml?location=" +
					TinyTwitter.Common.HttpUtility.UrlEncode(location) +
					"&source=tinytwitter");
				_HTTPWebRequest.Method = "POST";			
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);			
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				HttpWebResponse _HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();									
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					
					if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
						(WR.StatusCode == HttpStatusCode.Forbidden) || 
						(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception("Check your connection!");
				}
				else
					exception = new Exception("Check your connection");
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
			}
		}

		/// <summary>
		/// Marks a status as a favourite and returns the service's XML reply, or the empty string
		/// during a call or on 304.
		/// </summary>
		public static string Favorite(string userName, string password, string proxyIP, int proxyPort, string statusId)
		{
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StringBuilder _StringBuilder = new StringBuilder();
			Timer _Timer = null;
			try 
			{
				//stop from making HTTP request if in Phone Call
				int callCount = 0;
				try { callCount = SystemState.PhoneActiveCallCount; }
				catch { }
				if (callCount > 0) return string.Empty;

				// The status id becomes a path segment and is inserted without encoding.
				string url = string.Format(TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/favorites/create/{0}.xml", statusId);
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(url);
				_HTTPWebRequest.Method = "POST";			
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);
				_HTTPWebRequest.Timeout = API_TIMEOUT;
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				_Timer = new Timer(new TimerCallback(APITimeoutHandler),_HTTPWebRequest, 90000 , System.Threading.Timeout.Infinite );
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();					
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				const int KBSIZE = 1024;
				byte[] BytesRX = new byte[KBSIZE];
				// One decoder for the whole body, so a character split between two blocks stays whole.
				Decoder BlockDecoder = Encoding.UTF8.GetDecoder();
				char[] CharsRX = new char[Encoding.UTF8.GetMaxCharCount(KBSIZE)];
				Int32 BytesProcessed = 0;				
				BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
				string BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
				_StringBuilder.Append(BlockText);
				while(BytesProcessed > 0)
				{
					BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
					BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
					_StringBuilder.Append(BlockText);                     
				}					
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					if (WR.StatusCode == HttpStatusCode.NotModified)
					{
						return string.Empty;
					}
					else if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
						(WR.StatusCode == HttpStatusCode.Forbidden) || 
						(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception("Check your connection!");
				}
				else
					exception = new Exception("Check your connection");
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_Timer != null)
					_Timer.Dispose();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
			}
			return _StringBuilder.ToString().Trim();			
		}

		/// <summary>
		/// Follows a user and returns the service's XML reply; empty string during a call or on
		/// 304.
		/// </summary>
		public static string Follow(string userName, string password, string proxyIP, int proxyPort, string userNameToFollow)
		{
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StringBuilder _StringBuilder = new StringBuilder();
			Timer _Timer = null;
			try 
			{
				//stop from making HTTP request if in Phone Call
				int callCount = 0;
				try { callCount = SystemState.PhoneActiveCallCount; }
				catch { }
				if (callCount > 0) return string.Empty;

				// The user name becomes a path segment and is inserted without encoding.
				string url = string.Format(TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/friendships/create/{0}.xml", userNameToFollow);
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(url);
				_HTTPWebRequest.Method = "POST";			
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);
				_HTTPWebRequest.Timeout = API_TIMEOUT;
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				_Timer = new Timer(new TimerCallback(APITimeoutHandler),_HTTPWebRequest, 90000 , System.Threading.Timeout.Infinite );
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();					
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				const int KBSIZE = 1024;
				byte[] BytesRX = new byte[KBSIZE];
				// One decoder for the whole body, so a character split between two blocks stays whole.
				Decoder BlockDecoder = Encoding.UTF8.GetDecoder();
				char[] CharsRX = new char[Encoding.UTF8.GetMaxCharCount(KBSIZE)];
				Int32 BytesProcessed = 0;				
				BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
				string BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
				_StringBuilder.Append(BlockText);
				while(BytesProcessed > 0)
				{
					BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
					BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
					_StringBuilder.Append(BlockText);                     
				}					
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					if (WR.StatusCode == HttpStatusCode.NotModified)
					{
						return string.Empty;
					}
					else if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
						(WR.StatusCode == HttpStatusCode.Forbidden) || 
						(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception("Check your connection!");
				}
				else
					exception = new Exception("Check your connection");
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_Timer != null)
					_Timer.Dispose();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
			}
			return _StringBuilder.ToString().Trim();
		}

		/// <summary>
		/// Stops following a user; same return and error rules as Follow.
		/// </summary>
		public static string UnFollow(string userName, string password, string proxyIP, int proxyPort, string userNameToUnFollow)
		{
			HttpWebRequest _HTTPWebRequest = null;
			HttpWebResponse _HTTPWebResponse = null;
			Stream _ReceivedHTTPWebStream = null;
			StringBuilder _StringBuilder = new StringBuilder();
			Timer _Timer = null;
			try 
			{					
				//stop from making HTTP request if in Phone Call
				int callCount = 0;
				try { callCount = SystemState.PhoneActiveCallCount; }
				catch { }
				if (callCount > 0) return string.Empty;

				string url = string.Format(TinyTwitter.Common.Lookup.ServiceAddresses.Twitter + "/friendships/destroy/{0}.xml", userNameToUnFollow);
				_HTTPWebRequest = (HttpWebRequest)WebRequest.Create(url);
				_HTTPWebRequest.Method = "POST";			
				_HTTPWebRequest.Credentials = new NetworkCredential(userName, password);
				_HTTPWebRequest.Timeout = API_TIMEOUT;
				if ((proxyIP.Length > 0) && (proxyPort >= 0))
				{
					_HTTPWebRequest.Proxy = new WebProxy(proxyIP, proxyPort);
				}
				_Timer = new Timer(new TimerCallback(APITimeoutHandler),_HTTPWebRequest, 90000 , System.Threading.Timeout.Infinite );
				_HTTPWebResponse = (HttpWebResponse)_HTTPWebRequest.GetResponse();					
				_ReceivedHTTPWebStream = _HTTPWebResponse.GetResponseStream();
				const int KBSIZE = 1024;
				byte[] BytesRX = new byte[KBSIZE];
				// One decoder for the whole body, so a character split between two blocks stays whole.
				Decoder BlockDecoder = Encoding.UTF8.GetDecoder();
				char[] CharsRX = new char[Encoding.UTF8.GetMaxCharCount(KBSIZE)];
				Int32 BytesProcessed = 0;				
				BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
				string BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
				_StringBuilder.Append(BlockText);
				while(BytesProcessed > 0)
				{
					BytesProcessed = _ReceivedHTTPWebStream.Read(BytesRX, 0, KBSIZE);
					BlockText = new string(CharsRX, 0, BlockDecoder.GetChars(BytesRX, 0, BytesProcessed, CharsRX, 0));
					_StringBuilder.Append(BlockText);                     
				}					
			}
			catch (System.Net.WebException we)
			{
				System.Exception exception = null;
				if (we.Response != null)
				{
					HttpWebResponse WR = (HttpWebResponse)we.Response;
					if (WR.StatusCode == HttpStatusCode.NotModified)
					{
						return string.Empty;
					}
					else if ((WR.StatusCode == HttpStatusCode.Unauthorized) || 
						(WR.StatusCode == HttpStatusCode.Forbidden) || 
						(WR.StatusCode == HttpStatusCode.NotFound))
						exception = new Exception("Your credentials appear to be invalid!");
					else
						exception = new Exception("Check your connection!");
				}
				else
					exception = new Exception("Check your connection");
				throw exception;
			}
			catch (System.Exception ex)
			{				
				throw new Exception("Check your connection");
			}
			finally
			{
				if (_Timer != null)
					_Timer.Dispose();
				if (_ReceivedHTTPWebStream != null)
					_ReceivedHTTPWebStream.Close();
				if (_HTTPWebRequest != null)
					_HTTPWebRequest.Abort();
				if (_HTTPWebResponse != null)
					_HTTPWebResponse.Close();
			}
			return _StringBuilder.ToString().Trim();
		}
	}
}
