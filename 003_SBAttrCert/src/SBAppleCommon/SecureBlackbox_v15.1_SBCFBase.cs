using System;
using System.Runtime.CompilerServices;


namespace SBAppleCommon
{
	/// <summary>
	/// Delegates in this struct marshal as function pointers, so they must be kept referenced for
	/// as long as native code can call them.
	/// </summary>
	public struct SB_CFArrayCallBacks
	{
		/// <summary>
		/// Should be zero.
		/// </summary>
		public int version;
		/// <summary>
		/// Callback for when CFArrayCreateMutable() needs to retain values going into the array.
		/// </summary>
		public SB_CFArrayRetainCallBack retain;
		/// <summary>
		/// Callback for when CFArrayRelease() needs to release values in the array.
		/// </summary>
		public SB_CFArrayReleaseCallBack release;
		/// <summary>
		/// Callback for when CFCopyDescription() is called on the array.
		/// </summary>
		public SB_CFArrayCopyDescriptionCallBack copyDescription;
		/// <summary>
		/// Callback for when CFEqual() is called on the array.
		/// </summary>
		public SB_CFArrayEqualCallBack equal;
	};

	public delegate IntPtr SB_CFArrayCopyDescriptionCallBack(IntPtr value);
	public delegate bool SB_CFArrayEqualCallBack(IntPtr value1, IntPtr value2);
	public delegate void SB_CFArrayReleaseCallBack(IntPtr allocator, IntPtr value);
	public delegate IntPtr SB_CFArrayRetainCallBack(IntPtr allocator, IntPtr value);

	/// <summary>
	/// The values mirror the native CFComparisonResult: -1, 0 and 1.
	/// </summary>
	public enum SB_CFComparisionResult : int
	{
		SB_kCFCompareLessThan = (int)(-1),
		SB_kCFCompareEqualTo = (int)0,
		SB_kCFCompareGreaterThan = (int)1
	};

	public delegate IntPtr SB_CFDictionaryCopyDescriptionCallBack(IntPtr value);
	public delegate bool SB_CFDictionaryEqualCallBack(IntPtr value1, IntPtr value2);
	public delegate UInt32 SB_CFDictionaryHashCallBack(IntPtr value);

	/// <summary>
	/// The field order must match the native callbacks struct, with hash last; version must be
	/// zero.
	/// </summary>
	public struct SB_CFDictionaryKeyCallBacks
	{
		/// <summary>
		/// Should be zero.
		/// </summary>
		public int version;
		/// <summary>
		/// Callback for when CFDictionaryCreateMutable() needs to retain keys going into the dictionary.
		/// </summary>
		public SB_CFDictionaryRetainCallBack retain;
		/// <summary>
		/// Callback for when CFDictionaryRelease() needs to release keys in the dictionary.
		/// </summary>
		public SB_CFDictionaryReleaseCallBack release;
		/// <summary>
		/// Callback for when CFCopyDescription() is called on the dictionary.
		/// </summary>
		public SB_CFDictionaryCopyDescriptionCallBack copyDescription;
		/// <summary>
		/// Callback for when CFEqual() is called on the dictionary.
		/// </summary>
		public SB_CFDictionaryEqualCallBack equal;
		/// <summary>
		/// Callback for when a hash code is needed.
		/// </summary>
		public SB_CFDictionaryHashCallBack hash;
	};

	public delegate void SB_CFDictionaryReleaseCallBack(IntPtr allocator, IntPtr value);
	public delegate IntPtr SB_CFDictionaryRetainCallBack(IntPtr allocator, IntPtr value);

