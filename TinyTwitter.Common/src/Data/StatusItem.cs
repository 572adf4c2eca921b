/*
 * Holds one status: its ids, author, timestamp, source and text, plus the links and @mentions
 * pulled out of the text when it is set. Two items are equal when their Id matches. It writes and
 * reads itself through BinarySerializer in a fixed field order, rebuilding the display text from
 * the stored raw text.
 */
using System;
using System.Collections.Generic;
using TinyTwitter.Common;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TinyTwitter.Data
{
	public class StatusItem : IBinaryObject
	{
	    // One default picture shared by every item that has no profile image yet.
	    private static readonly Bitmap DefaultImage = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(Lookup.Resources.DefaultProfileImage));

	    public StatusItem()
	    {
	        // Type starts at -1 and CreatedAt at DateTime.MinValue formatted with the "r" (RFC
	        // 1123) pattern.
	        this._type		= -1;
	        this._createdAt = DateTime.MinValue.ToString("r");
	        this._users		= new List<string>();
	        this._links		= new List<string>();
	        this.Image		= DefaultImage;

	    }
	    
	    /// <summary>
	    /// Equality and the hash both use Id alone, so two items with the same Id but different
	    /// text count as the same item in lists and hash sets.
	    /// </summary>
	    public override bool Equals(object obj)
	    {
	        StatusItem other = obj as StatusItem;

	        if (other != null && other.Id == this.Id)
	        {
	            return true;
	        }

	        return false;
	    }

	    public override int GetHashCode()
	    {
	        return this.Id.GetHashCode();
	    }

	    private int _type;
		public int Type
		{
			get{ return this._type;}
			set{ this._type = value;}
		}
		
		private bool _read;
		public bool Read
		{
			get{ return this._read;}
			set{ this._read = value;}
		}
		
		private ulong _id;
		public ulong Id
		{
			get{ return this._id;}
			set{ this._id = value;}
		}
		
		private ulong _userId;
		public ulong UserId
		{
			get{ return this._userId;}
			set{ this._userId = value;}
		}
		
		private string _createdAt;
		public string CreatedAt
		{
			get{ return this._createdAt;}
			set{ this._createdAt = value;}
		}

		private string _rawText;
		public string RawText
		{
			get{ return this._rawText;}
		}
		
		private string _text;
		public string Text
		{
			get{ return this._text;}
			set
			{ 
			    //clean the text up
			    //1. URLs
				this._rawText = this._text = value.Trim();
				this._links.Clear();
				this._users.Clear();
						
				string cleanUpRegex			= @"http(s)?://([\w-]+\.)+[\S-]+(/[\w- ./?%&=]*)?";
				Regex rgxCleanUP			= new Regex(cleanUpRegex, RegexOptions.IgnoreCase | RegexOptions.Multiline);
				int i						= 1;
				foreach (Match match in rgxCleanUP.Matches(this._text))
				{
					// Replace swaps every copy of a URL, so a URL repeated in the text keeps its
					// one number and entry in Links.
					if (this._links.Contains(match.Value))
						continue;
					this._text				= this._text.Replace(match.Value, "[" + i.ToString() + "]");
					this._links.Add(match.Value);
					i++;
				}
				
				// Runs on the text after URL replacement, so @ signs inside URLs are not picked
				// up; a name mentioned twice is added twice.
				cleanUpRegex				= @"@[A-Za-z0-9_]+";
				rgxCleanUP					= new Regex(cleanUpRegex, RegexOptions.IgnoreCase | RegexOptions.Multiline);
				string userRef;
				foreach (Match match in rgxCleanUP.Matches(this._text))
				{
				    if (match.Value.StartsWith("@"))
				    {
						userRef 			= match.Value.Remove(0, 1).Trim();
						this._users.Add(userRef);
					}
				}
			}
		}

		private string _source;
		public string Source
		{
			get{ return this._source;}
			// Keeps only the inner text of the first <a ...>...</a> element, so "<a
			// href="x">web</a>" is stored as "web"; a value without an anchor is stored unchanged.
			set
			{ 
			    string src = value;

			    Regex rgx					= new Regex("<a[^>]*>(?'extract'.*?)</a>");
			    Match match					= rgx.Match(src);
			    
			    if (match.Success)
			    {
    			    src = match.Groups["extract"].Value;
			    }

				this._source = src;
			}
		}

		/// <summary>
		/// Returns the age of CreatedAt as text: empty when it is not in the past, "some time ago"
		/// beyond 14 days (336 hours), otherwise hours and minutes, minutes and seconds, or
		/// seconds, each rounded down. For 5430 seconds, 5430/3600 floors to 1 and (5430 % 3600)/60
		/// = 30.5 floors to 30, giving "1 hrs, 30 mins ago".
		/// </summary>
		public string GetTimestamp()
		{
			string ret = string.Empty;

			DateTime dtFrom				= HttpDate.Parse(this.CreatedAt);
			DateTime dtNow				= DateTime.Now;
			TimeSpan ts					= dtNow - dtFrom;

			if(ts.TotalSeconds > 0)
			{
				if (ts.TotalHours > 24 * 14)
				{
					ret = "some time ago";
				}
				else
				{
					if (ts.TotalSeconds > 3600)
					{
						double hours = ts.TotalSeconds / 3600;
						double mins =  (ts.TotalSeconds % 3600) / 60;
						ret = ret + Math.Floor(hours) + " hrs, " + Math.Floor(mins) + " mins ago";
					}
					else if (ts.TotalSeconds > 60)
					{
						double mins =  ts.TotalSeconds / 60;
						double secs =  (ts.TotalSeconds % 60);
						ret = ret + Math.Floor(mins) + " mins, " + Math.Floor(secs) + " secs ago";
					}
					else
					{
						ret = ret + Math.Floor(ts.TotalSeconds) + " secs ago";
					}
				}
			}

			return ret;
	    }
		
		private string _screenname;
		public string ScreenName
		{
			get{ return this._screenname;}
			set{ this._screenname = value;}
		}
		
		private List<string> _links;
		public List<string> Links
		{
			get{ return this._links;}
			set{ this._links = value;}
		}
		
		private List<string> _users;
		public List<string> Users
		{
			get{ return this._users;}
			set{ this._users = value;}
		}

		public Bitmap Image;
		
		#region IBinaryObject Members

		/// <summary>
		/// The field order here must match DeserializeObjectData exactly. RawText is written rather
		/// than Text, so the numbered form is never stored.
		/// </summary>
		void IBinaryObject.SerializeObjectData(BinarySerializer serializer)
		{
			serializer.Write(this.Id);
			serializer.Write(this.CreatedAt);
			serializer.Write(this.RawText);
			serializer.Write(this.Source);
			serializer.Write(this.UserId);
			serializer.Write(this.ScreenName);
			serializer.Write(this.Read);
			serializer.Write(this.Type);
			serializer.Write(this.Links);
			serializer.Write(this.Users);
		}

		void IBinaryObject.DeserializeObjectData(BinaryDeserializer deserializer)
		{
			this.Id				= deserializer.ReadUInt64();
			this.CreatedAt		= DateTime.MinValue.ToUniversalTime().ToString("r");
			try
			{
			    this.CreatedAt	= deserializer.ReadString();
			}
			catch{}
			
			// Passing the raw text through the Text setter rebuilds Text, Links and Users; Links
			// and Users are then overwritten by the stored lists below.
			this.Text			= deserializer.ReadString();
			this.Source			= deserializer.ReadString();
			this.UserId			= deserializer.ReadUInt64();
			this.ScreenName		= deserializer.ReadString();
			this.Read			= deserializer.ReadBoolean();
			// If Type cannot be read it keeps its previous value. A list that cannot be read, or
			// is not a List<string>, resets both lists to empty.
			try
			{
			    this.Type		= deserializer.ReadInt32();
			}
			catch{}
			
			try
			{
			    this.Links		= (List<string>)deserializer.ReadList<string>();
				this.Users		= (List<string>)deserializer.ReadList<string>();
			}
			catch
			{
			    this.Links		= new List<string>();
				this.Users		= new List<string>();
			}
		}

		#endregion
	}
}
