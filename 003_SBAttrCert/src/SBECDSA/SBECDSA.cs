using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBECCommon;

namespace SBECDSA
{
	/// <summary>
	/// EC key generation and ECDSA (FIPS 186-4 / SEC 1) over the curve given by its parameters
	/// (big-endian bytes; FieldType 24577 prime field, 24578 binary field). Outputs follow the
	/// library's two-pass rule: too small buffers (or sizes) only get the sizes set and the call
	/// returns false.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		// A uniformly random integer in [1, N - 1].
		private static BigInteger RandomScalar(BigInteger N)
		{
			int Len = (int)((SBECMath.__Global.BitLength(N) + 7) / 8);
			byte[] Buf = new byte[Len];
			while (true)
			{
				SBRandom.__Global.SBRndGenerate(Buf, 0, Len);
				BigInteger K = SBECCommon.__Global.ToInt(Buf) >> (int)(Len * 8 - SBECMath.__Global.BitLength(N));
				if (!K.IsZero && K < N)
					return K;
			}
		}

		/// <summary>
		/// A new key pair: D in [1, N-1] and Q = D * G.
		/// </summary>
		public static bool GenerateEx(byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, byte[] P, int FieldType, int Field, ref byte[] D, ref int DSize, ref byte[] QX, ref int QXSize, ref byte[] QY, ref int QYSize)
		{
			TElECDomainParameters Dom = SBECCommon.__Global.Domain(A, B, X, Y, N, P, FieldType);
			int DLen = (Dom.GetSubgroupBits() + 7) / 8, QLen = (Dom.GetFieldBits() + 7) / 8;
			if (DLen == 0 || QLen == 0)
				return false;
			if (!SBECCommon.__Global.Fits(D, DSize, DLen) || !SBECCommon.__Global.Fits(QX, QXSize, QLen) || !SBECCommon.__Global.Fits(QY, QYSize, QLen))
			{
				DSize = DLen; QXSize = QLen; QYSize = QLen;
				return false;
			}
			BigInteger K = RandomScalar(SBECCommon.__Global.ToInt(N)), RX, RY;
			if (!SBECCommon.__Global.Multiply(Dom, SBECCommon.__Global.ToInt(X), SBECCommon.__Global.ToInt(Y), K, out RX, out RY))
				return false;
			Array.Copy(SBECCommon.__Global.FromInt(K, DLen), D, DLen);
			Array.Copy(SBECCommon.__Global.FromInt(RX, QLen), QX, QLen);
			Array.Copy(SBECCommon.__Global.FromInt(RY, QLen), QY, QLen);
			DSize = DLen; QXSize = QLen; QYSize = QLen;
			return true;
		}

		/// <summary>
		/// Key generation by the platform, which this build has none of.
		/// </summary>
		public static bool ExternalGenerationSupported()
		{
			return false;
		}

		/// <summary>
		/// Platform key generation is not available here; the built-in generator does the work.
		/// </summary>
		public static bool ExternalGenerateEx(byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, byte[] P, int Curve, byte[] CurveOID, int FieldType, int Field, ref byte[] D, ref int DSize, ref byte[] QX, ref int QXSize, ref byte[] QY, ref int QYSize)
		{
			return GenerateEx(A, B, X, Y, N, P, FieldType, Field, ref D, ref DSize, ref QX, ref QXSize, ref QY, ref QYSize);
		}

		// The leftmost bits of the hash, as many as N has (SEC 1, 4.1.3 step 5).
		private static BigInteger HashToInt(byte[] Hash, BigInteger N)
		{
			BigInteger E = SBECCommon.__Global.ToInt(Hash);
			long Excess = (long)(Hash == null ? 0 : Hash.Length) * 8 - SBECMath.__Global.BitLength(N);
			return (Excess > 0) ? E >> (int)Excess : E;
		}