	/// <summary>
	/// Unlike the key callbacks, this struct has no hash member, since values are never hashed.
	/// </summary>
	public struct SB_CFDictionaryValueCallBacks
	{
		/// <summary>
		/// Should be zero.
		/// </summary>
		public int version;
		/// <summary>
		/// Callback for when CFDictionaryCreateMutable() needs to retain values going into the dictionary.
		/// </summary>
		public SB_CFDictionaryRetainCallBack retain;
		/// <summary>
		/// Callback for when CFDictionaryRelease() needs to release values in the dictionary.
		/// </summary>
		public SB_CFDictionaryReleaseCallBack release;
		/// <summary>
		/// Callback for when CFCopyDescription() is called on the dictionary.
		/// </summary>
		public SB_CFDictionaryCopyDescriptionCallBack copyDescription;
		/// <summary>
		/// Callback for when CFEqual() is called on the dictionary.
		/// </summary>
		public SB_CFDictionaryEqualCallBack equal;
	};

	/// <summary>
	/// Both fields are 32 bits here, matching SB_CFIndex. For example, location 2 and length 3
	/// cover indexes 2, 3 and 4.
	/// </summary>
	public struct SB_CFRange
	{
		/// <summary>
		/// start index of the range
		/// </summary>
		public Int32 location;
		/// <summary>
		/// number of values in the range (where location + length is less than or equal to the size of the collection)
		/// </summary>
		public Int32 length;
	};

	/// <summary>
	/// The flags are bits that can be combined; value 2 is not defined here.
	/// </summary>
	public enum SB_CFStringCompareFlags : int
	{
		SB_kCFCompareCaseInsensitive = 1,
		SB_kCFCompareBackwards = 4,
		SB_kCFCompareAnchored = 8,
		SB_kCFCompareNonliteral = 16,
		SB_kCFCompareLocalized = 32,
		SB_kCFCompareNumerically = 64,
		SB_kCFCompareDiacriticInsensitive = 128,
		SB_kCFCompareWidthInsensitive = 256,
		SB_kCFCompareForcedOrdering = 512
	};

	/// <summary>
	/// UTF16 and Unicode share 0x0100, so the two names are interchangeable and give the same
	/// value.
	/// </summary>
	public enum SB_CFStringEncoding : int
	{
		SB_kCFStringEncodingMacRoman = 0,
		SB_kCFStringEncodingWindowsLatin1 = 0x0500,  /* ANSI codepage 1252 */
		SB_kCFStringEncodingISOLatin1 = 0x0201,  /* ISO 8859-1 */
		SB_kCFStringEncodingNextStepLatin = 0x0B01,  /* NextStep encoding*/
		SB_kCFStringEncodingASCII = 0x0600,  /* 0..127 (in creating CFString, values greater than 0x7F are treated as corresponding Unicode value) */
		SB_kCFStringEncodingUnicode = 0x0100,  /* kTextEncodingUnicodeDefault  + kTextEncodingDefaultVariant */
		SB_kCFStringEncodingUTF8 = 0x08000100,  /* kTextEncodingUnicodeDefault + kUnicodeUTF8Format */
		SB_kCFStringEncodingNonLossyASCII = 0x0BFF, /* 7bit Unicode variants used by Cocoa & Java */
		SB_kCFStringEncodingUTF16 = 0x0100, /* kTextEncodingUnicodeDefault + kUnicodeUTF16Format (alias of kCFStringEncodingUnicode) */
		SB_kCFStringEncodingUTF16BE = 0x10000100,  /* kTextEncodingUnicodeDefault + kUnicodeUTF16BEFormat */
		SB_kCFStringEncodingUTF16LE = 0x14000100,  /* kTextEncodingUnicodeDefault + kUnicodeUTF16LEFormat */
		SB_kCFStringEncodingUTF32 = 0x0c000100,  /* kTextEncodingUnicodeDefault + kUnicodeUTF32Format */
		SB_kCFStringEncodingUTF32BE = 0x18000100,  /* kTextEncodingUnicodeDefault + kUnicodeUTF32BEFormat */
		SB_kCFStringEncodingUTF32LE = 0x1c000100   /* kTextEncodingUnicodeDefault + kUnicodeUTF32LEFormat */
	};
}
