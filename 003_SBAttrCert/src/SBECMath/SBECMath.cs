using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBMath;

namespace SBECMath
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElECError : ESecureBlackboxError
	{
		public EElECError(string AMessage) : base(AMessage)
		{
		}
	}

	/// <summary>
	/// Elliptic curve point arithmetic on BigInteger: curves y^2 = x^3 + ax + b over a prime
	/// field, and y^2 + xy = x^3 + ax^2 + b over GF(2^m) in polynomial basis (the field
	/// polynomial given as its bits). The point at infinity is null.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		#region Prime field

		internal static BigInteger ModP(BigInteger V, BigInteger P)
		{
			// C# % keeps the sign of the dividend, so a negative V leaves a remainder in (-P, 0);
			// adding P brings it into [0, P). Example: -3 mod 7 gives -3, returned as 4.
			V %= P;
			return (V.Sign < 0) ? V + P : V;
		}

		internal static BigInteger InvP(BigInteger V, BigInteger P)
		{
			// Fermat inverse V^(P-2) mod P, valid only for prime P. A V divisible by P yields 0,
			// not an error.
			return BigInteger.ModPow(ModP(V, P), P - 2, P);
		}

		// Jacobian coordinates (X, Y, Z) stand for (X/Z^2, Y/Z^3); Z = 0 is infinity.
		private static void FpDouble(ref BigInteger X, ref BigInteger Y, ref BigInteger Z, BigInteger A, BigInteger P)
		{
			// Infinity stays infinity; a point with y = 0 is its own negative, so its double is
			// infinity.
			if (Z.IsZero || Y.IsZero)
			{
				Z = BigInteger.Zero;
				return;
			}
			BigInteger YY = Y * Y % P;
			BigInteger S = 4 * X * YY % P;
			BigInteger ZZ = Z * Z % P;
			// M = 3X^2 + A*Z^4, the tangent slope scaled to Jacobian form.
			BigInteger M = (3 * X * X + A * ZZ % P * ZZ) % P;
			BigInteger X3 = ModP(M * M - 2 * S, P);
			BigInteger Y3 = ModP(M * (S - X3) - 8 * YY % P * YY, P);
			BigInteger Z3 = 2 * Y * Z % P;
			X = X3; Y = Y3; Z = Z3;
		}

		// Adds the affine point (X2, Y2) to the Jacobian point (X, Y, Z).
		private static void FpAddAffine(ref BigInteger X, ref BigInteger Y, ref BigInteger Z, BigInteger X2, BigInteger Y2, BigInteger A, BigInteger P)
		{
			// Infinity plus the affine point is that point, lifted with Z = 1. The affine point
			// itself is never infinity; callers handle that.
			if (Z.IsZero)
			{
				X = X2; Y = Y2; Z = BigInteger.One;
				return;
			}
			BigInteger ZZ = Z * Z % P;
			BigInteger U2 = X2 * ZZ % P;
			BigInteger S2 = Y2 * ZZ % P * Z % P;
			BigInteger H = ModP(U2 - X, P);
			BigInteger R = ModP(S2 - Y, P);
			// Equal x: the same point must be doubled (the chord formula divides by zero),
			// otherwise the points are negatives and sum to infinity.
			if (H.IsZero)
			{
				if (R.IsZero)
					FpDouble(ref X, ref Y, ref Z, A, P);
				else
					Z = BigInteger.Zero;
				return;
			}
			BigInteger HH = H * H % P;
			BigInteger HHH = HH * H % P;
			BigInteger V = X * HH % P;
			BigInteger X3 = ModP(R * R - HHH - 2 * V, P);
			BigInteger Y3 = ModP(R * (V - X3) - Y * HHH, P);
			BigInteger Z3 = Z * H % P;
			X = X3; Y = Y3; Z = Z3;
		}

		/// <summary>
		/// K times the affine point (X, Y); false for the point at infinity.
		/// </summary>
		internal static bool FpMultiply(BigInteger X, BigInteger Y, BigInteger K, BigInteger A, BigInteger P, out BigInteger RX, out BigInteger RY)
		{
			BigInteger JX = BigInteger.Zero, JY = BigInteger.Zero, JZ = BigInteger.Zero;
			// Reduced once so doubling starts from a coefficient in [0, P).
			A = ModP(A, P);
			// Left-to-right double-and-add from infinity (Z = 0). K = 5 (101b): P, 2P, 4P, then
			// 5P. K <= 0 runs no step and returns false.
			for (int i = (int)BitLength(K) - 1; i >= 0; i--)
			{
				FpDouble(ref JX, ref JY, ref JZ, A, P);
				if (!(K >> i).IsEven)
					FpAddAffine(ref JX, ref JY, ref JZ, X, Y, A, P);
			}
			RX = RY = BigInteger.Zero;
			if (JZ.IsZero)
				return false;
			// Back to affine: x = X/Z^2, y = Y/Z^3.
			BigInteger ZI = InvP(JZ, P);
			BigInteger ZI2 = ZI * ZI % P;
			RX = JX * ZI2 % P;
			RY = JY * ZI2 % P * ZI % P;
			return true;
		}

		/// <summary>
		/// The sum of two affine points; false for the point at infinity. A missing point (null
		/// flag false) counts as infinity.
		/// </summary>
		internal static bool FpAdd(bool Has1, BigInteger X1, BigInteger Y1, bool Has2, BigInteger X2, BigInteger Y2, BigInteger A, BigInteger P, out BigInteger RX, out BigInteger RY)
		{
			RX = RY = BigInteger.Zero;
			// Both points missing gives false; one missing returns the other unchanged.
			if (!Has1) { RX = X2; RY = Y2; return Has2; }
			if (!Has2) { RX = X1; RY = Y1; return true; }
			BigInteger JX = X1, JY = Y1, JZ = BigInteger.One;
			FpAddAffine(ref JX, ref JY, ref JZ, X2, Y2, ModP(A, P), P);
			if (JZ.IsZero)
				return false;
			BigInteger ZI = InvP(JZ, P);
			BigInteger ZI2 = ZI * ZI % P;
			RX = JX * ZI2 % P;
			RY = JY * ZI2 % P * ZI % P;
			return true;
		}

		#endregion

		#region Binary field

		internal static long BitLength(BigInteger V)
		{
			// Zero and negative values count as 0 bits.
			if (V.Sign <= 0)
				return 0;
			byte[] B = V.ToByteArray();
			int Top = B.Length - 1;
			// ToByteArray is little-endian and adds a 0x00 sign byte when the top bit is set.
			// Example: 255 is FF 00, so Top = 0, Bits = 8.
			while (Top > 0 && B[Top] == 0)
				Top--;
			int Bits = 0;
			for (int b = B[Top]; b != 0; b >>= 1)
				Bits++;
			return Top * 8L + Bits;
		}

		internal static BigInteger F2mReduce(BigInteger V, BigInteger Poly, int M)
		{
			long L;
			// Poly has bit length M + 1. Each step shifts Poly so its top bit lines up with V's
			// top bit and clears it, until V has degree below M.
			while ((L = BitLength(V)) > M)
				V ^= Poly << (int)(L - 1 - M);
			return V;
		}

		internal static BigInteger F2mMul(BigInteger A, BigInteger B, BigInteger Poly, int M)
		{
			BigInteger R = BigInteger.Zero;
			long L = BitLength(B);
			// Carry-less product: shifts of A are XORed, never added, so the result can reach 2M -
			// 1 bits before reduction.
			for (long i = 0; i < L; i++)
				if (!((B >> (int)i).IsEven))
					R ^= A << (int)i;
			return F2mReduce(R, Poly, M);
		}

		internal static BigInteger F2mInv(BigInteger A, BigInteger Poly, int M)
		{
			// Extended Euclid over GF(2)[x].
			BigInteger U = A, V = Poly, G1 = BigInteger.One, G2 = BigInteger.Zero;
			// Invariant: G1*A = U and G2*A = V modulo Poly; when U reaches 1, G1 is the inverse. U
			// reaching 0 means A has no inverse, which includes A = 0.
			while (!U.IsOne)
			{
				if (U.IsZero)
					throw new EElECError("Division by zero");
				long J = BitLength(U) - BitLength(V);
				// U must be the longer polynomial so the shifted V clears its top bit; swap when
				// it is not.
				if (J < 0)
				{
					BigInteger T = U; U = V; V = T;
					T = G1; G1 = G2; G2 = T;
					J = -J;
				}
				U ^= V << (int)J;
				G1 ^= G2 << (int)J;
			}
			return F2mReduce(G1, Poly, M);
		}

		// Lopez-Dahab coordinates (X, Y, Z) stand for (X/Z, Y/Z^2); Z = 0 is infinity.
		private static void F2mDouble(ref BigInteger X, ref BigInteger Y, ref BigInteger Z, BigInteger A, BigInteger B, BigInteger Poly, int M)
		{
			// On this curve the negative of (x, y) is (x, x + y), so a point with x = 0 is its own
			// negative and doubles to infinity.
			if (Z.IsZero || X.IsZero)
			{
				Z = BigInteger.Zero;
				return;
			}
			BigInteger Z1s = F2mMul(Z, Z, Poly, M);
			BigInteger X1s = F2mMul(X, X, Poly, M);
			BigInteger BZ4 = F2mMul(B, F2mMul(Z1s, Z1s, Poly, M), Poly, M);
			BigInteger Z3 = F2mMul(X1s, Z1s, Poly, M);
			BigInteger X3 = F2mMul(X1s, X1s, Poly, M) ^ BZ4;
			BigInteger Y3 = F2mMul(BZ4, Z3, Poly, M) ^ F2mMul(X3, F2mMul(A, Z3, Poly, M) ^ F2mMul(Y, Y, Poly, M) ^ BZ4, Poly, M);
			X = X3; Y = Y3; Z = Z3;
		}

		private static void F2mAddAffine(ref BigInteger X, ref BigInteger Y, ref BigInteger Z, BigInteger X2, BigInteger Y2, BigInteger A, BigInteger B, BigInteger Poly, int M)
		{
			if (Z.IsZero)
			{
				X = X2; Y = Y2; Z = BigInteger.One;
				return;
			}
			BigInteger Z1s = F2mMul(Z, Z, Poly, M);
			BigInteger AA = Y ^ F2mMul(Y2, Z1s, Poly, M);
			BigInteger BB = X ^ F2mMul(X2, Z, Poly, M);
			// Equal x: equal y as well means the same point, doubled from the affine copy with Z =
			// 1; otherwise the points are negatives and give infinity.
			if (BB.IsZero)
			{
				if (AA.IsZero)
				{
					X = X2; Y = Y2; Z = BigInteger.One;
					F2mDouble(ref X, ref Y, ref Z, A, B, Poly, M);
				}
				else
					Z = BigInteger.Zero;
				return;
			}
			BigInteger C = F2mMul(Z, BB, Poly, M);
			BigInteger D = F2mMul(F2mMul(BB, BB, Poly, M), C ^ F2mMul(A, Z1s, Poly, M), Poly, M);
			BigInteger Z3 = F2mMul(C, C, Poly, M);
			BigInteger E = F2mMul(AA, C, Poly, M);
			BigInteger X3 = F2mMul(AA, AA, Poly, M) ^ D ^ E;
			BigInteger F = X3 ^ F2mMul(X2, Z3, Poly, M);
			BigInteger G = F2mMul(X2 ^ Y2, F2mMul(Z3, Z3, Poly, M), Poly, M);
			BigInteger Y3 = F2mMul(E ^ Z3, F, Poly, M) ^ G;
			X = X3; Y = Y3; Z = Z3;
		}

		internal static bool F2mMultiply(BigInteger X, BigInteger Y, BigInteger K, BigInteger A, BigInteger B, BigInteger Poly, out BigInteger RX, out BigInteger RY)
		{
			// M is the degree of the field polynomial: a Poly of bit length 164 gives M = 163.
			int M = (int)BitLength(Poly) - 1;
			BigInteger JX = BigInteger.Zero, JY = BigInteger.Zero, JZ = BigInteger.Zero;
			for (int i = (int)BitLength(K) - 1; i >= 0; i--)
			{
				F2mDouble(ref JX, ref JY, ref JZ, A, B, Poly, M);
				if (!(K >> i).IsEven)
					F2mAddAffine(ref JX, ref JY, ref JZ, X, Y, A, B, Poly, M);
			}
			RX = RY = BigInteger.Zero;
			if (JZ.IsZero)
				return false;
			// Back to affine: x = X/Z, y = Y/Z^2.
			BigInteger ZI = F2mInv(JZ, Poly, M);
			RX = F2mMul(JX, ZI, Poly, M);
			RY = F2mMul(JY, F2mMul(ZI, ZI, Poly, M), Poly, M);
			return true;
		}

		internal static bool F2mAdd(bool Has1, BigInteger X1, BigInteger Y1, bool Has2, BigInteger X2, BigInteger Y2, BigInteger A, BigInteger B, BigInteger Poly, out BigInteger RX, out BigInteger RY)
		{
			RX = RY = BigInteger.Zero;
			// Both points missing gives false; one missing returns the other unchanged.
			if (!Has1) { RX = X2; RY = Y2; return Has2; }
			if (!Has2) { RX = X1; RY = Y1; return true; }
			int M = (int)BitLength(Poly) - 1;
			BigInteger JX = X1, JY = Y1, JZ = BigInteger.One;
			F2mAddAffine(ref JX, ref JY, ref JZ, X2, Y2, A, B, Poly, M);
			if (JZ.IsZero)
				return false;
			BigInteger ZI = F2mInv(JZ, Poly, M);
			RX = F2mMul(JX, ZI, Poly, M);
			RY = F2mMul(JY, F2mMul(ZI, ZI, Poly, M), Poly, M);
			return true;
		}

		#endregion

		/// <summary>
		/// (Xq, Yq) = D * (X, Y) on the prime-field curve with coefficient A modulo P. Field names
		/// the field for special reductions; the generic arithmetic serves all of them.
		/// </summary>
		public static void ECPFpExpJA(TLInt X, TLInt Y, TLInt P, TLInt A, TLInt D, ref TLInt Xq, ref TLInt Yq, int Field)
		{
			BigInteger RX, RY;
			// An infinite result is an error here, never a returned value.
			if (!FpMultiply(SBMath.__Global.LToBigInteger(X), SBMath.__Global.LToBigInteger(Y), SBMath.__Global.LToBigInteger(D), SBMath.__Global.LToBigInteger(A), SBMath.__Global.LToBigInteger(P), out RX, out RY))
				throw new EElECError("The result is the point at infinity");
			// Null outputs are created; existing ones are overwritten in place.
			if (Xq == null) SBMath.__Global.LCreate(out Xq);
			if (Yq == null) SBMath.__Global.LCreate(out Yq);
			SBMath.__Global.LFromBigInteger(Xq, RX);
			SBMath.__Global.LFromBigInteger(Yq, RY);
		}

		/// <summary>
		/// (Xq, Yq) = D * (X, Y) on the binary curve with coefficients A, B and field polynomial P.
		/// </summary>
		public static void ECPF2mPExpLDA(TLInt X, TLInt Y, TLInt A, TLInt B, TLInt P, TLInt D, ref TLInt Xq, ref TLInt Yq, int Field)
		{
			BigInteger RX, RY;
			if (!F2mMultiply(SBMath.__Global.LToBigInteger(X), SBMath.__Global.LToBigInteger(Y), SBMath.__Global.LToBigInteger(D), SBMath.__Global.LToBigInteger(A), SBMath.__Global.LToBigInteger(B), SBMath.__Global.LToBigInteger(P), out RX, out RY))
				throw new EElECError("The result is the point at infinity");
			if (Xq == null) SBMath.__Global.LCreate(out Xq);
			if (Yq == null) SBMath.__Global.LCreate(out Yq);
			SBMath.__Global.LFromBigInteger(Xq, RX);
			SBMath.__Global.LFromBigInteger(Yq, RY);
		}
	}
}
