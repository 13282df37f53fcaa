using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBDictionary
{
	/// <summary>
	/// Raised with the value of an entry the dictionary drops (Remove, Destroy), so its owner can
	/// release it.
	/// </summary>
	public delegate void TSBDictionaryDeleteValueEvent(object Sender, object Value);

	/// <summary>
	/// One slot of TElDictionary: a key (string or bytes) with its hash, the value, and the index of
	/// the next slot in the same bucket (or in the free list), -1 ending the chain.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDictionaryEntry : TSBDisposableBase
	{
		public UInt32 HashCode;
		public int Next;
		public String StrKey;
		public byte[] ByteKey;
		public Object Value;

		public TElDictionaryEntry() : base()
		{
			HashCode = 0;
			Next = -1;
			StrKey = "";
			ByteKey = null;
			Value = null;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// Bucket counts for small tables, each prime and about 1.2 times the one before, the same
		/// series the framework's own hash tables use; larger sizes are searched for.
		/// </summary>
		internal static readonly int[] SmallPrimes = new int[]
		{
			3, 7, 11, 17, 23, 29, 37, 47, 59, 71, 89, 107, 131, 163, 197, 239, 293, 353, 431, 521, 631, 761, 919,
			1103, 1327, 1597, 1931, 2333, 2801, 3371, 4049, 4861, 5839, 7013, 8419, 10103, 12143, 14591,
			17519, 21023, 25229, 30293, 36353, 43627, 52361, 62851, 75431, 90523, 108631, 130363, 156437,
			187751, 225307, 270371, 324449, 389357, 467237, 560689, 672827, 807403, 968897, 1162687, 1395263,
			1674319, 2009191, 2411033, 2893249, 3471899, 4166287, 4999559, 5999471, 7199369
		};

		internal static TElDictionaryEntry[] EmptyDictionaryEntriesArray()
		{
			TElDictionaryEntry[] Result = new TElDictionaryEntry[0];
			return Result;
		}
	}
}
