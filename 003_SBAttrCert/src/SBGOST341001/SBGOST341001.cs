using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBECCommon;

namespace SBGOST341001
{
	/// <summary>
	/// GOST R 34.10-2001 on a prime-field curve given by its parameters (big-endian bytes):
	/// key generation, signing and verification. A signature is s followed by r, each as long as
	/// the order N (RFC 4491). Too small buffers (or sizes) only get the sizes set.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		private static BigInteger RandomScalar(BigInteger Q)
		{
			// As many random bytes as Q has, reduced modulo Q. Zero is drawn again, so the scalar
			// lies in [1, Q-1].
			int Len = (int)((SBECMath.__Global.BitLength(Q) + 7) / 8);
			byte[] Buf = new byte[Len];
			while (true)
			{
				SBRandom.__Global.SBRndGenerate(Buf, 0, Len);
				BigInteger K = SBECCommon.__Global.ToInt(Buf) % Q;
				if (!K.IsZero)
					return K;
			}
		}

		public static bool Generate(byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, byte[] P, int Field, ref byte[] D, ref int DSize, ref byte[] QX, ref int QXSize, ref byte[] QY, ref int QYSize)
		{
			TElECDomainParameters Dom = SBECCommon.__Global.Domain(A, B, X, Y, N, P, TElECDomainParameters.SB_EC_FLD_TYPE_FP);
			int DLen = (Dom.GetSubgroupBits() + 7) / 8, QLen = (Dom.GetFieldBits() + 7) / 8;
			// A zero length means the domain has no usable order or field size.
			if (DLen == 0 || QLen == 0)
				return false;
			// If any buffer is too small, all three sizes are reported and nothing is written.
			if (!SBECCommon.__Global.Fits(D, DSize, DLen) || !SBECCommon.__Global.Fits(QX, QXSize, QLen) || !SBECCommon.__Global.Fits(QY, QYSize, QLen))
			{
				DSize = DLen; QXSize = QLen; QYSize = QLen;
				return false;
			}
			// Private key d in [1, N-1]; the public key is d times the base point.
			BigInteger K = RandomScalar(SBECCommon.__Global.ToInt(N)), RX, RY;
			if (!SBECCommon.__Global.Multiply(Dom, SBECCommon.__Global.ToInt(X), SBECCommon.__Global.ToInt(Y), K, out RX, out RY))
				return false;
			Array.Copy(SBECCommon.__Global.FromInt(K, DLen), D, DLen);
			Array.Copy(SBECCommon.__Global.FromInt(RX, QLen), QX, QLen);
			Array.Copy(SBECCommon.__Global.FromInt(RY, QLen), QY, QLen);
			DSize = DLen; QXSize = QLen; QYSize = QLen;
			return true;
		}

		// e = the digest (big-endian) mod q, 1 when that is 0.
		private static BigInteger DigestToE(byte[] Digest, BigInteger Q)
		{
			BigInteger E = SBECCommon.__Global.ToInt(Digest) % Q;
			// e = 0 is replaced by 1 because verification needs e^-1 modulo q.
			return E.IsZero ? BigInteger.One : E;
		}

		/// <summary>
		/// Signs Digest with the private key D: s || r.
		/// </summary>
		public static bool Sign(byte[] Digest, byte[] D, byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, byte[] P, ref byte[] Signature, ref int SigSize)
		{
			TElECDomainParameters Dom = SBECCommon.__Global.Domain(A, B, X, Y, N, P, TElECDomainParameters.SB_EC_FLD_TYPE_FP);
			BigInteger Q = SBECCommon.__Global.ToInt(N), Priv = SBECCommon.__Global.ToInt(D);
			int Len = (Dom.GetSubgroupBits() + 7) / 8;
			// The private key must lie in [1, Q-1].
			if (Len == 0 || Priv.IsZero || Priv >= Q)
				return false;
			if (!SBECCommon.__Global.Fits(Signature, SigSize, 2 * Len))
			{
				SigSize = 2 * Len;
				return false;
			}
			BigInteger E = DigestToE(Digest, Q);
			// A new k is drawn whenever k*G is infinity, r = 0 or s = 0.
			while (true)
			{
				BigInteger K = RandomScalar(Q), CX, CY;
				if (!SBECCommon.__Global.Multiply(Dom, SBECCommon.__Global.ToInt(X), SBECCommon.__Global.ToInt(Y), K, out CX, out CY))
					continue;
				BigInteger R = CX % Q;
				if (R.IsZero)
					continue;
				// s = r*d + k*e mod q.
				BigInteger S = (R * Priv + K * E) % Q;
				if (S.IsZero)
					continue;
				// s goes in the first Len bytes and r in the next Len bytes.
				Array.Copy(SBECCommon.__Global.FromInt(S, Len), 0, Signature, 0, Len);
				Array.Copy(SBECCommon.__Global.FromInt(R, Len), 0, Signature, Len, Len);
				SigSize = 2 * Len;
				return true;
			}
		}

		/// <summary>
		/// True when Signature (s || r) signs Digest under the public key (QX, QY).
		/// </summary>
		public static bool Verify(byte[] Digest, byte[] QX, byte[] QY, byte[] Signature, byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, byte[] P)
		{
			TElECDomainParameters Dom = SBECCommon.__Global.Domain(A, B, X, Y, N, P, TElECDomainParameters.SB_EC_FLD_TYPE_FP);
			BigInteger Q = SBECCommon.__Global.ToInt(N);
			int Len = (Dom.GetSubgroupBits() + 7) / 8;
			// Only a signature of exactly 2*Len bytes is accepted; no other length.
			if (Signature == null || Signature.Length != 2 * Len || Q.IsZero)
				return false;
			BigInteger S = SBECCommon.__Global.ToInt(SBUtils.__Global.CloneArray(Signature, 0, Len));
			BigInteger R = SBECCommon.__Global.ToInt(SBUtils.__Global.CloneArray(Signature, Len, Len));
			// r and s must both lie in [1, q-1].
			if (R.IsZero || S.IsZero || R >= Q || S >= Q)
				return false;
			BigInteger Qx = SBECCommon.__Global.ToInt(QX), Qy = SBECCommon.__Global.ToInt(QY);
			if (!SBECCommon.__Global.IsOnCurve(Dom, Qx, Qy))
				return false;
			// v = e^(q-2) mod q, which is e^-1 when q is prime.
			BigInteger V = BigInteger.ModPow(DigestToE(Digest, Q), Q - 2, Q);
			// z2 = -r*v mod q; Q - R stays positive because R < Q.
			BigInteger Z1 = S * V % Q, Z2 = (Q - R) * V % Q;
			BigInteger X1, Y1, X2, Y2, CX, CY;
			// C = z1*G + z2*Q; an infinite product enters Add as a missing point.
			bool H1 = SBECCommon.__Global.Multiply(Dom, SBECCommon.__Global.ToInt(X), SBECCommon.__Global.ToInt(Y), Z1, out X1, out Y1);
			bool H2 = SBECCommon.__Global.Multiply(Dom, Qx, Qy, Z2, out X2, out Y2);
			if (!SBECCommon.__Global.Add(Dom, H1, X1, Y1, H2, X2, Y2, out CX, out CY))
				return false;
			// Valid when x(C) mod q equals r.
			return CX % Q == R;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
