using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace SBMath
{
	/// <summary>
	/// A long non-negative integer: Length 32-bit limbs in Digits, least significant first.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TLInt
	{
		public int Length;
		public uint[] Digits;
		public bool Sign;
	}

	/// <summary>
	/// Long-integer arithmetic; System.Numerics.BigInteger does the work.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// A new long integer holding zero (one limb).
		/// </summary>
		public static void LCreate(out TLInt A)
		{
			A = new TLInt();
			A.Length = 1;
			A.Digits = new uint[1];
		}

		/// <summary>
		/// Wipes the limbs and lets the integer go.
		/// </summary>
		public static void LDestroy(ref TLInt A)
		{
			if (A != null && A.Digits != null)
				Array.Clear(A.Digits, 0, A.Digits.Length);
			A = null;
		}

		/// <summary>
		/// Res = X ^ E mod N. ProgressFunc, Data and RaiseExceptionOnCancel are taken for the
		/// callers' form; BigInteger.ModPow does not report progress.
		/// </summary>
		public static void LMModPower(TLInt X, TLInt E, TLInt N, ref TLInt Res, SBUtils.TSBProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			BigInteger Modulus = LToBigInteger(N);
			if (Modulus.IsZero)
				throw new SBUtils.ESecureBlackboxError("Division by zero");
			if (Res == null)
				LCreate(out Res);
			LFromBigInteger(Res, BigInteger.ModPow(LToBigInteger(X), LToBigInteger(E), Modulus));
		}

		internal static BigInteger LToBigInteger(TLInt A)
		{
			if (A == null || A.Digits == null)
				return BigInteger.Zero;
			byte[] Bytes = new byte[A.Length * 4 + 1];
			for (int i = 0; i < A.Length; i++)
				BitConverter.GetBytes(A.Digits[i]).CopyTo(Bytes, i * 4);
			BigInteger Result = new BigInteger(Bytes);
			return A.Sign ? -Result : Result;
		}

		internal static void LFromBigInteger(TLInt A, BigInteger Value)
		{
			A.Sign = Value.Sign < 0;
			byte[] Bytes = BigInteger.Abs(Value).ToByteArray();
			int Limbs = Math.Max(1, (Bytes.Length + 3) / 4);
			uint[] Digits = new uint[Limbs];
			for (int i = 0; i < Bytes.Length; i++)
				Digits[i / 4] |= (uint)Bytes[i] << (8 * (i % 4));
			while (Limbs > 1 && Digits[Limbs - 1] == 0)
				Limbs--;
			A.Digits = Digits;
			A.Length = Limbs;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
