using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace SBPoly1305
{
	/// <summary>
	/// How ChaCha20-Poly1305 lays out the authenticated data: pmDefault pads AAD and ciphertext to
	/// 16 bytes and appends both lengths (RFC 8439, 2.8), pmRaw takes AAD then ciphertext as they
	/// are, pmRFC8439 puts each length after its part without padding.
	/// </summary>
	public enum TSBPoly1305Mode
	{
		pmDefault,
		pmRaw,
		pmRFC8439
	}

	/// <summary>
	/// The Poly1305 one-time authenticator (RFC 8439, 2.5), on BigInteger.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// The 16-byte tag of Msg under the 32-byte one-time Key (r, clamped, then s).
		/// </summary>
		public static byte[] GeneratePoly1305(byte[] Key, byte[] Msg)
		{
			if (((Key != null) ? Key.Length : 0) != 32)
				throw new SBUtils.ESecureBlackboxError("Wrong Poly1305 key size");
			byte[] RBytes = new byte[17];
			Array.Copy(Key, 0, RBytes, 0, 16);
			RBytes[3] &= 15; RBytes[7] &= 15; RBytes[11] &= 15; RBytes[15] &= 15;
			RBytes[4] &= 252; RBytes[8] &= 252; RBytes[12] &= 252;
			byte[] SBytes = new byte[17];
			Array.Copy(Key, 16, SBytes, 0, 16);
			BigInteger R = new BigInteger(RBytes);
			BigInteger S = new BigInteger(SBytes);
			BigInteger P = (BigInteger.One << 130) - 5;
			BigInteger Acc = BigInteger.Zero;
			int Len = (Msg != null) ? Msg.Length : 0;
			for (int i = 0; i < Len; i += 16)
			{
				int n = Math.Min(16, Len - i);
				byte[] Block = new byte[n + 2];
				Array.Copy(Msg, i, Block, 0, n);
				Block[n] = 1;
				Acc = ((Acc + new BigInteger(Block)) * R) % P;
			}
			Acc = Acc + S;
			byte[] AccBytes = Acc.ToByteArray();
			byte[] Result = new byte[16];
			Array.Copy(AccBytes, 0, Result, 0, Math.Min(16, AccBytes.Length));
			return Result;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
