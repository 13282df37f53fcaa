using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using SBChSConvBase;

namespace SBChSConv
{
	public enum TPlUTF7State
	{
		usDirect,
		usEncoding
	}

	/// <summary>
	/// A set of values, tested with op_In.
	/// </summary>
	public class Set<T>
	{
		readonly HashSet<T> FItems;

		public Set(params T[] Items)
		{
			FItems = new HashSet<T>(Items);
		}

		public static bool op_In(T Value, Set<T> S)
		{
			return S != null && S.FItems.Contains(Value);
		}
	}

	public class __Global
	{
		/// <summary>
		/// Smallest code point written with 0..6 bytes; entry 1 is 0 so a search from 6 down ends
		/// at one byte.
		/// </summary>
		public static readonly uint[] UTF8Ranges = new uint[] { 0, 0, 0x80, 0x800, 0x10000, 0x200000, 0x4000000 };

		/// <summary>
		/// Entry n is the lead-byte marker of the n-byte form, and 0 for 0 and 1 bytes. A
		/// three-byte form starts with 0xE0 | (code &gt;&gt; 12).
		/// </summary>
		public static readonly byte[] UT8LeadBytes = new byte[] { 0, 0, 0xC0, 0xE0, 0xF0, 0xF8, 0xFC };

		public const string UTF7Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

		/// <summary>
		/// This differs from UTF7Base64Chars only at index 63, where ',' takes the place of '/'.
		/// </summary>
		public const string IMAPBase64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+,";

		/// <summary>
		/// RFC 2152 set D with space, tab, CR and LF: written as themselves.
		/// </summary>
		public static readonly Set<byte> UTF7DirectSet = MakeSet("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789'(),-./:? \t\r\n");

		/// <summary>
		/// RFC 3501: printable US-ASCII except '&amp;' stands for itself in mailbox names.
		/// </summary>
		public static readonly Set<byte> IMAPDirectSet = MakeIMAPSet();

		static Set<byte> MakeSet(string Chars)
		{
			byte[] b = new byte[Chars.Length];
			for (int i = 0; i < Chars.Length; i++)
			{
				b[i] = (byte)Chars[i];
			}
			return new Set<byte>(b);
		}

		static Set<byte> MakeIMAPSet()
		{
			List<byte> b = new List<byte>();
			for (int i = 0x20; i <= 0x7E; i++)
			{
				if (i != 0x26)
				{
					b.Add((byte)i);
				}
			}
			return new Set<byte>(b.ToArray());
		}

		public static uint SwapLong(uint Value)
		{
			// For example, 0x11223344 becomes 0x44332211.
			return (Value >> 24) | ((Value >> 8) & 0xFF00) | ((Value << 8) & 0xFF0000) | (Value << 24);
		}

		public static ushort SwapWord(ushort Value)
		{
			return (ushort)((Value >> 8) | (Value << 8));
		}

		static List<TPlCharsetInfo> FCharsetInfos;
		static readonly object FLock = new object();

		/// <summary>
		/// Charsets register themselves from their static constructors; this runs those of every
		/// charset class of the library once, then lists what registered.
		/// </summary>
		public static void Initialize()
		{
			// Every caller passes through this lock. FCharsetInfos is set only after the whole
			// list is built, so a list that is not null is complete.
			lock (FLock)
			{
				if (FCharsetInfos != null)
				{
					return;
				}
				Type[] Types;
				try
				{
					Types = typeof(TPlCharset).Assembly.GetTypes();
				}
				catch (System.Reflection.ReflectionTypeLoadException e)
				{
					// Types that fail to load show up here as null entries, hence the null test
					// below.
					Types = e.Types;
				}
				foreach (Type t in Types)
				{
					if (t != null && typeof(TPlCharset).IsAssignableFrom(t))
					{
						// RunClassConstructor runs a type's static constructor at most once,
						// however often it is called.
						RuntimeHelpers.RunClassConstructor(t.TypeHandle);
					}
				}
				List<TPlCharsetInfo> Infos = new List<TPlCharsetInfo>();
				SBChSConvBase.__Global.RegisterCharsetLibrary(delegate (string Category, string Description, string Aliases, TPlCharset.MetaClass Handle, TCharsetCreateProc CreateProc)
				{
					TPlCharsetInfo Info = new TPlCharsetInfo();
					Info.Category = Category;
					Info.Description = Description;
					Info.Aliases = Aliases;
					Info.Handle = Handle;
					Info.Name = Aliases.Split(',')[0];
					Info.CreateProc += CreateProc;
					Infos.Add(Info);
				});
				FCharsetInfos = Infos;
			}
		}

