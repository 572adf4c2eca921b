/*
 * Uploads an image with a message to TwitPic as a multipart/form-data POST and returns the media
 * URL from the XML reply. Upload picks a MIME type from the file extension and calls UploadFileEx,
 * which builds the body by hand: text parts for username, password, source and message, then the
 * file part, then a trailing boundary. UploadFileEx throws TwitPicException for an error reply,
 * and Upload maps that and network failures to user-facing messages.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Xml;

namespace TinyTwitter.Data
{
	public class TwitPicAPI
	{
		const int API_TIMEOUT = 60000;
			
		/// <summary>
		/// Allocates an array the size of the file and fills it with one Read call.
		/// </summary>
		static byte[] CreateByteArray(string imageName)
		{
			FileInfo fileInfo = new System.IO.FileInfo(imageName) ;

			System.IO.FileStream imageStream = fileInfo.OpenRead();

			byte[] bytes = new byte[fileInfo.Length] ;

			imageStream.Read(bytes, 0, bytes.Length) ;
		
			return bytes;
		}		
		
		/// <summary>
		/// An empty or null fileFormName or contenttype falls back to "file" or
		/// application/octet-stream. Network errors from writing or from GetResponse are not caught
		/// here and reach the caller.
		/// </summary>
		public static string UploadFileEx(string uploadfile, string url, string fileFormName, string contenttype, NameValueCollection querystring, string userName, string password, string source, string message, string proxyIP, int proxyPort) 
		{
			if ((fileFormName == null) || (fileFormName.Length == 0)) 
			{
				fileFormName = "file" ;
			}
			
			if ((contenttype == null) || (contenttype.Length == 0))
			{
				contenttype = "application/octet-stream" ;
			}

			string postdata = "?";
			if (querystring != null)
			{
				foreach (string key in querystring.Keys) 
				{
					postdata += key + "=" + querystring.Get(key) + "&" ;
				}
			}

			Uri uri = new Uri(url);

			// The boundary is ten dashes followed by the current tick count in hex, so it changes
			// with the clock.
			string boundary = "----------" + DateTime.Now.Ticks.ToString("x") ;

			HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri) ;
			webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
			webrequest.Method = "POST";
			if ((proxyIP.Length > 0) && (proxyPort >= 0))
			{
				webrequest.Proxy = new WebProxy(proxyIP, proxyPort);
			}

			// Build up the post message header
			StringBuilder sb = new StringBuilder() ;
			// The body starts with a blank line before the first boundary; each text part is
			// boundary, a Content-Disposition line naming the field, a blank line, then the value.
			sb.Append("\r\n\r\n");
			sb.Append("--");
			sb.Append(boundary);
			sb.Append("\r\n");
			sb.Append("Content-Disposition: form-data; name=\"username\"") ;
			sb.Append("\r\n\r\n");
			sb.Append(userName);
			sb.Append("\r\n");
			sb.Append("--");
			sb.Append(boundary);
			sb.Append("\r\n");
			sb.Append("Content-Disposition: form-data; name=\"password\"") ;
			sb.Append("\r\n\r\n");
			sb.Append(password);
			sb.Append("\r\n");
			sb.Append("--");
			sb.Append(boundary);
			sb.Append("\r\n");		
			sb.Append("Content-Disposition: form-data; name=\"source\"") ;
			sb.Append("\r\n\r\n");
			sb.Append(source);
			sb.Append("\r\n");
			sb.Append("--");
			sb.Append(boundary);
			sb.Append("\r\n");
			sb.Append("Content-Disposition: form-data; name=\"message\"") ;
			sb.Append("\r\n\r\n");
			sb.Append(message);
			sb.Append("\r\n");
			
			// File
			sb.Append("--");
			sb.Append(boundary);
			sb.Append("\r\n");
			sb.Append("Content-Disposition: form-data; name=\"");
			sb.Append(fileFormName);
			sb.Append("\"; filename=\"");
			sb.Append(Path.GetFileName(uploadfile));
			sb.Append("\"");
			sb.Append("\r\n");
			sb.Append("Content-Type: ");
			sb.Append(contenttype);
			sb.Append("\r\n");
			sb.Append("\r\n");
		
			string postHeader = sb.ToString() ;
			// Encoded as UTF-8 so that ContentLength counts bytes, not characters, when a user
			// name or message has non-ASCII text.
			byte[] postHeaderBytes = Encoding.UTF8.GetBytes(postHeader) ;

			// Build the trailing boundary string as a byte array
			// ensuring the boundary appears on a line by itself

			byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n") ;

			FileStream filestream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read) ;
			// ContentLength must equal exactly the bytes written below: the header, the file's
			// bytes and the trailing boundary.
			long length = postHeaderBytes.Length + filestream.Length +  boundaryBytes.Length ;
			webrequest.ContentLength = length ;

			Stream requestStream = webrequest.GetRequestStream() ;

			// Write out our post header
			requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length) ;

			// Write out the file contents
			byte[] buffer = new Byte[checked((uint)Math.Min(4096, (int)filestream.Length))] ;
			// The buffer holds at most 4096 bytes, fewer for a smaller file: a 1000-byte file gets
			// a 1000-byte buffer. The loop copies until Read returns 0.
			int bytesRead = 0;                                   
			while ( (bytesRead = filestream.Read(buffer, 0, buffer.Length))  != 0 )
				requestStream.Write(buffer, 0, bytesRead) ;
			filestream.Close() ;

			// Write out the trailing boundary
			requestStream.Write(boundaryBytes, 0, boundaryBytes.Length) ;
			requestStream.Flush() ;
			requestStream.Close() ;

			WebResponse response = webrequest.GetResponse() ;
			Stream s = response.GetResponseStream() ;
			StreamReader sr = new StreamReader(s);

			String returnvalue = String.Empty;
			// The whole reply is read into a string and the response closed before parsing.
			String responseText = sr.ReadToEnd();
			response.Close();
			
			try
			{
				if(responseText.Length > 0)
				{
					using (StringReader sReader = new StringReader(responseText))
					{
						XmlTextReader reader = null;
						try
						{
							reader = new XmlTextReader(sReader);

							if(reader == null)
								return string.Empty;

							reader.WhitespaceHandling = WhitespaceHandling.None;
							reader.XmlResolver = null;

							while (reader.Read())
							{
								// Parsing starts only at an rsp element. If its stat attribute is
								// not "ok", the first err element after it becomes a
								// TwitPicException carrying its msg attribute; otherwise the text
								// of the last mediaurl element is returned. A reply with no rsp,
								// or an error reply with no err, returns an empty string.
								if(reader.NodeType == XmlNodeType.Element && reader.IsStartElement() && String.Compare(reader.LocalName, "rsp", true) == 0)
								{
									if ( 0 != reader.GetAttribute("stat").CompareTo("ok") )
									{
										while (reader.Read())
										{
											if (reader.NodeType == XmlNodeType.Element && reader.IsStartElement() && String.Compare(reader.LocalName, "err", true) == 0)
											{
												throw new TwitPicException(reader.GetAttribute("msg"));
											}
										}
									}
									else
									{
										while(reader.Read())
										{
											if(reader.NodeType == XmlNodeType.Element && reader.IsStartElement() && String.Compare(reader.LocalName, "mediaurl", true) == 0)
											{
												returnvalue = reader.ReadString();
											}
										}
									}
								}
							}
						}
						catch(Exception ex)
						{
							throw ex;
						}
						finally
						{
							if (reader != null)
								reader.Close();
						}
					}
				}

				return returnvalue;
			}
			catch(TwitPicException ex)
			{
			    // Rebuilds the exception from CustomMessage; any other exception passes through
			    // unchanged.
			    throw new TwitPicException(ex.CustomMessage);
			}

		}

		/// <summary>
		/// Maps a lowercase extension without its dot to a MIME type. Any extension not listed
		/// becomes "image/" plus the extension, so "webp" gives "image/webp" and an empty one gives
		/// "image/".
		/// </summary>
		private static string MimeType(string extension)
		{
			//get mime type for various standard file extensions
			//images
			string retMime = "image/" + extension;
			
			switch (extension)
			{
			//standard image types for HTML8
			//has three letter equivalents
			case "png":
				retMime = "image/png";
				break;
			case "bmp":
				retMime = "image/bmp";
				break;
			case "cod":
				retMime = "image/cis-cod";
				break;
			case "gif":
				retMime = "image/gif";
				break;
			case "ief":
				retMime = "image/ief";
				break;
			case "jpe":
				retMime = "image/jpeg";
				break;
			case "jpeg":
				retMime = "image/jpeg";
				break;
			case "jpg":
				retMime = "image/jpeg";
				break;				
			case "jfif":
				retMime = "image/pipeg";
				break;
			case "svg":
				retMime = "image/svg+xml";
				break;
			case "tif":
				retMime = "image/tiff";
				break;
			case "tiff":
				retMime = "image/tiff";
				break;
			case "ras":
				retMime = "image/x-cmu-raster";
				break;
			case "cmx":
				retMime = "image/x-cmx";
				break;
			case "ico":
				retMime = "image/x-icon";
				break;
			case "pnm":
				retMime = "image/x-portable-anymap";
				break;
			case "pbm":
				retMime = "image/x-portable-bitmap";
				break;
			case "pgm":
				retMime = "image/x-portable-graymap";
				break;
			case "ppm":
				retMime = "image/x-portable-pixmap";
				break;
			case "rgb":
				retMime = "image/x-rgb";
				break;
			case "xbm":
				retMime = "image/x-xbitmap";
				break;
			case "xpm":
				retMime = "image/x-xpixmap";
				break;
			case "xwd":
				retMime = "image/x-xwindowdump";
				break;
			}
			
			return retMime;
		}
		
		public static string Upload(	string userName,
			string password,
			string proxyIP,
			int proxyPort,
			string imageName,
			string message)
		{
			HttpWebRequest webRequest	= null;
			Stream fileStream			= null;
			string response = string.Empty;
			
			try
			{
				NameValueCollection nvc = new NameValueCollection();
				
				FileInfo fInfo			= new FileInfo(imageName);
				// Strips the leading dot from the extension and lowercases it; a file with no
				// extension gives an empty one.
				string mimeType			= MimeType(fInfo.Extension.TrimStart('.').ToLower());

				// Sends the file as form field "media" with source "tinytwitter" to the TwitPic
				// upload address.
				response = UploadFileEx(imageName, TinyTwitter.Common.Lookup.ServiceAddresses.TwitPic + "/api/upload", "media", mimeType, nvc, userName, password, "tinytwitter", message, proxyIP, proxyPort);
			}
			catch(System.Net.WebException webEx)
			{
				System.Exception ex = null;
				
				if (webEx.Response != null)
				{
					HttpWebResponse httpResponse = (HttpWebResponse) webEx.Response;
					// 401, 403 and 404 are reported as bad credentials; other statuses and missing
					// responses are reported as connection problems.
					if ( httpResponse.StatusCode == HttpStatusCode.Unauthorized ||
						httpResponse.StatusCode == HttpStatusCode.Forbidden		||
						httpResponse.StatusCode == HttpStatusCode.NotFound )
					{
						ex = new Exception("Your credentials appear to be invalid!");
					}
					else
					{
						ex = new Exception ("Check your connection!");
					}
				}
				else
				{
					ex = new Exception ("Check your connection");
				}

				throw ex;
			}
			catch(TwitPicException tpEx)
			{
			    // A TwitPicException is caught ahead of the general handler so that its message
			    // survives, prefixed with "TwitPic Error: ".
			    throw new TwitPicException("TwitPic Error: " + tpEx.CustomMessage);
			}
			catch(Exception ex)
			{
				// Everything else, including file and XML errors, becomes the generic connection
				// message.
				throw new Exception ("Check your connection");
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
				
				if (webRequest != null)
				{
					webRequest.Abort();
				}
			}
			
			return response;
		}

	}
}
