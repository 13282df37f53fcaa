using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;

namespace SBRandom
{
	/// <summary>
	/// Random bytes from the system's cryptographic generator. Seeds given to Randomize are
	/// stirred into a SHA-256 state whose output is mixed into every block, so a seed can add
	/// entropy but never take any away.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElRandom : TSBDisposableBase
	{
		private readonly RandomNumberGenerator FRng = RandomNumberGenerator.Create();
		private byte[] FState = new byte[32];
		private ulong FCounter;

		public TElRandom()
		{
		}

		public void Randomize(byte[] Seed)
		{
			lock (this)
			{
				using (SHA256 Sha = SHA256.Create())
					FState = Sha.ComputeHash(SBUtils.__Global.SBConcatArrays(FState, Seed));
			}
		}

		/// <summary>
		/// Fills the first Count bytes of Buffer (the array grows when it is shorter).
		/// </summary>
		public void Generate(ref byte[] Buffer, int Count)
		{
			if (Count <= 0)
				return;
			if (SBUtils.__Global.Length(Buffer) < Count)
				SBUtils.__Global.SetLength(ref Buffer, Count);
			byte[] Rnd = new byte[Count];
			FRng.GetBytes(Rnd);
			lock (this)
			{
				using (SHA256 Sha = SHA256.Create())
				{
					for (int Offset = 0; Offset < Count; Offset += 32)
					{
						FCounter++;
						byte[] Block = Sha.ComputeHash(SBUtils.__Global.SBConcatArrays(FState, BitConverter.GetBytes(FCounter)));
						for (int i = 0; i < 32 && Offset + i < Count; i++)
							Buffer[Offset + i] = (byte)(Rnd[Offset + i] ^ Block[i]);
					}
				}
			}
		}

		public override void Destroy()
		{
			FRng.Dispose();
			base.Destroy();
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		private static readonly RandomNumberGenerator G_Rng = RandomNumberGenerator.Create();

		/// <summary>
		/// Fills Count bytes of Buffer from Offset on with random bytes.
		/// </summary>
		public static void SBRndGenerate(byte[] Buffer, int Offset, int Count)
		{
			if (Count <= 0)
				return;
			byte[] Rnd = new byte[Count];
			lock (G_Rng)
				G_Rng.GetBytes(Rnd);
			Array.Copy(Rnd, 0, Buffer, Offset, Count);
		}
	}
}