		/// <summary>
		/// Signs Hash with the private key D: R and S as big-endian numbers of N's length.
		/// Customized is taken for the callers' form; the signature numbers are the same for the
		/// plain and the encoded signature forms, which the caller builds.
		/// </summary>
		public static bool SignEx(byte[] Hash, byte[] D, byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, byte[] P, int FieldType, int Field, int Customized, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			TElECDomainParameters Dom = SBECCommon.__Global.Domain(A, B, X, Y, N, P, FieldType);
			BigInteger Order = SBECCommon.__Global.ToInt(N), Priv = SBECCommon.__Global.ToInt(D);
			int Len = (Dom.GetSubgroupBits() + 7) / 8;
			if (Len == 0 || Priv.IsZero || Priv >= Order)
				return false;
			if (!SBECCommon.__Global.Fits(R, RSize, Len) || !SBECCommon.__Global.Fits(S, SSize, Len))
			{
				RSize = Len; SSize = Len;
				return false;
			}
			BigInteger E = HashToInt(Hash, Order), GX = SBECCommon.__Global.ToInt(X), GY = SBECCommon.__Global.ToInt(Y);
			while (true)
			{
				BigInteger K = RandomScalar(Order), KX, KY;
				if (!SBECCommon.__Global.Multiply(Dom, GX, GY, K, out KX, out KY))
					continue;
				BigInteger Rv = KX % Order;
				if (Rv.IsZero)
					continue;
				BigInteger Sv = BigInteger.ModPow(K, Order - 2, Order) * ((E + Rv * Priv) % Order) % Order;
				if (Sv.IsZero)
					continue;
				Array.Copy(SBECCommon.__Global.FromInt(Rv, Len), R, Len);
				Array.Copy(SBECCommon.__Global.FromInt(Sv, Len), S, Len);
				RSize = Len; SSize = Len;
				return true;
			}
		}

		/// <summary>
		/// True when (R, S) is a signature of Hash by the public key (QX, QY).
		/// </summary>
		public static bool VerifyEx(byte[] Hash, byte[] QX, byte[] QY, byte[] R, byte[] S, byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, byte[] P, int FieldType, int Field, int Customized)
		{
			TElECDomainParameters Dom = SBECCommon.__Global.Domain(A, B, X, Y, N, P, FieldType);
			BigInteger Order = SBECCommon.__Global.ToInt(N), Rv = SBECCommon.__Global.ToInt(R), Sv = SBECCommon.__Global.ToInt(S);
			if (Order.IsZero || Rv.IsZero || Sv.IsZero || Rv >= Order || Sv >= Order)
				return false;
			BigInteger Qx = SBECCommon.__Global.ToInt(QX), Qy = SBECCommon.__Global.ToInt(QY);
			if (!SBECCommon.__Global.IsOnCurve(Dom, Qx, Qy))
				return false;
			BigInteger W = BigInteger.ModPow(Sv, Order - 2, Order);
			BigInteger U1 = HashToInt(Hash, Order) % Order * W % Order, U2 = Rv * W % Order;
			BigInteger X1, Y1, X2, Y2, RX, RY;
			bool H1 = SBECCommon.__Global.Multiply(Dom, SBECCommon.__Global.ToInt(X), SBECCommon.__Global.ToInt(Y), U1, out X1, out Y1);
			bool H2 = SBECCommon.__Global.Multiply(Dom, Qx, Qy, U2, out X2, out Y2);
			if (!SBECCommon.__Global.Add(Dom, H1, X1, Y1, H2, X2, Y2, out RX, out RY))
				return false;
			return RX % Order == Rv;
		}

