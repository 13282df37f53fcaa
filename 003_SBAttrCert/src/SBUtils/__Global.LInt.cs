using System;
using System.Numerics;

namespace SBUtils
{
	/// <summary>
	/// Long integers (SBMath.TLInt) to and from big-endian byte strings, and the bit length of
	/// such a string.
	/// </summary>
	public partial class __Global
	{
		/// <summary>
		/// A = the unsigned big-endian number in the first Size bytes of P.
		/// </summary>
		public static void PointerToLInt(ref SBMath.TLInt A, byte[] P, int Size)
		{
			if (A == null)
				SBMath.__Global.LCreate(out A);
			int Len = (P == null) ? 0 : Math.Min(Size, P.Length);
			byte[] Le = new byte[Len + 1];
			for (int I = 0; I < Len; I++)
				Le[I] = P[Len - 1 - I];
			SBMath.__Global.LFromBigInteger(A, new BigInteger(Le));
		}

		public static void PointerToLInt(ref SBMath.TLInt A, byte[] P)
		{
			PointerToLInt(ref A, P, (P == null) ? 0 : P.Length);
		}

		private static byte[] LIntBytes(SBMath.TLInt A)
		{
			byte[] Le = BigInteger.Abs(SBMath.__Global.LToBigInteger(A)).ToByteArray();
			int Len = Le.Length;
			while (Len > 1 && Le[Len - 1] == 0)
				Len--;
			byte[] Result = new byte[Len];
			for (int I = 0; I < Len; I++)
				Result[I] = Le[Len - 1 - I];
			return Result;
		}

		/// <summary>
		/// Writes A big-endian, without leading zeros (at least one byte), at the start of P and
		/// sets Size to the count written; when Size is smaller than that, only Size is set.
		/// </summary>
		public static void LIntToPointer(SBMath.TLInt A, ref byte[] P, ref int Size)
		{
			byte[] Bytes = LIntBytes(A);
			if (P == null || Size < Bytes.Length || P.Length < Bytes.Length)
			{
				Size = Bytes.Length;
				return;
			}
			SBMove(Bytes, 0, P, 0, Bytes.Length);
			Size = Bytes.Length;
		}

		public static void LIntToPointer(SBMath.TLInt A, ref byte[] P)
		{
			P = LIntBytes(A);
		}

		/// <summary>
		/// The bit length of the big-endian number in Buffer[Index .. Index + Size - 1].
		/// </summary>
		public static int BufferBitCount(byte[] Buffer, int Index, int Size)
		{
			int I = Index;
			int End = Index + Size;
			while (I < End && Buffer[I] == 0)
				I++;
			if (I == End)
				return 0;
			int Bits = (End - I - 1) * 8;
			for (int B = Buffer[I]; B != 0; B >>= 1)
				Bits++;
			return Bits;
		}

		/// <summary>
		/// Releases three arrays; with ZeroMemory their contents are wiped first.
		/// </summary>
		public static void ReleaseArrays(ref byte[] A1, ref byte[] A2, ref byte[] A3, bool ZeroMemory)
		{
			if (ZeroMemory)
			{
				foreach (byte[] A in new byte[][] { A1, A2, A3 })
					if (A != null)
						Array.Clear(A, 0, A.Length);
			}
			ReleaseArrays(ref A1, ref A2, ref A3);
		}
	}
}
