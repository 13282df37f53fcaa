namespace SBZCommonUnit
{
	using System;

	/// <summary>
	/// Memory hooks of a zlib stream record, in the form of zlibAllocMem and zlibFreeMem.
	/// </summary>
	public delegate byte[] TAlloc(byte[] AppData, int Items, int Size);

	public delegate void TFree(byte[] AppData, byte[] Block);

	/// <summary>
	/// A pair of blocks the allocator tracks: the block as allocated and the one handed out.
	/// </summary>
	public struct ptr_table_s
	{
		public byte[] org_ptr;
		public byte[] new_ptr;
	}

	public partial class __Global
	{
		/// <summary>
		/// Adler-32 of len bytes of buf from bufIndex on, continuing from adler (1 to start). s1 sums
		/// the bytes and s2 sums the running s1, both modulo BASE; they are reduced every NMAX
		/// bytes, the most that can be summed before s2 overflows 32 bits.
		/// </summary>
		public static UInt32 adler32(UInt32 adler, byte[] buf, int bufIndex, UInt32 len)
		{
			UInt32 s1 = adler & 0xFFFF;
			UInt32 s2 = (adler >> 16) & 0xFFFF;
			if (buf == null)
				return 1;
			while (len > 0)
			{
				int k = len < NMAX ? (int)len : NMAX;
				len -= (UInt32)k;
				while (k >= 16)
				{
					Do16(ref s1, buf, bufIndex, ref s2);
					bufIndex += 16;
					k -= 16;
				}
				while (k > 0)
				{
					Do1(0, ref s1, buf, bufIndex, ref s2);
					bufIndex++;
					k--;
				}
				s1 %= BASE;
				s2 %= BASE;
			}
			return (s2 << 16) | s1;
		}
	}
}
