using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBGOST2814789
{
	/// <summary>
	/// How TElGOST chains blocks; the provider classes do their own chaining and use cmDefault
	/// (single blocks).
	/// </summary>
	public enum TCryptoMode
	{
		cmDefault
	}

	/// <summary>
	/// The GOST 28147-89 block cipher (64-bit block, 256-bit key, 32 rounds over eight 4-bit
	/// S-boxes). Key words are read little-endian from the key bytes; a block is two 32-bit
	/// halves, N1 first.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGOST : TSBDisposableBase
	{
		// CryptoPro-A parameter set (RFC 4357), in the layout MakeSubstBlock reads.
		private const string DefaultSBoxes = "93EEB31B67475ADA3E6A1D2F292C9C9588BD8170BA31D2AC1FD3F06E70890B08A5C0E78642F245C2E65B2943FCA43459CB0FC8F104787F37DD15AEBD519666E4";

		protected uint[] FKey = new uint[8];
		protected byte[] FIV;
		protected byte[] FSBoxes;
		// The S-boxes merged with the rotation into four byte-indexed tables.
		protected uint[] FTable = new uint[1024];
		protected TCryptoMode FMode = TCryptoMode.cmDefault;

		public TElGOST() : base()
		{
			Init(MetaClass.Instance.MakeSubstBlock(DefaultSBoxes));
		}

		/// <summary>
		/// Takes the substitution table (128 entries, S-box number times 16 plus input nibble).
		/// </summary>
		public void Init(byte[] SubstBlock)
		{
			if (SubstBlock == null || SubstBlock.Length != 128)
				throw new ESecureBlackboxError("Invalid GOST substitution block");
			FSBoxes = (byte[])SubstBlock.Clone();
			for (int t = 0; t < 4; t++)
				for (int b = 0; b < 256; b++)
				{
					uint V = (uint)(FSBoxes[(2 * t) * 16 + (b & 15)] | (FSBoxes[(2 * t + 1) * 16 + (b >> 4)] << 4)) << (8 * t);
					FTable[t * 256 + b] = (V << 11) | (V >> 21);
				}
		}

		/// <summary>
		/// Forgets the key and IV; the substitution table stays.
		/// </summary>
		public void Reset()
		{
			Array.Clear(FKey, 0, 8);
			FIV = null;
		}

		private uint F(uint X)
		{
			return FTable[X & 0xFF] ^ FTable[256 + ((X >> 8) & 0xFF)] ^ FTable[512 + ((X >> 16) & 0xFF)] ^ FTable[768 + (X >> 24)];
		}

		public void EncryptBlock(ref uint B0, ref uint B1)
		{
			uint N1 = B0, N2 = B1;
			for (int r = 0; r < 24; r++)
			{
				N2 ^= F(N1 + FKey[r & 7]);
				uint T = N1; N1 = N2; N2 = T;
			}
			for (int r = 7; r >= 0; r--)
			{
				N2 ^= F(N1 + FKey[r]);
				uint T = N1; N1 = N2; N2 = T;
			}
			B0 = N2;
			B1 = N1;
		}

		public void DecryptBlock(ref uint B0, ref uint B1)
		{
			uint N1 = B0, N2 = B1;
			for (int r = 0; r < 8; r++)
			{
				N2 ^= F(N1 + FKey[r]);
				uint T = N1; N1 = N2; N2 = T;
			}
			for (int r = 23; r >= 0; r--)
			{
				N2 ^= F(N1 + FKey[r & 7]);
				uint T = N1; N1 = N2; N2 = T;
			}
			B0 = N2;
			B1 = N1;
		}

		public TCryptoMode Mode
		{
			get { return FMode; }
			set { FMode = value; }
		}

		/// <summary>
		/// The 32 key bytes (eight little-endian words).
		/// </summary>
		public byte[] Key
		{
			set
			{
				if (value == null || value.Length != 32)
					throw new ESecureBlackboxError("Invalid GOST key size");
				for (int i = 0; i < 8; i++)
					FKey[i] = SBUtils.__Global.GetDWordLEFromByteArray(value, i * 4);
			}
		}

		public byte[] IV
		{
			get { return FIV; }
			set { FIV = SBUtils.__Global.CloneArray(value); }
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public int KeySize()
			{
				return 32;
			}

			public int BlockSize()
			{
				return 8;
			}

			/// <summary>
			/// A substitution table from 128 characters, each one entry: a hex digit, or a
			/// character whose code is the entry itself (0..15). Character number Entry * 8 + Box
			/// is entry Entry of S-box Box (the layout of the RFC 4357 parameter sets).
			/// </summary>
			public byte[] MakeSubstBlock(string S)
			{
				if (S == null || S.Length != 128)
					throw new ESecureBlackboxError("Invalid GOST substitution block");
				byte[] Result = new byte[128];
				for (int i = 0; i < 128; i++)
				{
					char C = S[i];
					int V;
					if (C >= '0' && C <= '9')
						V = C - '0';
					else if (C >= 'A' && C <= 'F')
						V = C - 'A' + 10;
					else if (C >= 'a' && C <= 'f')
						V = C - 'a' + 10;
					else
						V = C & 15;
					Result[(i % 8) * 16 + (i / 8)] = (byte)V;
				}
				return Result;
			}
		}
	}
}
