using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;

namespace SBPKCS5
{
	/// <summary>
	/// Password-based key derivation of PKCS #5 v2 (PBKDF2, RFC 8018) for an encryption algorithm
	/// and a hash algorithm (the HMAC of the hash is the pseudorandom function).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS5PBE : TSBDisposableBase
	{
		protected int FAlgorithm;
		protected int FHashAlgorithm;
		protected bool FUseNewVersion;
		protected byte[] FSalt;
		protected int FIterationCount = 2048;

		public TElPKCS5PBE(int StreamAlg, int HashAlg, bool UseNewVersion) : base()
		{
			FAlgorithm = StreamAlg;
			FHashAlgorithm = HashAlg;
			FUseNewVersion = UseNewVersion;
			FSalt = new byte[0];
		}

		private HMAC CreateHMAC(byte[] Key)
		{
			switch (FHashAlgorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1: return new HMACSHA1(Key);
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5: return new HMACMD5(Key);
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256: return new HMACSHA256(Key);
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384: return new HMACSHA384(Key);
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512: return new HMACSHA512(Key);
				default:
					throw new ESecureBlackboxError(88081, "Unsupported algorithm ({0})", FHashAlgorithm);
			}
		}

		/// <summary>
		/// Bits / 8 bytes of PBKDF2 output for the password (as UTF-8), the salt and the
		/// iteration count.
		/// </summary>
		public byte[] DeriveKey(string Password, int Bits)
		{
			int Len = Bits >> 3;
			byte[] Result = new byte[Len];
			using (HMAC Prf = CreateHMAC(SBStrUtils.__Global.StrToUTF8(Password ?? "")))
			{
				int HLen = Prf.HashSize / 8;
				for (int Block = 1, Pos = 0; Pos < Len; Block++, Pos += HLen)
				{
					byte[] Counter = new byte[] { (byte)(Block >> 24), (byte)(Block >> 16), (byte)(Block >> 8), (byte)Block };
					byte[] U = Prf.ComputeHash(SBUtils.__Global.SBConcatArrays(FSalt, Counter));
					byte[] T = (byte[])U.Clone();
					for (int i = 1; i < FIterationCount; i++)
					{
						U = Prf.ComputeHash(U);
						for (int j = 0; j < HLen; j++)
							T[j] ^= U[j];
					}
					Array.Copy(T, 0, Result, Pos, Math.Min(HLen, Len - Pos));
				}
			}
			return Result;
		}

		public byte[] Salt
		{
			get { return FSalt; }
			set { FSalt = SBUtils.__Global.CloneArray(value); }
		}

		public int IterationCount
		{
			get { return FIterationCount; }
			set { FIterationCount = value; }
		}
	}
}
