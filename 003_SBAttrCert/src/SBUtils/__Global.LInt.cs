using System;
using SBMath;

namespace SBUtils
{
	public partial class __Global
	{
		/// <summary>
		/// Reads Size big-endian bytes of Buf into the long integer A (created when null).
		/// </summary>
		public static void PointerToLInt(ref TLInt A, byte[] Buf, int Size)
		{
			if (A == null)
				SBMath.__Global.LCreate(out A);
			int Limbs = Math.Max(1, (Size + 3) / 4);
			uint[] Digits = new uint[Limbs];
			for (int i = 0; i < Size; i++)
				Digits[i / 4] |= (uint)Buf[Size - 1 - i] << (8 * (i % 4));
			while (Limbs > 1 && Digits[Limbs - 1] == 0)
				Limbs--;
			A.Digits = Digits;
			A.Length = Limbs;
			A.Sign = false;
		}

		public static void PointerToLInt(ref TLInt A, byte[] Buf)
		{
			PointerToLInt(ref A, Buf, Buf == null ? 0 : Buf.Length);
		}

		/// <summary>
		/// Writes A as A.Length * 4 big-endian bytes (the top limb's leading zeros kept) and sets
		/// Size to that count.
		/// </summary>
		public static void LIntToPointer(TLInt A, ref byte[] Buf, ref int Size)
		{
			Size = A.Length * 4;
			if (Buf == null || Buf.Length < Size)
				Array.Resize(ref Buf, Size);
			for (int i = 0; i < Size; i++)
				Buf[Size - 1 - i] = (byte)(A.Digits[i / 4] >> (8 * (i % 4)));
		}

		public static void LIntToPointer(TLInt A, ref byte[] Buf)
		{
			int Size = A.Length * 4;
			Buf = new byte[Size];
			LIntToPointer(A, ref Buf, ref Size);
		}

		/// <summary>
		/// Significant bits of the big-endian number in Buf[Offset .. Offset + Count).
		/// </summary>
		public static int BufferBitCount(byte[] Buf, int Offset, int Count)
		{
			int i = 0;
			while (i < Count && Buf[Offset + i] == 0)
				i++;
			if (i == Count)
				return 0;
			int Bits = (Count - i) * 8;
			for (byte b = Buf[Offset + i]; (b & 0x80) == 0; b <<= 1)
				Bits--;
			return Bits;
		}

		/// <summary>
		/// With Wipe the contents (key material) are zeroed before the arrays are let go.
		/// </summary>
		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, bool Wipe)
		{
			if (Wipe)
				foreach (byte[] A in new byte[][] { A1, A2, A3 })
					if (A != null)
						Array.Clear(A, 0, A.Length);
			ReleaseArrays(ref A1, ref A2, ref A3);
		}
	}
}
