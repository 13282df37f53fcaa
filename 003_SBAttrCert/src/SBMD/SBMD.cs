using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SBMD
{
	/// <summary>
	/// MD5 digests; the hashing itself is done by the framework's MD5.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// MD5 of the whole buffer (null counts as empty). The 16 digest bytes go into the four
		/// words little-endian, so DigestToByteArray128 gives them back in order.
		/// </summary>
		public static SBTypes.TMessageDigest128 HashMD5(byte[] Buffer)
		{
			byte[] H;
			using (MD5 Alg = MD5.Create())
				H = Alg.ComputeHash(Buffer ?? new byte[0]);
			SBTypes.TMessageDigest128 Result = new SBTypes.TMessageDigest128();
			Result.A = BitConverter.ToUInt32(H, 0);
			Result.B = BitConverter.ToUInt32(H, 4);
			Result.C = BitConverter.ToUInt32(H, 8);
			Result.D = BitConverter.ToUInt32(H, 12);
			return Result;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
