using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SBHMAC
{
	/// <summary>
	/// Keyed digests (RFC 2104); the framework's HMACMD5 does the work.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// HMAC-MD5 of the first Size bytes of Text under Key, as a digest whose words hold the
		/// bytes little-endian (see SBMD.HashMD5).
		/// </summary>
		public static SBTypes.TMessageDigest128 HashMACMD5(byte[] Text, uint Size, byte[] Key)
		{
			byte[] H;
			using (HMACMD5 Alg = new HMACMD5(Key ?? new byte[0]))
				H = Alg.ComputeHash(Text ?? new byte[0], 0, (int)Size);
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
