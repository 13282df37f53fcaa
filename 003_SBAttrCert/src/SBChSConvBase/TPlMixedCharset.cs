using System;
using System.Collections.Generic;
using System.IO;

namespace SBChSConvBase
{
	/// <summary>
	/// A charset made of several others (GetCharsetClass/GetCharsetsCount), each created with its
	/// GetCharsetShift and sharing this charset's buffer. Writing takes the first that can
	/// convert the code point, reading the first that reads a character.
	/// </summary>
	public class TPlMixedCharset : TPlCharset
	{
		protected internal TPlCharset[] FCharsets;
		protected internal int FCount;

		public TPlMixedCharset() : base()
		{
		}

		public TPlMixedCharset(int Shift) : base(Shift)
		{
		}

		public TPlMixedCharset(bool NoInit) : base(NoInit)
		{
		}

		protected internal virtual TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			__Global.AbstractError(GetType().Name, "GetCharsetClass");
			return null;
		}

		protected internal virtual int GetCharsetsCount()
		{
			return 0;
		}

		protected internal virtual int GetCharsetShift(int Index)
		{
			return 0;
		}

		protected internal override void InitializeCharset()
		{
			// With the default count of 0 there are no parts: nothing converts and every read
			// gives 0.
			FCount = GetCharsetsCount();
			FCharsets = new TPlCharset[FCount];
			for (int i = 0; i < FCount; i++)
			{
				FCharsets[i] = (TPlCharset)GetCharsetClass(i).@new(GetCharsetShift(i));
				// All parts share FBuffer, so the bytes one part hands back are the ones the next
				// part reads.
				FCharsets[i].SetBuffer(FBuffer);
			}
		}

		public override void SetBuffer(IPlConvBuffer Buffer)
		{
			base.SetBuffer(Buffer);
			// FCharsets is null until InitializeCharset runs. Parts made there get FBuffer when
			// they are created.
			if (FCharsets != null)
			{
				for (int i = 0; i < FCount; i++)
				{
					FCharsets[i].SetBuffer(Buffer);
				}
			}
		}

		protected internal override void Reset()
		{
			base.Reset();
			if (FCharsets != null)
			{
				for (int i = 0; i < FCount; i++)
				{
					FCharsets[i].Reset();
				}
			}
		}

		public override bool CanConvert(uint Char)
		{
			for (int i = 0; i < FCount; i++)
			{
				if (FCharsets[i].CanConvert(Char))
				{
					return true;
				}
			}
			return false;
		}

		public override int ConvertFromUCS(uint Char)
		{
			for (int i = 0; i < FCount; i++)
			{
				// CanConvert is asked first, so a part's ConvertFromUCS only sees code points it
				// accepts. Where parts overlap, the lower index wins.
				if (FCharsets[i].CanConvert(Char))
				{
					return FCharsets[i].ConvertFromUCS(Char);
				}
			}
			return -1;
		}

