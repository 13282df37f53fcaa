using System;
using System.IO;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace SBChSCJK
{
	/// <summary>
	/// The four-byte codes of GB-18030 that are counted, not tabled: U+10000..U+10FFFF follow one
	/// another from 0x90 0x30 0x81 0x30 (bytes 1 and 3 run 0x81..0xFE, bytes 2 and 4 run
	/// 0x30..0x39).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlGB_18030Code : TPlCharset
	{
		/// <summary>
		/// The start value is the first counted code, 0x90 0x30 0x81 0x30, read in the same mixed
		/// radix: ((0x90-0x81)*10 + 0)*126 + 0)*10 + 0 = 150*126*10 = 189000. This puts U+10000
		/// here.
		/// </summary>
		const int FirstLinear = 189000;

		public override bool CanConvert(uint Char)
		{
			return Char >= 0x10000 && Char <= 0x10FFFF;
		}

		public override int ConvertFromUCS(uint Char)
		{
			if (!CanConvert(Char))
			{
				return -1;
			}
			// Digits come off lowest first, with radices 10, 126 and 10. U+10FFFF gives 1237575
			// and the bytes 0xE3 0x32 0x9A 0x35, so the lead byte here never goes past 0xE3.
			int Linear = (int)(Char - 0x10000) + FirstLinear;
			byte[] Bytes = new byte[4];
			Bytes[3] = (byte)(0x30 + Linear % 10);
			Linear /= 10;
			Bytes[2] = (byte)(0x81 + Linear % 126);
			Linear /= 126;
			Bytes[1] = (byte)(0x30 + Linear % 10);
			Linear /= 10;
			Bytes[0] = (byte)(0x81 + Linear);
			Buffer.Put(Bytes, 0, 4);
			return 4;
		}

		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			bool Exists = false;
			byte[] Bytes = new byte[4];
			int Count = 0;
			while (Count < 4)
			{
				Bytes[Count] = Buffer.GetByte(Stream, ref Exists);
				if (!Exists)
				{
					break;
				}
				Count++;
			}
			if (Count == 4 && Decode(Bytes, 0, out Char))
			{
				return 4;
			}
			// On any failure every byte taken is handed back and 0 is returned. Another charset,
			// or the caller, then starts again from the same byte.
			Buffer.ReturnBytes(Count);
			Char = SBChSConvBase.__Global.UCSCharIllegal;
			return 0;
		}

		public override int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
		{
			// Fewer than four bytes give 0, whatever IsLastChunk says.
			if (Count >= 4 && Decode(Buffer, Offset, out Char))
			{
				return 4;
			}
			Char = SBChSConvBase.__Global.UCSCharIllegal;
			return 0;
		}

		static bool Decode(byte[] b, int o, out uint Char)
		{
			Char = SBChSConvBase.__Global.UCSCharIllegal;
			if (b[o] < 0x81 || b[o] > 0xFE || b[o + 1] < 0x30 || b[o + 1] > 0x39 || b[o + 2] < 0x81 || b[o + 2] > 0xFE || b[o + 3] < 0x30 || b[o + 3] > 0x39)
			{
				return false;
			}
			int Linear = (((b[o] - 0x81) * 10 + (b[o + 1] - 0x30)) * 126 + (b[o + 2] - 0x81)) * 10 + (b[o + 3] - 0x30);
			// Codes below FirstLinear are refused even when their bytes are well formed. So are
			// codes past U+10FFFF.
			if (Linear < FirstLinear || Linear - FirstLinear > 0xFFFFF)
			{
				return false;
			}
			Char = (uint)(Linear - FirstLinear + 0x10000);
			return true;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public TPlGB_18030Code()
		{
		}

		public TPlGB_18030Code(int Shift)
			: base(Shift)
		{
		}

		public TPlGB_18030Code(bool NoInit)
			: base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlCharset.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();

			public MetaClass()
			{
			}

			public static new MetaClass Instance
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
					return typeof(TPlGB_18030Code);
				}
			}

			public override object @new()
			{
				return new TPlGB_18030Code();
			}

			public override object @new(int Shift)
			{
				return new TPlGB_18030Code(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlGB_18030Code(NoInit);
			}
		}
	}
}
