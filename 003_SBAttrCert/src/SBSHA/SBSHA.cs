using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SBSHA
{
	/// <summary>
	/// SHA-1 digests; the hashing itself is done by the framework's SHA1.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// SHA-1 of the whole buffer (null counts as empty). The 20 digest bytes go into the five
		/// words little-endian, so DigestToByteArray160 gives them back in order.
		/// </summary>
		public static SBTypes.TMessageDigest160 HashSHA1(byte[] Buffer)
		{
			byte[] H;
			using (SHA1 Alg = SHA1.Create())
				H = Alg.ComputeHash(Buffer ?? new byte[0]);
			SBTypes.TMessageDigest160 Result = new SBTypes.TMessageDigest160();
			Result.A = BitConverter.ToUInt32(H, 0);
			Result.B = BitConverter.ToUInt32(H, 4);
			Result.C = BitConverter.ToUInt32(H, 8);
			Result.D = BitConverter.ToUInt32(H, 12);
			Result.E = BitConverter.ToUInt32(H, 16);
			return Result;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
