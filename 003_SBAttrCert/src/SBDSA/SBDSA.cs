using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBDSA
{
	/// <summary>
	/// DSA-style signatures as DER: SEQUENCE { INTEGER r, INTEGER s }.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Writes the DER signature of R and S (big-endian) into Sig; a too small Sig (or Size)
		/// only gets Size set. True when written.
		/// </summary>
		public static bool EncodeSignature(byte[] R, byte[] S, ref byte[] Sig, ref int Size)
		{
			byte[] Body = SBUtils.__Global.SBConcatArrays(SBASN1.__Global.WriteInteger(R), SBASN1.__Global.WriteInteger(S));
			byte[] All = SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_SEQUENCE, Body);
			if (Sig == null || Size < All.Length || Sig.Length < All.Length)
			{
				Size = All.Length;
				return false;
			}
			Array.Copy(All, Sig, All.Length);
			Size = All.Length;
			return true;
		}

		private static bool ReadTLV(byte[] Buf, ref int Pos, byte Tag, out int Start, out int Len)
		{
			Start = Len = 0;
			if (Pos + 2 > Buf.Length || Buf[Pos] != Tag)
				return false;
			int L = Buf[Pos + 1];
			Pos += 2;
			if (L >= 0x80)
			{
				int N = L & 0x7F;
				if (N == 0 || N > 2 || Pos + N > Buf.Length)
					return false;
				L = 0;
				for (int i = 0; i < N; i++)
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
		/// Reads R and S (big-endian, without sign bytes) from a DER signature; too small R/S (or
		/// sizes) only get the sizes set. True when both were written.
		/// </summary>
		public static bool DecodeSignature(byte[] Sig, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			if (Sig == null)
				return false;
			int Pos = 0, SeqStart, SeqLen, RStart, RLen, SStart, SLen;
			if (!ReadTLV(Sig, ref Pos, SBASN1.__Global.SB_ASN1_SEQUENCE, out SeqStart, out SeqLen) || Pos != Sig.Length)
				return false;
			Pos = SeqStart;
			if (!ReadTLV(Sig, ref Pos, SBASN1.__Global.SB_ASN1_INTEGER, out RStart, out RLen) || !ReadTLV(Sig, ref Pos, SBASN1.__Global.SB_ASN1_INTEGER, out SStart, out SLen) || Pos != SeqStart + SeqLen)
				return false;
			while (RLen > 1 && Sig[RStart] == 0) { RStart++; RLen--; }
			while (SLen > 1 && Sig[SStart] == 0) { SStart++; SLen--; }
			if (R == null || S == null || RSize < RLen || SSize < SLen || R.Length < RLen || S.Length < SLen)
			{
				RSize = RLen;
				SSize = SLen;
				return false;
			}
			Array.Copy(Sig, RStart, R, 0, RLen);
			Array.Copy(Sig, SStart, S, 0, SLen);
			RSize = RLen;
			SSize = SLen;
			return true;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
