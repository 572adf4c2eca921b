/*
 * Holds a cache of User entries built from the XML that TwitterAPI.GetFriends returns. Fetch
 * parses each user element and passes it to AddFollower, which skips ids already present and
 * otherwise puts the newcomer first, trimming the tail so the list stays near twice cacheSize.
 * GetUser looks entries up by id.
 */
using System;
using TinyTwitter.Common;
using System.Xml;
using System.IO;

namespace TinyTwitter.Data
{
	public class FollowersList : BindingListBase<User>
	{
		/// <summary>
		/// Passed to every User this list creates in Fetch.
		/// </summary>
		public object ImageWriterLock = new object();

		private int cacheSize = 60;

		public FollowersList(int cacheSize)
		{
			this.cacheSize = cacheSize;
		}
		
		/// <summary>
		/// Returns the index of an existing entry with the same Id, or 0 after inserting a new one
		/// at the front. It edits Items directly, so BindingList raises no ListChanged events for
		/// these changes.
		/// </summary>
		public int AddFollower(User user)
		{
			lock (this.Items)
			{
			    int i = 0;
			    foreach(User bsUser in this.Items)
			    {
			        if (user.Id == bsUser.Id)
			        {
			            break;
			        }
			        
			        i++;
			    }
			    
			    if (i == this.Items.Count)
			    {
			        i = 0;
			        // Drops the entry at index cacheSize*2 before inserting, which caps the list
			        // at 2*cacheSize+1 entries: with cacheSize 60, a list of 121 loses index 120
			        // and is back to 121 after the insert.
			        if ( this.Items.Count > (cacheSize*2) )
			        {
			            this.Items.RemoveAt(cacheSize*2);
			        }
				    this.Items.Insert(0, user);
				}

				return i;
			}
		}
		
		public User GetUser(ulong id)
		{
		    User user = null;

		    // Scans without taking the Items lock that AddFollower uses; returns null when no
		    // entry matches.
		    foreach(User bsUser in this.Items)
			{
		        if (id == bsUser.Id)
		        {
		            user = bsUser;
		            break;
		        }
			}
			
			return user;
		}
		
		public int Fetch(string login, string password, string proxyIP, int proxyPort)
		{
			string xml = TwitterAPI.GetFriends(login, password, proxyIP, proxyPort);

			if (xml.Length > 0)
			{
				using (StringReader sReader = new StringReader(xml))
				{
					XmlTextReader reader = null;
					try
					{
						reader = new XmlTextReader(sReader);

						if( reader == null)
							return 0;

						reader.WhitespaceHandling = WhitespaceHandling.None;
						reader.XmlResolver = null;

						while (reader.Read())
						{
							if(reader.NodeType == XmlNodeType.Element && reader.IsStartElement() && String.Compare(reader.LocalName, "user", true) == 0)
							{
								ulong		id			= 0;
								string		name		= string.Empty;
								string		screenName	= string.Empty;
								string		imageUrl	= string.Empty;
								
								// Reads every node up to the closing user tag, so a later matching
								// element inside the user, at any depth, overwrites the value
								// taken earlier.
								while (String.Compare(reader.LocalName, "user", true) != 0 || reader.NodeType != XmlNodeType.EndElement)
								{
									if(reader.Read() && reader.IsStartElement())
									{
										if( String.Compare(reader.LocalName, "id", true) == 0 )
											id = ulong.Parse(reader.ReadString());
										else if ( String.Compare(reader.LocalName, "name", true) == 0 )
										{
											name = reader.ReadString();
										}
										else if ( String.Compare(reader.LocalName, "screen_name", true) == 0 )
										{
											screenName = reader.ReadString();
										}
										else if ( String.Compare(reader.LocalName, "profile_image_url", true) == 0 )
										{
											imageUrl = reader.ReadString();
										}
									}
								}
								
								User follower		= new User(ImageWriterLock, cacheSize);
								follower.Id		= id;
								follower.Name		= name;
								follower.ScreenName = screenName;
								follower.ProfileImageUrl = imageUrl;
								
								this.AddFollower(follower);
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
			
			// Returns the total size of the list, not the number of users parsed in this call; an
			// empty reply leaves the list as it was.
			return this.Items.Count;
		}
	}
}
