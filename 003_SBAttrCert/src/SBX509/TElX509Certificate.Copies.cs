using System;
using SBUtils;
using SBTypes;
using SBCryptoProv;

namespace SBX509
{
	public partial class TElX509Certificate
	{
		/// <summary>
		/// Makes Dest a copy of this certificate that keeps this one's crypto provider; the
		/// private key goes along only with CopyPrivateKey.
		/// </summary>
		public void Clone(TElX509Certificate Dest, bool CopyPrivateKey)
		{
			Dest.Assign(this);
			if (CopyPrivateKey && PrivateKeyExists && (KeyMaterial != null))
				Dest.SetKeyMaterial(KeyMaterial);
			Dest.CryptoProvider = CryptoProvider;
		}

		/// <summary>
		/// Makes Dest a copy of this certificate (without the private key) that works through
		/// CryptoProvider (null: the default one).
		/// </summary>
		public void Clone(TElX509Certificate Dest, TElCustomCryptoProvider CryptoProvider)
		{
			Dest.Assign(this);
			Dest.CryptoProvider = CryptoProvider;
		}

		/// <summary>
		/// The bits of the certificate's subjectPublicKey (the key as the certificate encodes it).
		/// </summary>
		public void GetPublicKeyBlob(out byte[] Buffer)
		{
			Buffer = SBUtils.__Global.CloneArray(FtbsCertificate.SubjectPublicKeyInfo.RawData);
		}

		/// <summary>
		/// The SHA-1 hash of the certificate's encoding (its fingerprint).
		/// </summary>
		public TMessageDigest160 GetHashSHA1()
		{
			return SBSHA.__Global.HashSHA1(FPData);
		}
	}
}