		/// <summary>
		/// The ECPrivateKey structure of RFC 5915 (version 1, D, the named curve's OID, the
		/// uncompressed public point); false for an unknown curve.
		/// </summary>
		public static bool EncodePrivateKey(byte[] D, byte[] Qx, byte[] Qy, int Curve, ref byte[] OutBuffer, ref int OutSize)
		{
			SBECCommon.__Global.TNamedCurve C = SBECCommon.__Global.FindCurve(Curve);
			if (C == null || D == null || D.Length == 0)
				return false;
			byte[] Body = SBUtils.__Global.SBConcatArrays(new byte[] { 2, 1, 1 }, SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_OCTETSTRING, D), SBASN1.__Global.WritePrimitive(0xA0, SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_OBJECT, C.OID)));
			if (Qx != null && Qx.Length > 0 && Qy != null && Qy.Length > 0)
				Body = SBUtils.__Global.SBConcatArrays(Body, SBASN1.__Global.WritePrimitive(0xA1, SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_BIT_STRING, SBUtils.__Global.SBConcatArrays(0, 4, SBUtils.__Global.SBConcatArrays(Qx, Qy)))));
			byte[] All = SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_SEQUENCE, Body);
			if (!SBECCommon.__Global.Fits(OutBuffer, OutSize, All.Length))
			{
				OutSize = All.Length;
				return false;
			}
			Array.Copy(All, OutBuffer, All.Length);
			OutSize = All.Length;
			return true;
		}

		private static bool Read(byte[] Buf, ref int Pos, out byte Tag, out int Start, out int Len)
		{
			Tag = 0; Start = Len = 0;
			if (Pos + 2 > Buf.Length)
				return false;
			Tag = Buf[Pos];
			int L = Buf[Pos + 1];
			Pos += 2;
			if (L >= 0x80)
			{
				int Nb = L & 0x7F;
				if (Nb == 0 || Nb > 2 || Pos + Nb > Buf.Length)
					return false;
				L = 0;
				for (int i = 0; i < Nb; i++)
					L = (L << 8) | Buf[Pos++];
			}
			if (Pos + L > Buf.Length)
				return false;
			Start = Pos;
			Len = L;
			Pos += L;
			return true;
		}

		/// <summary>
		/// Reads an RFC 5915 ECPrivateKey: D, the public point (when present) and the named curve.
		/// </summary>
		public static bool DecodePrivateKey(byte[] Blob, ref byte[] D, ref int DSize, ref byte[] Qx, ref int QxSize, ref byte[] Qy, ref int QySize, ref int Curve)
		{
			if (Blob == null)
				return false;
			int Pos = 0, S, L;
			byte Tag;
			if (!Read(Blob, ref Pos, out Tag, out S, out L) || Tag != 0x30)
				return false;
			int End = S + L;
			Pos = S;
			if (!Read(Blob, ref Pos, out Tag, out S, out L) || Tag != 2 || L != 1 || Blob[S] != 1)
				return false;
			if (!Read(Blob, ref Pos, out Tag, out S, out L) || Tag != 4)
				return false;
			byte[] DV = SBUtils.__Global.CloneArray(Blob, S, L);
			byte[] QV = null;
			SBECCommon.__Global.TNamedCurve C = null;
			while (Pos < End)
			{
				if (!Read(Blob, ref Pos, out Tag, out S, out L))
					return false;
				int In = S, IS, IL;
				byte ITag;
				if (!Read(Blob, ref In, out ITag, out IS, out IL))
					return false;
				if (Tag == 0xA0 && ITag == 6)
					C = SBECCommon.__Global.FindCurve(SBUtils.__Global.CloneArray(Blob, IS, IL));
				else if (Tag == 0xA1 && ITag == 3 && IL > 2 && Blob[IS] == 0 && Blob[IS + 1] == 4)
					QV = SBUtils.__Global.CloneArray(Blob, IS + 2, IL - 2);
			}
			if (C == null)
				return false;
			int QLen = (QV == null) ? 0 : QV.Length / 2;
			if (!SBECCommon.__Global.Fits(D, DSize, DV.Length) || (QLen > 0 && (!SBECCommon.__Global.Fits(Qx, QxSize, QLen) || !SBECCommon.__Global.Fits(Qy, QySize, QLen))))
			{
				DSize = DV.Length; QxSize = QLen; QySize = QLen;
				return false;
			}
			Array.Copy(DV, D, DV.Length);
			if (QLen > 0)
			{
				Array.Copy(QV, 0, Qx, 0, QLen);
				Array.Copy(QV, QLen, Qy, 0, QLen);
			}
			DSize = DV.Length; QxSize = QLen; QySize = QLen;
			Curve = C.Id;
			return true;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
