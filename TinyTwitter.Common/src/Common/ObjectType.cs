/*
 * Defines byte constants that give each kind of value, from null through numbers, text, dates and
 * arrays to a catch-all, its own distinct tag.
 */
using TinyTwitter.Common;

namespace TinyTwitter.Common
{
	class ObjectType
	{
		public const byte nullType = 0;
		public const byte boolType = 1;
		public const byte byteType = 2;
		
		/// <summary>
		/// Unsigned integer tags run 3 to 5, after byte at 2; signed ones run 6 to 9.
		/// </summary>
		public const byte uint16Type = 3;
		public const byte uint32Type = 4;
		public const byte uint64Type = 5;
		
		public const byte sbyteType = 6;
		public const byte int16Type = 7;
		public const byte int32Type = 8;
		public const byte int64Type = 9;
		
		public const byte charType = 10;
		public const byte stringType = 11;
		
		public const byte singleType = 12;
		public const byte doubleType = 13;
		
		/// <summary>
		/// No tag uses 14, because the numbering jumps from doubleType's 13 to 15.
		/// </summary>
		public const byte dateTimeType = 15;
		public const byte byteArrayType = 16;
		public const byte charArrayType = 17;
		public const byte iBinaryObject = 18;
		public const byte otherType = 19;
	}
}
