using System;

namespace SBDynStruct
{
	public partial class TElDynStruct
	{
		/// <summary>
		/// Reads back what WriteInt wrote: a field of GetReadLen(4) bytes holding the value
		/// little-endian in its first four bytes.
		/// </summary>
		protected internal int ReadInt()
		{
			byte[] Buf = ReadBuf(GetReadLen(4));
			int Result = Buf[0] | (Buf[1] << 8) | (Buf[2] << 16) | (Buf[3] << 24);
			SBUtils.__Global.ReleaseArray(ref Buf);
			return Result;
		}

		/// <summary>
		/// Reads back what WriteInt64 wrote: eight bytes little-endian at the start of the field.
		/// </summary>
		protected internal long ReadInt64()
		{
			byte[] Buf = ReadBuf(GetReadLen(8));
			long Result = 0;
			for (int I = 7; I >= 0; I--)
				Result = (Result << 8) | Buf[I];
			SBUtils.__Global.ReleaseArray(ref Buf);
			return Result;
		}
	}
}