		/// <summary>
		/// Names of the registered charsets (the first alias of each).
		/// </summary>
		public static string[] GetCharsetNames()
		{
			Initialize();
			string[] Result = new string[FCharsetInfos.Count];
			for (int i = 0; i < Result.Length; i++)
			{
				Result[i] = FCharsetInfos[i].Name;
			}
			return Result;
		}

		/// <summary>
		/// Creates the charset known by Name or one of its aliases (case does not matter); an
		/// unknown name, or a charset whose table this machine lacks, is refused with
		/// ESecureBlackboxError.
		/// </summary>
		public static IPlCharset CreateCharset(string Name)
		{
			Initialize();
			// A null or blank name matches nothing and ends in the exception, which quotes the
			// name as given.
			string Key = (Name == null) ? "" : Name.Trim();
			if (Key.Length > 0)
			{
				foreach (TPlCharsetInfo Info in FCharsetInfos)
				{
					foreach (string Alias in Info.Aliases.Split(','))
					{
						// Charsets are searched in registration order and the first alias match
						// wins, so an alias shared by two charsets always gives the earlier one.
						if (string.Equals(Alias.Trim(), Key, StringComparison.OrdinalIgnoreCase))
						{
							return Info.fCreateProc(Info.Handle);
						}
					}
				}
			}
			throw new SBUtils.ESecureBlackboxError(string.Format("Unknown charset \"{0}\"", Name));
		}

		public static byte[] ConvertFromUnicode(string Source, string Charset)
		{
			TPlWideStringStream Src = new TPlWideStringStream();
			Src.Data = (Source == null) ? "" : Source;
			TPlAnsiStringStream Dest = new TPlAnsiStringStream();
			new TPlConverter("utf-16le", Charset).Convert(Src, Dest);
			return Dest.Data;
		}

		public static string ConvertToUnicode(byte[] Source, string Charset)
		{
			TPlAnsiStringStream Src = new TPlAnsiStringStream();
			Src.Data = (Source == null) ? new byte[0] : Source;
			TPlAnsiStringStream Dest = new TPlAnsiStringStream();
			new TPlConverter(Charset, "utf-16le").Convert(Src, Dest);
			byte[] Data = Dest.Data;
			return System.Text.Encoding.Unicode.GetString(Data, 0, Data.Length);
		}
	}

	public class Unit : __Global
	{
	}

	/// <summary>
	/// Converts text from one charset to another, a character at a time through its code point.
	/// Bytes the source cannot read become U+FFFD; code points the destination cannot write
	/// become '?'.
	/// </summary>
	public class TPlConverter
	{
		readonly TPlCharset FSrc;
		readonly TPlCharset FDst;
		readonly TPlConvBuffer FInBuffer = new TPlConvBuffer();
		readonly TPlConvBuffer FOutBuffer = new TPlConvBuffer();

		public TPlConverter(string SrcCharset, string DstCharset)
			: this(__Global.CreateCharset(SrcCharset), __Global.CreateCharset(DstCharset))
		{
		}

		public TPlConverter(IPlCharset SrcCharset, IPlCharset DstCharset)
		{
			// An IPlCharset that is not a TPlCharset throws InvalidCastException here.
			FSrc = (TPlCharset)SrcCharset;
			FDst = (TPlCharset)DstCharset;
			FSrc.SetBuffer(FInBuffer);
			FDst.SetBuffer(FOutBuffer);
		}

		public IPlCharset SrcCharset
		{
			get
			{
				return FSrc;
			}
		}

		public IPlCharset DstCharset
		{
			get
			{
				return FDst;
			}
		}

