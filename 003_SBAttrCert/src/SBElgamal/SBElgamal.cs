using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBMath;

namespace SBElgamal
{
	/// <summary>
	/// ElGamal over the group P with generator G (private X, public Y = G^X mod P): encryption
	/// into a pair (A, B), signatures as a pair (R, S), and the pair's DER form
	/// (SEQUENCE of two INTEGERs). Too small buffers (or sizes) only get the sizes set.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		private static BigInteger RandomBelow(BigInteger Limit)
		{
			int Len = (int)((SBECMath.__Global.BitLength(Limit) + 7) / 8) + 8;
			byte[] Buf = new byte[Len];
			while (true)
			{
				SBRandom.__Global.SBRndGenerate(Buf, 0, Len);
				BigInteger K = SBECCommon.__Global.ToInt(Buf) % Limit;
				if (K > BigInteger.One)
					return K;
			}
		}

		private static void Set(ref TLInt V, BigInteger Value)
		{
			if (V == null)
				SBMath.__Global.LCreate(out V);
			SBMath.__Global.LFromBigInteger(V, Value);
		}

		/// <summary>
		/// Encrypts the number Src (below P) for the public key Y: A = G^k, B = Y^k * Src mod P.
		/// </summary>
		public static void Encrypt(TLInt Src, TLInt P, TLInt G, TLInt Y, ref TLInt A, ref TLInt B)
		{
			BigInteger Pv = SBMath.__Global.LToBigInteger(P), M = SBMath.__Global.LToBigInteger(Src);
			if (Pv.IsZero || M >= Pv)
				throw new ESecureBlackboxError("Invalid ElGamal input");
			BigInteger K = RandomBelow(Pv - 1);
			Set(ref A, BigInteger.ModPow(SBMath.__Global.LToBigInteger(G), K, Pv));
			Set(ref B, BigInteger.ModPow(SBMath.__Global.LToBigInteger(Y), K, Pv) * M % Pv);
		}

		/// <summary>
		/// Dest = B / A^X mod P.
		/// </summary>
		public static void Decrypt(TLInt P, TLInt X, TLInt A, TLInt B, ref TLInt Dest)
		{
			BigInteger Pv = SBMath.__Global.LToBigInteger(P);
			BigInteger S = BigInteger.ModPow(SBMath.__Global.LToBigInteger(A), SBMath.__Global.LToBigInteger(X), Pv);
			Set(ref Dest, SBMath.__Global.LToBigInteger(B) * BigInteger.ModPow(S, Pv - 2, Pv) % Pv);
		}

		/// <summary>
		/// Signs the number Src: R = G^k mod P, S = (Src - X*R) / k mod (P - 1), k coprime to P - 1.
		/// </summary>
		public static void Sign(TLInt Src, TLInt P, TLInt G, TLInt X, ref TLInt R, ref TLInt S)
		{
			BigInteger Pv = SBMath.__Global.LToBigInteger(P), P1 = Pv - 1;
			BigInteger M = SBMath.__Global.LToBigInteger(Src) % P1, Xv = SBMath.__Global.LToBigInteger(X);
			while (true)
			{
				BigInteger K = RandomBelow(P1);
				if (BigInteger.GreatestCommonDivisor(K, P1) != BigInteger.One)
					continue;
				BigInteger Rv = BigInteger.ModPow(SBMath.__Global.LToBigInteger(G), K, Pv);
				BigInteger Sv = SBECMath.__Global.ModP((M - Xv * Rv) * ModInverse(K, P1), P1);
				if (Sv.IsZero)
					continue;
				Set(ref R, Rv);
				Set(ref S, Sv);
				return;
			}
		}

		/// <summary>
		/// True when G^Src = Y^R * R^S mod P, with 0 &lt; R &lt; P.
		/// </summary>
		public static bool Verify(TLInt Src, TLInt P, TLInt G, TLInt Y, TLInt R, TLInt S)
		{
			BigInteger Pv = SBMath.__Global.LToBigInteger(P), Rv = SBMath.__Global.LToBigInteger(R), Sv = SBMath.__Global.LToBigInteger(S);
			if (Rv.Sign <= 0 || Rv >= Pv || Sv.Sign <= 0 || Sv >= Pv - 1)
				return false;
			BigInteger Left = BigInteger.ModPow(SBMath.__Global.LToBigInteger(G), SBMath.__Global.LToBigInteger(Src) % (Pv - 1), Pv);
			BigInteger Right = BigInteger.ModPow(SBMath.__Global.LToBigInteger(Y), Rv, Pv) * BigInteger.ModPow(Rv, Sv, Pv) % Pv;
			return Left == Right;
		}

		private static BigInteger ModInverse(BigInteger A, BigInteger M)
		{
			BigInteger T = 0, NewT = 1, R = M, NewR = A % M;
			while (!NewR.IsZero)
			{
				BigInteger Q = R / NewR;
				BigInteger Tmp = T - Q * NewT; T = NewT; NewT = Tmp;
				Tmp = R - Q * NewR; R = NewR; NewR = Tmp;
			}
			return (T.Sign < 0) ? T + M : T;
		}

		/// <summary>
		/// The pair (A, B) as DER (SEQUENCE of two INTEGERs) into Blob.
		/// </summary>
		public static bool EncodeResult(byte[] A, byte[] B, ref byte[] Blob, ref int Size)
		{
			return SBDSA.__Global.EncodeSignature(A, B, ref Blob, ref Size);
		}

		/// <summary>
		/// Reads the pair (A, B) back from its DER form.
		/// </summary>
		public static bool DecodeResult(byte[] Blob, ref byte[] A, ref int ASize, ref byte[] B, ref int BSize)
		{
			return SBDSA.__Global.DecodeSignature(Blob, ref A, ref ASize, ref B, ref BSize);
		}
	}
}
