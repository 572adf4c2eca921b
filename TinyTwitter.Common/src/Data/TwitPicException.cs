/*
 * An exception that also keeps its message in CustomMessage, which the upload code reads when
 * rewrapping; the parameterless constructor leaves it null.
 */
using System;

namespace TinyTwitter.Data
{
	public class TwitPicException : System.Exception
	{
		private string customMessage;
		public string CustomMessage
		{
			get{return this.customMessage;}
			set{this.customMessage = value;}
		}
		
		public TwitPicException(){}
		public TwitPicException(string message):base(message)
		{
			customMessage = message;
		}
	}
}