		public void Convert(Stream Source, Stream Dest)
		{
			IPlConvBuffer In = FInBuffer;
			FSrc.Reset();
			FDst.Reset();
			In.Clear(false);
			// Anything left in the output buffer from an earlier run is written to Dest before
			// WriteLineBegin.
			FOutBuffer.Flush(Dest);
			FDst.WriteLineBegin();
			while (true)
			{
				uint Char;
				int Read = FSrc.ConvertToUCS(Source, out Char);
				// When the source reads nothing, one raw byte is taken as an illegal character, so
				// the loop always moves on. Only the end of input stops it.
				if (Read <= 0)
				{
					bool Exists = false;
					In.GetByte(Source, ref Exists);
					if (!Exists)
					{
						break;
					}
					Char = SBChSConvBase.__Global.UCSCharIllegal;
				}
				In.Clear(true);
				if (Char == SBChSConvBase.__Global.UCSCharIgnore)
				{
					continue;
				}
				// A CR or LF first lets the destination end its line, and after an LF it begins a
				// new one. So a CR LF pair calls WriteLineEnd twice and WriteLineBegin once.
				if (Char == 0x0D || Char == 0x0A)
				{
					FDst.WriteLineEnd();
				}
				if (FDst.ConvertFromUCS(Char) < 0)
				{
					FDst.ConvertFromUCS(0x3F);
				}
				if (Char == 0x0A)
				{
					FDst.WriteLineBegin();
				}
				FOutBuffer.Flush(Dest);
			}
			// WriteLineEnd is called once more at the end of input, then a last flush, so whatever
			// the destination still holds reaches Dest.
			FDst.WriteLineEnd();
			FOutBuffer.Flush(Dest);
		}

		public byte[] Convert(byte[] Source)
		{
			MemoryStream Dest = new MemoryStream();
			Convert(new MemoryStream(Source ?? new byte[0], false), Dest);
			return Dest.ToArray();
		}
	}

	public partial class TPlConvBuffer
	{
		/// <summary>
		/// Four bytes, least significant first; when fewer remain they stay unread and Exists is
		/// false.
		/// </summary>
		public uint GetLong(Stream Stream, ref bool Exists)
		{
			uint Result = 0;
			for (int i = 0; i < 4; i++)
			{
				byte b = GetByte(Stream, ref Exists);
				if (!Exists)
				{
					ReturnBytes(i);
					return 0;
				}
				// Least significant first: the bytes 01 02 03 04 give 0x04030201.
				Result |= (uint)b << (8 * i);
			}
			return Result;
		}
	}

	public partial class TPlUTF16
	{
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			bool Exists = false;
			uint w = ReadWord(Stream, ref Exists);
			if (!Exists)
			{
				Char = SBChSConvBase.__Global.UCSCharIllegal;
				return 0;
			}
			// ReadWord is little-endian, so 0xFEFF is the bytes FF FE and 0xFFFE is FE FF. This
			// test comes before any swap, so a mark anywhere in the stream, not only at the start,
			// sets the byte order and is dropped.
			if (w == 0xFEFF)
			{
				fByteOrderBE = false;
				Char = SBChSConvBase.__Global.UCSCharIgnore;
				return 2;
			}
			if (w == 0xFFFE)
			{
				fByteOrderBE = true;
				Char = SBChSConvBase.__Global.UCSCharIgnore;
				return 2;
			}
			if (fByteOrderBE)
			{
				w = __Global.SwapWord((ushort)w);
			}
			// For example, D83D DE00 gives 0x10000 + (0x3D << 10) + 0x200 = 0x1F600. If the second
			// word is not a low surrogate, it is handed back and only the first two bytes are
			// taken, as illegal.
			if (w >= 0xD800 && w <= 0xDBFF)
			{
				uint Low = ReadWord(Stream, ref Exists);
				if (Exists)
				{
					if (fByteOrderBE)
					{
						Low = __Global.SwapWord((ushort)Low);
					}
					if (Low >= 0xDC00 && Low <= 0xDFFF)
					{
						Char = 0x10000 + ((w - 0xD800) << 10) + (Low - 0xDC00);
						return 4;
					}
					Buffer.ReturnBytes(2);
				}
				Char = SBChSConvBase.__Global.UCSCharIllegal;
				return 2;
			}
			Char = w;
			return 2;
		}

