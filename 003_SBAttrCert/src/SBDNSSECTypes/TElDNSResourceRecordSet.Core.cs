using System;
using System.IO;
using System.Security.Cryptography;
using SBUtils;

namespace SBDNSSECTypes
{
	/// <summary>
	/// The other part of TElDNSResourceRecordSet: DSA signatures (RFC 2536), checked with the
	/// framework's DSA. The key data is T, Q (20 bytes), P, G, Y (64 + 8*T bytes each); the
	/// signature is T, R (20 bytes), S (20 bytes) over the SHA-1 of the signed data.
	/// </summary>
	public partial class TElDNSResourceRecordSet : TSBDisposableBase
	{
		protected int VerifyDSA(System.IO.Stream Data, TElDNSSignatureRecord Signature, TElDNSPublicKeyRecord Key)
		{
			byte[] K = Key.PublicKey;
			byte[] S = Signature.Signature;
			if ((K == null) || (K.Length < 1) || (K[0] > 8))
				return SBDNSSECConsts.__Global.SB_DNS_VERIFY_INVALID_KEY;
			int T = K[0];
			int L = 64 + T * 8;
			if (K.Length != 1 + 20 + 3 * L)
				return SBDNSSECConsts.__Global.SB_DNS_VERIFY_INVALID_KEY;
			if ((S == null) || (S.Length != 41))
				return SBDNSSECConsts.__Global.SB_DNS_VERIFY_INVALID_SIGNATURE;
			DSAParameters P = new DSAParameters();
			P.Q = Slice(K, 1, 20);
			P.P = Slice(K, 21, L);
			P.G = Slice(K, 21 + L, L);
			P.Y = Slice(K, 21 + 2 * L, L);
			try
			{
				using (DSACryptoServiceProvider Dsa = new DSACryptoServiceProvider())
				using (SHA1 Sha = SHA1.Create())
				{
					Dsa.ImportParameters(P);
					byte[] Hash = Sha.ComputeHash(Data);
					if (Dsa.VerifySignature(Hash, Slice(S, 1, 40)))
						return 0;
					return SBDNSSECConsts.__Global.SB_DNS_VERIFY_INVALID_SIGNATURE;
				}
			}
			catch (CryptographicException)
			{
				return SBDNSSECConsts.__Global.SB_DNS_VERIFY_INVALID_KEY;
			}
		}

		private static byte[] Slice(byte[] Src, int Offset, int Count)
		{
			byte[] Result = new byte[Count];
			Array.Copy(Src, Offset, Result, 0, Count);
			return Result;
		}
	}
}
