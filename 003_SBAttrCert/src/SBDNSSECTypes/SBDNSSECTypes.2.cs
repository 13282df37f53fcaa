/*
 * Two DNS resource record types are modelled here: one holding an algorithm, flags, iteration
 * count, salt, next owner name and a bitmap of present record types, and a parameter record
 * holding only the first four. Each class exposes its fields through properties, sizes its wire
 * data in CalcRData and writes it in SaveRData. The two methods walk the same fields in the same
 * order, so SaveRData must emit exactly the byte count CalcRData returns. The type bitmap is
 * stored flat in FResources, one bit per type code, and is cut into 32-byte windows only when
 * sized or written. A nested singleton MetaClass per type, returned by GetMetaClass, creates new
 * instances of that type.
 */
using System;
using System.Runtime.CompilerServices;

using SBUtils;

namespace SBDNSSECTypes
{
	public class TElDNSNextSecure3Record : TElDNSResourceRecord
	{
		protected internal byte FAlgorithm;
		protected internal byte FFlags;
		protected internal ushort FIterations;
		/// <summary>
		/// Written with a single length byte in front.
		/// </summary>
		protected internal byte[] FNextOwnerName;
		/// <summary>
		/// One bit per type code: code N lives in byte N &gt;&gt; 3, at the bit chosen by Bits[N
		/// &amp; 7].
		/// </summary>
		protected internal byte[] FResources;
		protected internal byte[] FSalt;

		/// <summary>
		/// Writes one window: its number, its byte count, then that many bytes copied from the
		/// window's start in FResources. For example, with I = 40 and BlockSize = 2, BN = 39
		/// &gt;&gt; 5 = 1, so it writes 1, 2 and then bytes 32 and 33.
		/// </summary>
		void mr(ref int BN, int I, byte[] Buffer, ref int Index, int BlockSize)
		{
			// I is just past the window's bytes
			BN = (I - 1) >> 5;
			Buffer[Index] = (byte)BN;
			Index++;
			Buffer[Index] = (byte)BlockSize;
			Index++;
			SBUtils.__Global.SBMove(FResources, BN * 32, Buffer, Index, BlockSize);
			Index += BlockSize;
		}
		
		protected internal override int CalcRData()
		{
			// The 5 covers algorithm, flags, two-byte iterations and the salt length byte; the
			// extra 1 is the length byte of the next owner name.
			var L = 5 + (FSalt != null ? FSalt.Length : 0) + 1 + (FNextOwnerName != null ? FNextOwnerName.Length : 0);
			int FL = 0;
			// FResources is walked in windows of 32 bytes (RFC 5155 3.2.1). Each window adds a
			// 2-byte header plus its bytes up to the last non-zero one (FL); all-zero windows add
			// nothing.
			for (int I = 0; I <= (FResources != null ? FResources.Length : 0) - 1; I++)
			{
				if (FL > 0 && (I & 31) == 0)
				{
					L += 2;
					L += FL;
					FL = 0;
				}

				// FL counts to the last non-zero byte, with zeros before it included: a non-zero
				// byte at offset 33 and nothing after it gives FL = 2 for window 1.
				if (FResources[I] != (char)0)
					FL = (I & 31) + 1;
			}
			
			// The last window is still pending when the loop ends.
			if (FL > 0)
			{
				L += 2;
				L += FL;
			}

			return L;
		}

		/// <summary>
		/// Buffer must have room for CalcRData() bytes from Index on; Index is left just past the
		/// written data.
		/// </summary>
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			int BN = 0;

			Buffer[Index] = FAlgorithm;
			Index++;

			Buffer[Index] = FFlags;
			Index++;

			SBUtils.__Global.SwapUInt16(FIterations, ref Buffer, ref Index);

			var BL = (FSalt != null ? FSalt.Length : 0);
			Buffer[Index] = (byte)BL;
			Index++;
			if (BL > 0)
			{
				SBUtils.__Global.SBMove(FSalt, 0, Buffer, Index, BL);
				Index += BL;
			}

			BL = (FNextOwnerName != null ? FNextOwnerName.Length : 0);
			Buffer[Index] = (byte)BL;
			Index++;
			if (BL > 0)
			{
				SBUtils.__Global.SBMove(FNextOwnerName, 0, Buffer, Index, BL);
				Index += BL;
			}

			int FL = 0;
			int I = 0;
			// This uses the same windowing as CalcRData, so the written size matches the computed
			// one.
			while (I < (FResources != null ? FResources.Length : 0))
			{
				if (FL > 0 && (I & 31) == 0)
				{
					mr(ref BN, I, Buffer, ref Index, FL);
					FL = 0;
				}

				if (FResources[I] != (char)0)
					FL = (I & 31) + 1;

				I++;
			}

			if (FL > 0)
				mr(ref BN, I, Buffer, ref Index, FL);
		}

		protected internal bool GetOptOut()
		{
			// Opt-out is bit 0 of the flags; SetOptOut changes only that bit and leaves the others
			// as they are.
			bool retval = ((FFlags & 1) != 0);

			return retval;
		}

