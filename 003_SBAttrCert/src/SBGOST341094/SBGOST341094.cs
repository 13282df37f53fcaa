using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBMath;

namespace SBGOST341094
{
	/// <summary>
	/// GOST R 34.10-94 signatures over the group given by P, Q and the generator A (y = a^x mod
	/// p). The digest is read big-endian; a signature is s followed by r, each as long as Q
	/// (RFC 4491).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGOSTSigner
	{
		private static BigInteger DigestToE(byte[] Digest, BigInteger Q)
		{
			BigInteger E = SBECCommon.__Global.ToInt(Digest) % Q;
			return E.IsZero ? BigInteger.One : E;
		}

		private static int QLength(BigInteger Q)
		{
			return (int)((SBECMath.__Global.BitLength(Q) + 7) / 8);
		}

		/// <summary>
		/// Signs Digest with the private key X.
		/// </summary>
		public static byte[] Sign(byte[] Digest, TLInt P, TLInt Q, TLInt A, TLInt X)
		{
			BigInteger Pv = SBMath.__Global.LToBigInteger(P), Qv = SBMath.__Global.LToBigInteger(Q);
			BigInteger Av = SBMath.__Global.LToBigInteger(A), Xv = SBMath.__Global.LToBigInteger(X);
			if (Qv.IsZero || Pv.IsZero)
				throw new ESecureBlackboxError("Invalid GOST R 34.10-94 parameters");
			BigInteger E = DigestToE(Digest, Qv);
			int Len = QLength(Qv);
			byte[] Buf = new byte[Len];
			while (true)
			{
				SBRandom.__Global.SBRndGenerate(Buf, 0, Len);
				BigInteger K = SBECCommon.__Global.ToInt(Buf) % Qv;
				if (K.IsZero)
					continue;
				BigInteger R = BigInteger.ModPow(Av, K, Pv) % Qv;
				if (R.IsZero)
					continue;
				BigInteger S = (Xv * R + K * E) % Qv;
				if (S.IsZero)
					continue;
				return SBUtils.__Global.SBConcatArrays(SBECCommon.__Global.FromInt(S, Len), SBECCommon.__Global.FromInt(R, Len));
			}
		}

		/// <summary>
		/// True when Signature (s || r) signs Digest under the public key Y.
		/// </summary>
		public static bool Verify(byte[] Digest, byte[] Signature, TLInt P, TLInt Q, TLInt A, TLInt Y)
		{
			BigInteger Pv = SBMath.__Global.LToBigInteger(P), Qv = SBMath.__Global.LToBigInteger(Q);
			BigInteger Av = SBMath.__Global.LToBigInteger(A), Yv = SBMath.__Global.LToBigInteger(Y);
			int Len = QLength(Qv);
			if (Qv.IsZero || Signature == null || Signature.Length != 2 * Len)
				return false;
			BigInteger S = SBECCommon.__Global.ToInt(SBUtils.__Global.CloneArray(Signature, 0, Len));
			BigInteger R = SBECCommon.__Global.ToInt(SBUtils.__Global.CloneArray(Signature, Len, Len));
			if (R.IsZero || S.IsZero || R >= Qv || S >= Qv)
				return false;
			BigInteger V = BigInteger.ModPow(DigestToE(Digest, Qv), Qv - 2, Qv);
			BigInteger Z1 = S * V % Qv, Z2 = (Qv - R) * V % Qv;
			BigInteger U = BigInteger.ModPow(Av, Z1, Pv) * BigInteger.ModPow(Yv, Z2, Pv) % Pv % Qv;
			return U == R;
		}
	}
}