		/// <summary>
		/// When a part reads nothing, it hands back the bytes it took, so the next part starts from
		/// the same byte. The parts are asked in index order.
		/// </summary>
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			for (int i = 0; i < FCount; i++)
			{
				int Result = FCharsets[i].ConvertToUCS(Stream, out Char);
				if (Result > 0)
				{
					return Result;
				}
			}
			Char = __Global.UCSCharIllegal;
			return 0;
		}

		public override int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
		{
			for (int i = 0; i < FCount; i++)
			{
				int Result = FCharsets[i].ConvertBufferToUCS(Buffer, Offset, Count, IsLastChunk, out Char);
				if (Result > 0)
				{
					return Result;
				}
			}
			Char = __Global.UCSCharIllegal;
			return 0;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		new public class MetaClass : TPlCharset.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();

			new public static MetaClass Instance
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
					return typeof(TPlMixedCharset);
				}
			}

			public override object @new()
			{
				return new TPlMixedCharset();
			}

			public override object @new(int Shift)
			{
				return new TPlMixedCharset(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlMixedCharset(NoInit);
			}
		}
	}

	/// <summary>
	/// A double-byte charset whose codes are another table charset's 7-bit row and cell bytes
	/// (0x21..0x7E each) rearranged by ConvertFrom; C1 comes back -1 for a pair it does not take.
	/// </summary>
	public class TPlConvertingCharset : TPlCharset
	{
		protected internal TPlTableCharset FBase;
		Dictionary<int, int> FToBase;

		public TPlConvertingCharset() : base()
		{
		}

		public TPlConvertingCharset(int Shift) : base(Shift)
		{
		}

		public TPlConvertingCharset(bool NoInit) : base(NoInit)
		{
		}

		protected internal virtual TPlCharset.MetaClass GetBaseCharsetClass()
		{
			__Global.AbstractError(GetType().Name, "GetBaseCharsetClass");
			return null;
		}

		protected internal virtual void ConvertFrom(ref int C1, ref int C2)
		{
			__Global.AbstractError(GetType().Name, "ConvertFrom");
		}

		/// <summary>
		/// The way back is found by running ConvertFrom over every row and cell once.
		/// </summary>
		protected internal override void InitializeCharset()
		{
			// The base is made with shift 0, so its pairs are the bare 0x21..0x7E row and cell
			// bytes that ConvertFrom takes.
			FBase = (TPlTableCharset)GetBaseCharsetClass().@new(0);
			FToBase = new Dictionary<int, int>();
			for (int r = 0x21; r <= 0x7E; r++)
			{
				for (int c = 0x21; c <= 0x7E; c++)
				{
					int C1 = r, C2 = c;
					ConvertFrom(ref C1, ref C2);
					// Pairs that ConvertFrom puts outside 0..0xFF are left out. For a pair reached
					// twice, the first row and cell in ascending order is kept.
					if (C1 >= 0 && C1 <= 0xFF && C2 >= 0 && C2 <= 0xFF && !FToBase.ContainsKey((C1 << 8) | C2))
					{
						FToBase[(C1 << 8) | C2] = (r << 8) | c;
					}
				}
			}
		}

		bool ToPair(uint Char, out int C1, out int C2)
		{
			C1 = -1;
			C2 = -1;
			byte[] Seq = (FBase != null) ? FBase.LookupUCS(Char) : null;
			// Only two-byte base codes can be rearranged. Single-byte ones are refused, and so is
			// every code point before InitializeCharset has run.
			if (Seq == null || Seq.Length != 2)
			{
				return false;
			}
			C1 = Seq[0];
			C2 = Seq[1];
			ConvertFrom(ref C1, ref C2);
			return C1 >= 0 && C1 <= 0xFF && C2 >= 0 && C2 <= 0xFF;
		}

		public override bool CanConvert(uint Char)
		{
			int C1, C2;
			return ToPair(Char, out C1, out C2);
		}

		public override int ConvertFromUCS(uint Char)
		{
			int C1, C2;
			if (!ToPair(Char, out C1, out C2))
			{
				return -1;
			}
			// FShift is added on writing and taken off on reading. With a shift of 0x80, the pair
			// 0x30 0x21 is written as 0xB0 0xA1.
			FBuffer.PutByte((byte)(C1 + FShift));
			FBuffer.PutByte((byte)(C2 + FShift));
			return 2;
		}

		bool FromPair(int B1, int B2, out uint Char)
		{
			int Pair;
			Char = __Global.UCSCharIllegal;
			// Keys in FToBase are never negative, so a byte below FShift is never found.
			if (FToBase == null || !FToBase.TryGetValue((B1 << 8) | B2, out Pair))
			{
				return false;
			}
			return FBase.LookupBytes(new byte[] { (byte)(Pair >> 8), (byte)Pair }, 0, 2, out Char);
		}

		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			bool Exists = false;
			int B1 = FBuffer.GetByte(Stream, ref Exists);
			if (Exists)
			{
				int B2 = FBuffer.GetByte(Stream, ref Exists);
				if (Exists)
				{
					if (FromPair(B1 - FShift, B2 - FShift, out Char))
					{
						return 2;
					}
					// Both bytes go back on failure, and so does a lone last byte, so 0 always
					// means nothing was consumed.
					FBuffer.ReturnBytes(2);
				}
				else
				{
					FBuffer.ReturnBytes(1);
				}
			}
			Char = __Global.UCSCharIllegal;
			return 0;
		}

		public override int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
		{
			if (Count >= 2 && FromPair(Buffer[Offset] - FShift, Buffer[Offset + 1] - FShift, out Char))
			{
				return 2;
			}
			Char = __Global.UCSCharIllegal;
			return 0;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		new public class MetaClass : TPlCharset.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();

			new public static MetaClass Instance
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
					return typeof(TPlConvertingCharset);
				}
			}

			public override object @new()
			{
				return new TPlConvertingCharset();
			}

			public override object @new(int Shift)
			{
				return new TPlConvertingCharset(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlConvertingCharset(NoInit);
			}
		}
	}
}
