using System;
using System.Numerics;

namespace SBCryptoProvBuiltInHash
{
	/// <summary>
	/// The GOST R 34.11-94 digest (RFC 5831) over GOST 28147-89 with the S-boxes of its parameter
	/// set (CryptoPro by default, or the test set). Values are 256-bit numbers read little-endian
	/// from the bytes, as the digest is written.
	/// </summary>
	internal class TElGOSTR341194Hash
	{
		// The S-boxes in the layout TElGOST.MakeSubstBlock reads.
		internal const string CryptoProSBoxes = "A57477D14FFA66E354C7424A60ECB41982909D751D4FC90B3B122F547908A0AFD13E1A38C7B181C6E65605870325EBFE9C6DF86D2EABDE20BA893C92F8D353BC";
		internal const string TestSBoxes = "4E5764D1AB8DCBBF941A7A4D2CD11010D6A057358D38F2F70F49D15AEA2F8D9462EE4309B3F4A6A218C698E3C17CE57E706B0966F7023C8B5595BF2839B32ECC";

		/// <summary>
		/// Masks keep each value inside one 64-bit word or inside the 256-bit state after shifts
		/// and sums.
		/// </summary>
		private static readonly BigInteger Mask64 = (BigInteger.One << 64) - 1;
		private static readonly BigInteger Mask256 = (BigInteger.One << 256) - 1;
		private static readonly BigInteger C3 = Parse("ff00ffff000000ffff0000ff00ffff0000ff00ff00ff00ffff00ff00ff00ff00");

		private readonly SBGOST2814789.TElGOST FCipher = new SBGOST2814789.TElGOST();
		private BigInteger FH, FSum, FLength;
		private byte[] FTail = new byte[0];

		public TElGOSTR341194Hash(string SBoxes)
		{
			FCipher.Init(SBGOST2814789.TElGOST.MetaClass.Instance.MakeSubstBlock(SBoxes));
		}

		private static BigInteger Parse(string Hex)
		{
			return BigInteger.Parse("0" + Hex, System.Globalization.NumberStyles.HexNumber);
		}

		private static BigInteger FromBytes(byte[] B, int Index)
		{
			// The 33rd byte stays zero, so BigInteger reads the 32 little-endian bytes as a
			// non-negative number even when the top bit is set.
			byte[] R = new byte[33];
			Array.Copy(B, Index, R, 0, 32);
			return new BigInteger(R);
		}

		private static byte[] ToBytes(BigInteger V)
		{
			// ToByteArray is little-endian and may add a sign byte (33 bytes for values with bit
			// 255 set); copying at most 32 bytes drops it, and shorter values are zero-padded at
			// the high end.
			byte[] B = V.ToByteArray();
			byte[] R = new byte[32];
			Array.Copy(B, 0, R, 0, Math.Min(32, B.Length));
			return R;
		}

		private static BigInteger A(BigInteger X)
		{
			// X1 is the lowest 64-bit word; the result moves each word down one place and puts X1
			// ^ X2 on top.
			BigInteger X1 = X & Mask64, X2 = (X >> 64) & Mask64, X3 = (X >> 128) & Mask64, X4 = X >> 192;
			return ((X1 ^ X2) << 192) | (X4 << 128) | (X3 << 64) | X2;
		}

		// Byte i + 1 + 4(k - 1) of the result is byte 8i + k of X (1-based).
		private static BigInteger P(BigInteger X)
		{
			byte[] B = ToBytes(X), O = new byte[32];
			for (int i = 0; i < 4; i++)
				for (int k = 1; k <= 8; k++)
					O[i + 4 * (k - 1)] = B[8 * i + k - 1];
			return FromBytes(O, 0);
		}

		private static BigInteger Psi(BigInteger Y)
		{
			// The XOR of 16-bit words 0, 1, 2, 3, 12 and 15 becomes the new top word, and all
			// words move down by 16 bits.
			BigInteger W = BigInteger.Zero;
			foreach (int i in new[] { 0, 1, 2, 3, 12, 15 })
				W ^= (Y >> (16 * i)) & 0xFFFF;
			return (Y >> 16) | (W << 240);
		}

		private BigInteger Step(BigInteger H, BigInteger M)
		{
			BigInteger U = H, V = M;
			BigInteger[] K = new BigInteger[4];
			K[0] = P(U ^ V);
			for (int j = 1; j < 4; j++)
			{
				// C3 is mixed in only for the third key (j == 2); the other keys use A alone.
				U = A(U) ^ ((j == 2) ? C3 : BigInteger.Zero);
				V = A(A(V));
				K[j] = P(U ^ V);
			}
			BigInteger S = BigInteger.Zero;
			for (int i = 0; i < 4; i++)
			{
				BigInteger Hi = (H >> (64 * i)) & Mask64;
				uint Lo = (uint)(Hi & 0xFFFFFFFF), Hh = (uint)(Hi >> 32);
				// Each 64-bit word of H is encrypted under its own key K[i], with the low 32 bits
				// as the first half of the block.
				FCipher.Key = ToBytes(K[i]);
				FCipher.EncryptBlock(ref Lo, ref Hh);
				S |= (((BigInteger)Hh << 32) | Lo) << (64 * i);
			}
			// The round counts 12, 1 and 61 form the fixed output transform; changing any of them
			// changes every digest.
			for (int i = 0; i < 12; i++)
				S = Psi(S);
			BigInteger X = H ^ Psi(M ^ S);
			for (int i = 0; i < 61; i++)
				X = Psi(X);
			return X;
		}

		private void Block(byte[] B, int Index, int Bits)
		{
			BigInteger M = FromBytes(B, Index);
			FH = Step(FH, M);
			FSum = (FSum + M) & Mask256;
			FLength += Bits;
		}

		public void Update(byte[] Buffer, int Index, int Size)
		{
			// Leftover bytes from the previous call go first, so blocks always start on 32-byte
			// boundaries of the whole input.
			byte[] Data = SBUtils.__Global.SBConcatArrays(FTail, SBUtils.__Global.CloneArray(Buffer, Index, Size));
			int Pos = 0;
			for (; Pos + 32 <= Data.Length; Pos += 32)
				Block(Data, Pos, 256);
			// Fewer than 32 bytes are kept for the next Update or for Finish.
			FTail = SBUtils.__Global.CloneArray(Data, Pos, Data.Length - Pos);
		}

		/// <summary>
		/// The 32-byte digest; the object starts over.
		/// </summary>
		public byte[] Finish()
		{
			if (FTail.Length > 0)
			{
				byte[] Last = new byte[32];
				// A short last block is zero-padded at its high end, but only its real bits count
				// toward the length; for example, 5 bytes add 40.
				Array.Copy(FTail, Last, FTail.Length);
				Block(Last, 0, FTail.Length * 8);
			}
			// The length goes through the step before the checksum; swapping them changes the
			// digest.
			FH = Step(FH, FLength & Mask256);
			FH = Step(FH, FSum);
			byte[] Result = ToBytes(FH);
			// The state is cleared, so the same object can hash a new message.
			FH = FSum = FLength = BigInteger.Zero;
			FTail = new byte[0];
			return Result;
		}
	}
}
