using System;
using System.Globalization;

namespace TinyTwitter.Common
{
	public class Localizer
	{
		private Localizer()
		{}

		/// <summary>
		/// Converts the current DateTime to the date and time string representation for this culture.
		/// The string format will be: date(<shortDTP>) + time(<shortTDP>)
		/// </summary>
		public static string GetTimestamp(DateTime dt)
		{
			DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
			string strFormat = string.Format("{0} {1}",
				dtf.ShortDatePattern,
				dtf.ShortTimePattern);
			return dt.ToString(strFormat);
		}
	}
}