		uint ReadWord(Stream Stream, ref bool Exists)
		{
			byte b0 = Buffer.GetByte(Stream, ref Exists);
			if (!Exists)
			{
				return 0;
			}
			byte b1 = Buffer.GetByte(Stream, ref Exists);
			if (!Exists)
			{
				// A lone trailing byte goes back, so the caller still sees it.
				Buffer.ReturnBytes(1);
				return 0;
			}
			return (uint)(b0 | (b1 << 8));
		}
	}

	public partial class TPlUTF8
	{
		bool fStarted;

		protected internal override void Reset()
		{
			base.Reset();
			fStarted = false;
		}

		/// <summary>
		/// Reads the 1..6 byte forms (as ConvertFromUCS writes them); a byte order mark at the
		/// start is passed over.
		/// </summary>
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			bool Exists = false;
			byte Lead = Buffer.GetByte(Stream, ref Exists);
			Char = SBChSConvBase.__Global.UCSCharIllegal;
			if (!Exists)
			{
				return 0;
			}
			int Count = 1;
			// This counts the leading one bits of Lead, up to six. A lead of 0x80..0xBF leaves
			// Count at 1, and the test below refuses that as a lead.
			while (Count < 6 && (Lead & (0x80 >> (Count - 1))) != 0 && (Lead & (0x80 >> Count)) != 0)
			{
				Count++;
			}
			if (Lead < 0x80)
			{
				Count = 1;
			}
			else if (Count == 1 || (Lead & (0x80 >> Count)) != 0)
			{
				Buffer.ReturnBytes(1);
				return 0;
			}
			// This keeps the payload bits that follow the ones. For E2 82 AC: 0xE2 & 0x0F = 2,
			// then (2 << 6) | 0x02 = 0x82, then (0x82 << 6) | 0x2C = 0x20AC.
			uint Value = (Count == 1) ? Lead : (uint)(Lead & (0x7F >> Count));
			for (int i = 1; i < Count; i++)
			{
				byte b = Buffer.GetByte(Stream, ref Exists);
				if (!Exists || (b & 0xC0) != 0x80)
				{
					// A bad continuation byte has itself been read, so i + 1 bytes go back; at the
					// end of input only i were read. Either way nothing is consumed and 0 is
					// returned.
					Buffer.ReturnBytes(Exists ? i + 1 : i);
					return 0;
				}
				Value = (Value << 6) | (uint)(b & 0x3F);
			}
			// For example, C1 BF decodes to 0x7F, which is below UTF8Ranges[2] = 0x80.
			if (Count > 1 && Value < __Global.UTF8Ranges[Count])
			{
				// An overlong form is not taken.
				Buffer.ReturnBytes(Count);
				return 0;
			}
			Char = Value;
			// Only a mark that is the first character after Reset is dropped. A later U+FEFF is
			// passed on as a character.
			if (!fStarted && Value == 0xFEFF)
			{
				Char = SBChSConvBase.__Global.UCSCharIgnore;
			}
			fStarted = true;
			return Count;
		}
	}

	public partial class TPlCustomUTF7
	{
		int fHighSurrogate;

		protected internal override void Reset()
		{
			base.Reset();
			fState = TPlUTF7State.usDirect;
			fTail = 0;
			fTailBits = 0;
			fHighSurrogate = 0;
		}

		MetaClass Meta
		{
			get
			{
				return (MetaClass)(object)GetMetaClass();
			}
		}

		public override int ConvertFromUCS(uint Char)
		{
			if (Char > 0x10FFFF)
			{
				return -1;
			}
			int Result = 0;
			// Only ASCII in the direct set is written as itself. Anything WriteLineEnd writes
			// first is counted in the result.
			if (Char < 0x80 && Meta.IsInDirectSet(Char))
			{
				Result = (int)WriteLineEnd();
				Buffer.PutByte((byte)Char);
				return Result + 1;
			}
			// Outside a run, the shift-in character itself is written as shift-in followed by
			// shift-out. Inside a run it goes into the base64 like any other.
			if (Char == fShiftIn && fState == TPlUTF7State.usDirect)
			{
				Buffer.PutByte(fShiftIn);
				Buffer.PutByte(fShiftOut);
				return 2;
			}
			if (fState == TPlUTF7State.usDirect)
			{
				Buffer.PutByte(fShiftIn);
				Result++;
				fState = TPlUTF7State.usEncoding;
				fTail = 0;
				fTailBits = 0;
			}
			// Code points past U+FFFF are written as a surrogate pair: U+1F600 gives 0xD83D, then
			// 0xDE00.
			if (Char > 0xFFFF)
			{
				Char -= 0x10000;
				Result += PutUnit((int)(0xD800 | (Char >> 10)));
				Result += PutUnit((int)(0xDC00 | (Char & 0x3FF)));
			}
			else
			{
				Result += PutUnit((int)Char);
			}
			return Result;
		}

		int PutUnit(int Unit)
		{
			int Result = 0;
			// Each 16-bit unit is added to the leftover bits, and every full 6 bits becomes one
			// character. Three units give 2, 3 and 3 characters, leaving 4, 2 and 0 bits. The mask
			// keeps only the leftover, so the shift stays within an int.
			fTail = (fTail << 16) | Unit;
			fTailBits += 16;
			while (fTailBits >= 6)
			{
				Buffer.PutByte(Meta.GetBase64Char((fTail >> (fTailBits - 6)) & 0x3F));
				fTailBits -= 6;
				Result++;
			}
			fTail &= (1 << fTailBits) - 1;
			return Result;
		}

		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			bool Exists = false;
			int Count = 0;
			Char = SBChSConvBase.__Global.UCSCharIllegal;
			while (true)
			{
				byte b = Buffer.GetByte(Stream, ref Exists);
				if (!Exists)
				{
					// If input ends after bytes were taken, such as a final shift-in, they are
					// reported as ignored so they still count as consumed.
					if (Count > 0)
					{
						Char = SBChSConvBase.__Global.UCSCharIgnore;
					}
					return Count;
				}
				Count++;
				if (fState == TPlUTF7State.usDirect)
				{
					if (b != fShiftIn)
					{
						Char = b;
						return Count;
					}
					// Shift-in followed by shift-out stands for the shift-in character itself.
					// Otherwise the peeked byte goes back and a run begins.
					byte Next = Buffer.GetByte(Stream, ref Exists);
					if (Exists && Next == fShiftOut)
					{
						Char = fShiftIn;
						return Count + 1;
					}
					if (Exists)
					{
						Buffer.ReturnByte();
					}
					fState = TPlUTF7State.usEncoding;
					fTail = 0;
					fTailBits = 0;
					continue;
				}
				int v = Meta.GetBase64(b);
				if (v < 0)
				{
					// The run ends; a '-' closing it is taken, any other byte is read again as
					// itself.
					fState = TPlUTF7State.usDirect;
					fTail = 0;
					fTailBits = 0;
					if (b != fShiftOut)
					{
						Buffer.ReturnByte();
						Count--;
					}
					if (Count > 0)
					{
						Char = SBChSConvBase.__Global.UCSCharIgnore;
						return Count;
					}
					continue;
				}
				fTail = (fTail << 6) | v;
				fTailBits += 6;
				// Every 16 bits gathered make one unit. Three base64 characters give 18 bits: one
				// unit, with 2 bits kept. Bits still pending when the run ends are dropped.
				if (fTailBits >= 16)
				{
					int Unit = (fTail >> (fTailBits - 16)) & 0xFFFF;
					fTailBits -= 16;
					fTail &= (1 << fTailBits) - 1;
					if (Unit >= 0xD800 && Unit <= 0xDBFF)
					{
						// A high surrogate is held and reading goes on, so the count returned for
						// the pair covers the bytes of both units.
						fHighSurrogate = Unit;
						continue;
					}
					if (Unit >= 0xDC00 && Unit <= 0xDFFF && fHighSurrogate != 0)
					{
						Char = (uint)(0x10000 + ((fHighSurrogate - 0xD800) << 10) + (Unit - 0xDC00));
					}
					else
					{
						Char = (uint)Unit;
					}
					fHighSurrogate = 0;
					return Count;
				}
			}
		}
	}
}
