using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SBChSConvBase
{
	/// <summary>
	/// Code page table: byte sequences (1 to 4 bytes) to code points and back. A sequence is kept
	/// as a key holding its length and its bytes.
	/// </summary>
	public class TPlConversionTable
	{
		public int MinLength;
		public int MaxLength;
		/// <summary>
		/// Bytes that begin a sequence longer than one byte.
		/// </summary>
		public BitArray Prefixes;
		public uint Count;
		public Dictionary<ulong, uint> ToUCS;
		internal Dictionary<uint, byte[]> FromUCS = new Dictionary<uint, byte[]>();
		internal HashSet<ulong> PartialKeys = new HashSet<ulong>();

		public TPlConversionTable(int MinLength, int MaxLength, BitArray Prefixes, uint Count, Dictionary<ulong, uint> ToUCS)
		{
			this.MinLength = MinLength;
			this.MaxLength = MaxLength;
			this.Prefixes = (Prefixes != null) ? Prefixes : new BitArray(256, false);
			this.Count = Count;
			this.ToUCS = (ToUCS != null) ? ToUCS : new Dictionary<ulong, uint>();
		}

		internal static ulong MakeKey(byte[] Data, int Offset, int Length)
		{
			ulong Result = (ulong)Length << 32;
			for (int i = 0; i < Length; i++)
			{
				Result |= (ulong)Data[Offset + i] << (8 * (Length - 1 - i));
			}
			return Result;
		}

		/// <summary>
		/// The first sequence given for a code point is the one written, the first code point
		/// given for a sequence the one read.
		/// </summary>
		internal void Add(byte[] Seq, uint Char)
		{
			ulong Key = MakeKey(Seq, 0, Seq.Length);
			if (!ToUCS.ContainsKey(Key))
			{
				ToUCS[Key] = Char;
				Count++;
			}
			if (!FromUCS.ContainsKey(Char))
			{
				FromUCS[Char] = Seq;
			}
			if (MinLength == 0 || Seq.Length < MinLength)
			{
				MinLength = Seq.Length;
			}
			if (Seq.Length > MaxLength)
			{
				MaxLength = Seq.Length;
			}
			if (Seq.Length > 1)
			{
				Prefixes[Seq[0]] = true;
				for (int i = 1; i < Seq.Length; i++)
				{
					PartialKeys.Add(MakeKey(Seq, 0, i));
				}
			}
		}
	}

	/// <summary>
	/// A charset driven by a code page table. The table is not carried by the source: it is read
	/// from what the machine knows of that code page (see TPlTableSources) and refused when
	/// nothing there knows it.
	/// </summary>
	public class TPlTableCharset : TPlCharset
	{
		protected internal TPlConversionTable FTable = __Global.cNilConvTable;

		public TPlTableCharset() : base()
		{
		}

		public TPlTableCharset(int Shift) : base(Shift)
		{
		}

		public TPlTableCharset(bool NoInit) : base(NoInit)
		{
		}

		protected internal override void InitializeCharset()
		{
			FTable = TPlTableSources.GetTable(GetType());
		}

		public TPlConversionTable Table
		{
			get
			{
				return FTable;
			}
		}

		/// <summary>
		/// The table's bytes for Char, without Shift; null when the table lacks it.
		/// </summary>
		protected internal byte[] LookupUCS(uint Char)
		{
			byte[] Result;
			if (FTable.FromUCS.TryGetValue(Char, out Result))
			{
				return Result;
			}
			return null;
		}

		protected internal bool LookupBytes(byte[] Seq, int Offset, int Length, out uint Char)
		{
			return FTable.ToUCS.TryGetValue(TPlConversionTable.MakeKey(Seq, Offset, Length), out Char);
		}

		public override bool CanConvert(uint Char)
		{
			return FTable.FromUCS.ContainsKey(Char);
		}

		public override int ConvertFromUCS(uint Char)
		{
			byte[] Seq = LookupUCS(Char);
			if (Seq == null)
			{
				return -1;
			}
			for (int i = 0; i < Seq.Length; i++)
			{
				FBuffer.PutByte((byte)(Seq[i] + FShift));
			}
			return Seq.Length;
		}

		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			byte[] Seq = new byte[4];
			int Len = 0;
			bool Exists = false;
			while (Len < FTable.MaxLength)
			{
				byte b = FBuffer.GetByte(Stream, ref Exists);
				if (!Exists)
				{
					break;
				}
				Len++;
				if (b < FShift)
				{
					break;
				}
				Seq[Len - 1] = (byte)(b - FShift);
				if (LookupBytes(Seq, 0, Len, out Char))
				{
					return Len;
				}
				if (!FTable.PartialKeys.Contains(TPlConversionTable.MakeKey(Seq, 0, Len)))
				{
					break;
				}
			}
			// Bytes that make no character go back to the buffer for the next reader.
			FBuffer.ReturnBytes(Len);
			Char = __Global.UCSCharIllegal;
			return 0;
		}

		public override int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
		{
			byte[] Seq = new byte[4];
			int Len = 0;
			while (Len < FTable.MaxLength && Len < Count)
			{
				byte b = Buffer[Offset + Len];
				Len++;
				if (b < FShift)
				{
					break;
				}
				Seq[Len - 1] = (byte)(b - FShift);
				if (LookupBytes(Seq, 0, Len, out Char))
				{
					return Len;
				}
				if (!FTable.PartialKeys.Contains(TPlConversionTable.MakeKey(Seq, 0, Len)))
				{
					break;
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
					return typeof(TPlTableCharset);
				}
			}

			public override object @new()
			{
				return new TPlTableCharset();
			}

			public override object @new(int Shift)
			{
				return new TPlTableCharset(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlTableCharset(NoInit);
			}
		}
	}

	/// <summary>
	/// US-ASCII, and the base of the single-byte charsets that add only their names: each gets the
	/// table of the code page its names stand for. Code points the table lacks are written as the
	/// nearest ASCII letter or sign where ASCIIAdditionalFromUCS gives one.
	/// </summary>
	public class TPlASCII : TPlTableCharset
	{
		static TPlASCII()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}

		public TPlASCII() : base()
		{
		}

		public TPlASCII(int Shift) : base(Shift)
		{
		}

		public TPlASCII(bool NoInit) : base(NoInit)
		{
		}

		protected internal override string GetAliases()
		{
			return "us-ascii,ascii,ansi_x3.4-1968,iso-ir-6,iso646-us,us,ibm367,cp367,csASCII,20127";
		}

		public override string GetCategory()
		{
			return SBChSConvConsts.__Global.SUSCategory;
		}

		public override string GetDescription()
		{
			return SBChSConvConsts.__Global.SUS_ASCII;
		}

		public override int ConvertFromUCS(uint Char)
		{
			int Result = base.ConvertFromUCS(Char);
			if (Result < 0)
			{
				byte[] Add = (byte[])__Global.ASCIIAdditionalFromUCS;
				for (int i = 0; i + 2 < Add.Length; i += 3)
				{
					if ((uint)(Add[i] | (Add[i + 1] << 8)) == Char)
					{
						byte[] Seq = LookupUCS(Add[i + 2]);
						if (Seq != null)
						{
							return base.ConvertFromUCS(Add[i + 2]);
						}
						break;
					}
				}
			}
			return Result;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		new public class MetaClass : TPlTableCharset.MetaClass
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
					return typeof(TPlASCII);
				}
			}

			public override object @new()
			{
				return new TPlASCII();
			}

			public override object @new(int Shift)
			{
				return new TPlASCII(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlASCII(NoInit);
			}
		}
	}

	public class TPlISO_8859_1 : TPlASCII
	{
		static TPlISO_8859_1()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}

		public TPlISO_8859_1() : base()
		{
		}

		public TPlISO_8859_1(int Shift) : base(Shift)
		{
		}

		public TPlISO_8859_1(bool NoInit) : base(NoInit)
		{
		}

		protected internal override string GetAliases()
		{
			return "iso-8859-1,iso_8859-1,iso_8859-1:1987,latin1,l1,iso-ir-100,ibm819,cp819,csISOLatin1,28591";
		}

		public override string GetCategory()
		{
			return SBChSConvConsts.__Global.SWesternEuropeanCategory;
		}

		public override string GetDescription()
		{
			return SBChSConvConsts.__Global.SISO_8859_1;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		new public class MetaClass : TPlASCII.MetaClass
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
					return typeof(TPlISO_8859_1);
				}
			}

			public override object @new()
			{
				return new TPlISO_8859_1();
			}

			public override object @new(int Shift)
			{
				return new TPlISO_8859_1(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_8859_1(NoInit);
			}
		}
	}
}