		protected internal bool GetResourceByCode(ushort Index)
		{
			ushort Byte;
			bool retval = false;

			// For example, code 46 maps to byte 5 and bit index 6.
			Byte = (ushort)(Index >> 3);
			// A code beyond the stored bytes reads as absent instead of failing.
			if ((uint)Byte >= (uint)(FResources != null ? FResources.Length : 0))
				return retval;
			Index &= 7;
			retval = ((FResources[Byte] & __Global.Bits[Index]) != (char)0);

			return retval;
		}

		protected internal bool GetResourceByType(TSBDNSResourceType Index)
		{
			bool retval = GetResourceByCode(SBDNSSECUtils.__Global.ResourceTypeToCode(Index));

			return retval;
		}

		protected internal void SetOptOut(bool Value)
		{
			if (Value)
				FFlags |= 1;
			else
				FFlags &= (byte)(~1 & 0xFF);
		}

		protected internal void SetResourceByCode(ushort Index, bool Value)
		{
			ushort Byte = (ushort)(Index >> 3);
			if ((uint)Byte >= (uint)(FResources != null ? FResources.Length : 0))
			{
				// Clearing a bit past the end needs no storage, so the array does not grow.
				if (!Value)
					return;
				// Setting a bit past the end extends FResources to Byte + 1 bytes first.
				SBUtils.__Global.SetLength(ref FResources, Byte + 1);
			}
			Index &= 7;
			if (Value)
				FResources[Byte] |= __Global.Bits[Index];
			else
				FResources[Byte] &= __Global.NotBits[Index];
		}

		protected internal void SetResourceByType(TSBDNSResourceType Index, bool Value)
		{
			SetResourceByCode(SBDNSSECUtils.__Global.ResourceTypeToCode(Index), Value);
		}

		protected internal void SetSalt(byte[] V)
		{
			FSalt = SBUtils.__Global.CloneArray(V);
		}

		protected internal void SetNextOwnerName(byte[] V)
		{
			FNextOwnerName = SBUtils.__Global.CloneArray(V);
		}

		/// <summary>
		/// The arrays start at length 0, so a new record sizes to 6 bytes and writes no type
		/// windows.
		/// </summary>
		public TElDNSNextSecure3Record()
		{
			FAlgorithm = 0;
			FFlags = 0;
			FIterations = 0;
			SBUtils.__Global.SetLength(ref FNextOwnerName, 0);
			SBUtils.__Global.SetLength(ref FResources, 0);
			SBUtils.__Global.SetLength(ref FSalt, 0);
			ResourceType = TSBDNSResourceType.dnsNextSecure3;
		}
		
		/// <summary>
		/// Releases this class's arrays before the base teardown.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FNextOwnerName);
			SBUtils.__Global.ReleaseArray(ref FResources);
			SBUtils.__Global.ReleaseArray(ref FSalt);

