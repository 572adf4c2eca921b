namespace TinyTwitter.Common
{
	/// <summary>
	/// To provide appropriate address format by type of number.
	/// </summary>
	public enum AddressType
	{
		/// <summary>
		/// Unknown number type. The caller does not know what type the number is and does not care since it is not a parameter used in lookup.
		/// </summary>
		Unknown,
		/// <summary>
		/// International number. The caller knows that the number format is international (same as E.164 format).
		/// </summary>
		International,
		/// <summary>
		/// National number. The caller knows that the number format is national (i.e. no international prefix or country code but includes national prefix if required).
		/// </summary>
		National,
		/// <summary>
		/// Network-specific number.The caller does not know the number format but knows that it is a network-specific number (for example, Virtual Private Network).
		/// </summary>
		NetworkSpecific,
		/// <summary>
		/// Subscriber number. The caller does not know the number format but knows that it is a subscriber number provided by the network.
		/// </summary>
		Subscriber,
		/// <summary>
		/// Alphanumeric number. The caller does not know the number format but knows that it is an alphanumeric number.
		/// </summary>
		Alphanumeric,
		/// <summary>
		/// Abbreviated number. The caller does not know the number format but knows that it is an abbreviated number.
		/// </summary>
		Abbreviated 
	}
}
