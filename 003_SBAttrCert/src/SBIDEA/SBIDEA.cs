using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBIDEA
{
	/// <summary>
	/// The IDEA block cipher (64-bit block, 128-bit key, 8.5 rounds). A block is four 16-bit
	/// big-endian words; the 52 subkeys are expanded once per key.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Whether the extended provider offers IDEA.
		/// </summary>
		public static bool IdeaEnabled = true;

		/// <summary>
		/// The 52 encryption subkeys of a 16-byte key.
		/// </summary>
		public static ushort[] ExpandKeyForEncryption(byte[] Key)
		{
			if (Key == null || Key.Length != 16)
				throw new ESecureBlackboxError("Invalid IDEA key size");
			ushort[] Z = new ushort[52];
			for (int i = 0; i < 8; i++)
				Z[i] = (ushort)((Key[2 * i] << 8) | Key[2 * i + 1]);
			for (int i = 8; i < 52; i++)
			{
				// Each group of eight is the previous 128 bits rotated left by 25.
				int b = (i / 8) * 8 - 8;
				int j = i % 8;
				Z[i] = (ushort)((Z[b + (j + 1) % 8] << 9) | (Z[b + (j + 2) % 8] >> 7));
			}
			return Z;
		}

		/// <summary>
		/// The decryption subkeys: the encryption ones in reverse order, inverted.
		/// </summary>
		public static ushort[] ExpandKeyForDecryption(ushort[] EncKey)
		{
			ushort[] D = new ushort[52];
			for (int r = 0; r < 9; r++)
			{
				int e = 48 - 6 * r;
				D[6 * r] = MulInv(EncKey[e]);
				D[6 * r + 1] = (ushort)(-EncKey[e + ((r == 0 || r == 8) ? 1 : 2)]);
				D[6 * r + 2] = (ushort)(-EncKey[e + ((r == 0 || r == 8) ? 2 : 1)]);
				D[6 * r + 3] = MulInv(EncKey[e + 3]);
				if (r < 8)
				{
					D[6 * r + 4] = EncKey[e - 2];
					D[6 * r + 5] = EncKey[e - 1];
				}
			}
			return D;
		}

		private static ushort Mul(ushort A, ushort B)
		{
			long X = (A == 0) ? 0x10000 : A;
			long Y = (B == 0) ? 0x10000 : B;
			return (ushort)((X * Y) % 0x10001);
		}

		private static ushort MulInv(ushort A)
		{
			if (A <= 1)
				return A;
			// 0x10001 is prime, so A^(p-2) is the inverse.
			long R = 1, B = A, E = 0x10001 - 2;
			while (E > 0)
			{
				if ((E & 1) != 0)
					R = R * B % 0x10001;
				B = B * B % 0x10001;
				E >>= 1;
			}
			return (ushort)R;
		}

		/// <summary>
		/// Runs one block through the cipher with the given subkeys (encryption or decryption
		/// ones). B0 holds words 1 and 2, B1 words 3 and 4, high word first.
		/// </summary>
		public static void Process(ref uint B0, ref uint B1, ushort[] Key)
		{
			ushort X1 = (ushort)(B0 >> 16), X2 = (ushort)B0, X3 = (ushort)(B1 >> 16), X4 = (ushort)B1;
			for (int r = 0; r < 8; r++)
			{
				int k = 6 * r;
				X1 = Mul(X1, Key[k]);
				X2 = (ushort)(X2 + Key[k + 1]);
				X3 = (ushort)(X3 + Key[k + 2]);
				X4 = Mul(X4, Key[k + 3]);
				ushort T0 = Mul((ushort)(X1 ^ X3), Key[k + 4]);
				ushort T1 = Mul((ushort)(T0 + (X2 ^ X4)), Key[k + 5]);
				T0 = (ushort)(T0 + T1);
				X1 ^= T1;
				X4 ^= T0;
				ushort T = (ushort)(X2 ^ T0);
				X2 = (ushort)(X3 ^ T1);
				X3 = T;
			}
			ushort Y1 = Mul(X1, Key[48]);
			ushort Y2 = (ushort)(X3 + Key[49]);
			ushort Y3 = (ushort)(X2 + Key[50]);
			ushort Y4 = Mul(X4, Key[51]);
			B0 = ((uint)Y1 << 16) | Y2;
			B1 = ((uint)Y3 << 16) | Y4;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
