using System;
using System.Runtime.InteropServices;

namespace SBRC4
{
	/// <summary>
	/// The RC4 state: the permutation S and the two indices. It moves on with every byte, so one
	/// context serves one stream.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public struct TRC4Context
	{
		public byte[] S;
		public int I;
		public int J;
	}

	/// <summary>
	/// RC4 stream cipher (the framework has none).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Key schedule: S is the identity permutation mixed by the key bytes.
		/// </summary>
		public static void Initialize(ref TRC4Context Context, byte[] Key)
		{
			if (Key == null || Key.Length == 0)
				throw new SBUtils.ESecureBlackboxError("Invalid RC4 key size");
			Context.S = new byte[256];
			for (int i = 0; i < 256; i++)
				Context.S[i] = (byte)i;
			int j = 0;
			for (int i = 0; i < 256; i++)
			{
				j = (j + Context.S[i] + Key[i % Key.Length]) & 0xFF;
				byte T = Context.S[i];
				Context.S[i] = Context.S[j];
				Context.S[j] = T;
			}
			Context.I = 0;
			Context.J = 0;
		}

		/// <summary>
		/// XORs Size bytes of InBuffer with the keystream into OutBuffer.
		/// </summary>
		public static bool Encrypt(ref TRC4Context Context, byte[] InBuffer, ref byte[] OutBuffer, uint Size)
		{
			for (uint k = 0; k < Size; k++)
			{
				Context.I = (Context.I + 1) & 0xFF;
				Context.J = (Context.J + Context.S[Context.I]) & 0xFF;
				byte T = Context.S[Context.I];
				Context.S[Context.I] = Context.S[Context.J];
				Context.S[Context.J] = T;
				OutBuffer[k] = (byte)(InBuffer[k] ^ Context.S[(Context.S[Context.I] + Context.S[Context.J]) & 0xFF]);
			}
			return true;
		}

		/// <summary>
		/// The same keystream XOR as Encrypt.
		/// </summary>
		public static bool Decrypt(ref TRC4Context Context, byte[] InBuffer, ref byte[] OutBuffer, uint Size)
		{
			return Encrypt(ref Context, InBuffer, ref OutBuffer, Size);
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
