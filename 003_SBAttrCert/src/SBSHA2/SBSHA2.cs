using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SBSHA2
{
	/// <summary>
	/// SHA-256 digests; the hashing itself is done by the framework's SHA256.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// SHA-256 of Size bytes of Buffer from Start. The 32 digest bytes go into the eight words
		/// little-endian, so DigestToByteArray256 gives them back in order.
		/// </summary>
		public static SBTypes.TMessageDigest256 HashSHA256(byte[] Buffer, int Start, uint Size)
		{
			byte[] H;
			using (SHA256 Alg = SHA256.Create())
				H = Alg.ComputeHash(Buffer ?? new byte[0], Start, (int)Size);
			SBTypes.TMessageDigest256 Result = new SBTypes.TMessageDigest256();
			Result.A1 = BitConverter.ToUInt32(H, 0);
			Result.B1 = BitConverter.ToUInt32(H, 4);
			Result.C1 = BitConverter.ToUInt32(H, 8);
			Result.D1 = BitConverter.ToUInt32(H, 12);
			Result.A2 = BitConverter.ToUInt32(H, 16);
			Result.B2 = BitConverter.ToUInt32(H, 20);
			Result.C2 = BitConverter.ToUInt32(H, 24);
			Result.D2 = BitConverter.ToUInt32(H, 28);
			return Result;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