			base.Destroy();
		}

		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);

			// A source of another record type copies only its base part; these fields keep their
			// current values.
			if (Source is TElDNSNextSecure3Record)
			{
				FAlgorithm = (Source as TElDNSNextSecure3Record).FAlgorithm;
				FFlags = (Source as TElDNSNextSecure3Record).FFlags;
				FIterations = (Source as TElDNSNextSecure3Record).FIterations;
				FNextOwnerName = SBUtils.__Global.CloneArray((Source as TElDNSNextSecure3Record).FNextOwnerName);
				FResources = SBUtils.__Global.CloneArray((Source as TElDNSNextSecure3Record).FResources);
				FSalt = SBUtils.__Global.CloneArray((Source as TElDNSNextSecure3Record).FSalt);
			}
		}

		public byte Algorithm
		{
			get { return FAlgorithm; }
			set { FAlgorithm = value; }
		}

		public byte Flags
		{
			get { return FFlags; }
			set { FFlags = value; }
		}

		public ushort Iterations
		{
			get { return FIterations; }
			set { FIterations = value; }
		}

		public byte[] NextOwnerName
		{
			get { return FNextOwnerName; }
			set { SetNextOwnerName(value); }
		}

		public bool OptOut
		{
			get { return GetOptOut(); }
			set { SetOptOut(value); }
		}

		/// <summary>
		/// Type presence is read and written by numeric code through this indexer.
		/// </summary>
		[IndexerName("ResourceByCode")]
		public bool this[ushort Index]
		{
			get { return GetResourceByCode(Index); }
			set { SetResourceByCode(Index, value); }
		}

		/// <summary>
		/// Lookup by type goes through ResourceTypeToCode and then uses the same bit as the code
		/// indexer.
		/// </summary>
		public bool get_ResourceByType(TSBDNSResourceType Index)
		{
			return GetResourceByType(Index);
		}

		public void set_ResourceByType(TSBDNSResourceType Index, bool value)
		{
			SetResourceByType(Index, value);
		}

		public byte[] Salt
		{
			get { return FSalt; }
			set { SetSalt(value); }
		}

		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return TElDNSNextSecure3Record.MetaClass.fInstance;
		}

		/// <summary>
		/// This is a single shared instance that reports the record's type and creates new empty
		/// records of it.
		/// </summary>
		public class MetaClass : TElDNSResourceRecord.MetaClass
		{
			internal static readonly TElDNSNextSecure3Record.MetaClass fInstance;

			public static TElDNSNextSecure3Record.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElDNSNextSecure3Record);
				}
			}

			static MetaClass()
			{
				fInstance = new TElDNSNextSecure3Record.MetaClass();
			}

			public override object @new()
			{
				return new TElDNSNextSecure3Record();
			}
		}
	}

	/// <summary>
	/// A parameter-only record: the same first fields as the record above, with no next owner name
	/// or type bitmap.
	/// </summary>
	public class TElDNSNextSecure3ParamRecord : TElDNSResourceRecord
	{
		protected internal byte FAlgorithm;
		protected internal byte FFlags;
		protected internal ushort FIterations;
		protected internal byte[] FSalt;

		/// <summary>
		/// 5 fixed bytes: algorithm, flags, two-byte iterations and the salt length, plus the salt.
		/// </summary>
		protected internal override int CalcRData()
		{
			int retval = (FSalt != null ? FSalt.Length : 0) + 5;
			return retval;
		}

		/// <summary>
		/// This writes the same layout that CalcRData counts: four fixed bytes, a salt length byte,
		/// then the salt.
		/// </summary>
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			Buffer[Index] = FAlgorithm;
			Index++;

			Buffer[Index] = FFlags;
			Index++;

			SBUtils.__Global.SwapUInt16(FIterations, ref Buffer, ref Index);

			int R = (FSalt != null ? FSalt.Length : 0);
			Buffer[Index] = (byte)R;
			Index++;
			if (R > 0)
			{
				SBUtils.__Global.SBMove(FSalt, 0, Buffer, Index, R);
				Index += R;
			}
		}

		protected internal bool GetOptOut()
		{
			bool retval = ((FFlags & 1) != 0);

			return retval;
		}

		protected internal void SetOptOut(bool Value)
		{
			if (Value)
				FFlags |= 1;
			else
				FFlags &= (byte)(~1 & 0xFF);
		}

		protected internal void SetSalt(byte[] V)
		{
			FSalt = SBUtils.__Global.CloneArray(V);
		}

		public TElDNSNextSecure3ParamRecord()
		{
			FAlgorithm = 0;
			FFlags = 0;
			FIterations = 0;
			SBUtils.__Global.SetLength(ref FSalt, 0);
			ResourceType = TSBDNSResourceType.dnsNextSecure3Param;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FSalt);

			base.Destroy();
		}

		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);

			if (Source is TElDNSNextSecure3ParamRecord)
			{
				FAlgorithm = (Source as TElDNSNextSecure3ParamRecord).FAlgorithm;
				FFlags = (Source as TElDNSNextSecure3ParamRecord).FFlags;
				FIterations = (Source as TElDNSNextSecure3ParamRecord).FIterations;
				FSalt = SBUtils.__Global.CloneArray((Source as TElDNSNextSecure3ParamRecord).FSalt);
			}
		}

		/// <summary>
		/// The base Read fills FData; the fields are then parsed from it.
		/// </summary>
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			base.Read(Buffer, ref Offset);

			int DataLen = (FData != null ? FData.Length : 0);
			// When fewer than 5 bytes are present, only the salt is cleared; algorithm, flags and
			// iterations keep their earlier values.
			if (DataLen < 5)
			{
				SBUtils.__Global.SetLength(ref FSalt, 0);
				return;
			}

			FAlgorithm = FData[0];
			FFlags = FData[1];
			FIterations = SBUtils.__Global.SwapUInt16(FData, 2u);
			// The salt length byte is clamped to the bytes actually present: with 8 data bytes and
			// a stated length of 10, SaltLen = min(10, 3) = 3.
			int SaltLen = Math.Min((int)FData[4], DataLen - 5);
			SBUtils.__Global.SetLength(ref FSalt, SaltLen);
			if (SaltLen > 0)
				SBUtils.__Global.SBMove(FData, 5, FSalt, 0, SaltLen);
		}

		public byte Algorithm
		{
			get { return FAlgorithm; }
			set { FAlgorithm = value; }
		}

		public byte Flags
		{
			get { return FFlags; }
			set { FFlags = value; }
		}

		public ushort Iterations
		{
			get { return FIterations; }
			set { FIterations = value; }
		}

		public bool OptOut
		{
			get { return GetOptOut(); }
			set { SetOptOut(value); }
		}

		public byte[] Salt
		{
			get { return FSalt; }
			set { SetSalt(value); }
		}

		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return TElDNSNextSecure3ParamRecord.MetaClass.fInstance;
		}

		public class MetaClass : TElDNSResourceRecord.MetaClass
		{
			internal static readonly TElDNSNextSecure3ParamRecord.MetaClass fInstance;

			public static TElDNSNextSecure3ParamRecord.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElDNSNextSecure3ParamRecord);
				}
			}

			static MetaClass()
			{
				fInstance = new TElDNSNextSecure3ParamRecord.MetaClass();
			}

			public override object @new()
			{
				return new TElDNSNextSecure3ParamRecord();
			}
		}
	}
}
