/*
 * Holds the data for one recipient of an encrypted PKCS#7 message: a version, an issuer, key
 * encryption algorithm bytes and parameters, an optional algorithm identifier object, and the
 * encrypted key. The byte-array setters store copies, while the getters return the stored arrays.
 * The issuer is created in the constructor, exposed read-only and freed in Destroy. Destroy also
 * frees the algorithm identifier when one is held.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;

namespace SBPKCS7
{
	using SBASN1Tree;
	using SBASN1;

	using SBPKCS7Utils;
	using SBAlgorithmIdentifier;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS7Recipient : TSBDisposableBase
	{
		internal int FVersion;
		internal TElPKCS7Issuer FIssuer;
		internal Byte[] FKeyEncryptionAlgorithm;
		internal Byte[] FKeyEncryptionAlgorithmParams;
		internal TElAlgorithmIdentifier FKeyEncryptionAlgorithmIdentifier;
		internal Byte[] FEncryptedKey;

		internal void SetKeyEncryptionAlgorithm(Byte[] V)
		{
			FKeyEncryptionAlgorithm = SBUtils.__Global.CloneArray(V);
		}

		internal void SetKeyEncryptionAlgorithmParams(Byte[] V)
		{
			FKeyEncryptionAlgorithmParams = SBUtils.__Global.CloneArray(V);
		}

		internal void SetEncryptedKey(Byte[] V)
		{
			FEncryptedKey = SBUtils.__Global.CloneArray(V);
		}


		public TElPKCS7Recipient() : base()
		{
			// The issuer is created here, so Issuer is non-null until Destroy; callers fill it in
			// place rather than replacing it.
			this.FIssuer = new TElPKCS7Issuer();
			this.FKeyEncryptionAlgorithmIdentifier = null;
		}

		public override void Destroy()
		{
			object tmp = this.FIssuer;
			SBUtils.Unit.FreeAndNil(ref tmp);
			FIssuer = (TElPKCS7Issuer)(tmp);
			// The identifier is optional, so it is freed only when one is held.
			if (FKeyEncryptionAlgorithmIdentifier != null)
			{
				tmp = FKeyEncryptionAlgorithmIdentifier;
				SBUtils.Unit.FreeAndNil(ref tmp);
				this.FKeyEncryptionAlgorithmIdentifier = (TElAlgorithmIdentifier)(tmp);
			}
			SBUtils.Unit.ReleaseArrays(ref FKeyEncryptionAlgorithm, ref FKeyEncryptionAlgorithmParams, ref FEncryptedKey);
			base.Destroy();
		}

		public int Version
		{
			get
			{
				return FVersion;
			}

			set
			{
				FVersion = value;
			}
		}

		public TElPKCS7Issuer Issuer
		{
			get
			{
				return FIssuer;
			}
		}

		public Byte[] KeyEncryptionAlgorithm
		{
			get
			{
				return FKeyEncryptionAlgorithm;
			}

			set
			{
				this.SetKeyEncryptionAlgorithm(value);
			}
		}

		public Byte[] KeyEncryptionAlgorithmParams
		{
			get
			{
				return FKeyEncryptionAlgorithmParams;
			}

			set
			{
				this.SetKeyEncryptionAlgorithmParams(value);
			}
		}

		public TElAlgorithmIdentifier KeyEncryptionAlgorithmIdentifier
		{
			get
			{
				return FKeyEncryptionAlgorithmIdentifier;
			}

			set
			{
				// Stores the given object itself, not a copy, and Destroy later frees whatever
				// object is held at that time.
				FKeyEncryptionAlgorithmIdentifier = value;
			}
		}

		public Byte[] EncryptedKey
		{
			get
			{
				return FEncryptedKey;
			}

			set
			{
				this.SetEncryptedKey(value);
			}
		}
	}
}
