using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// GOST R 34.10-2001 signatures through the provider on GOST 2001 key material; the provider
	/// computes the GOST R 34.11-94 digest of the data.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGOST2001PublicKeyCrypto : TElPublicKeyCrypto
	{
		private const int GOST2001Algorithm = SBConstants.__Global.SB_ALGORITHM_PK_GOST_R3410_2001;

		public TElGOST2001PublicKeyCrypto(int Alg, TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
			if (!MetaClass.fInstance.IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError(88081, __Global.SUnsupportedAlgorithmInt, Alg);
			// Every accepted Alg gets this same hash value. Unlike ECDSA, no context property
			// carries it to the provider.
			FHashAlg = 28940;
		}

		public TElGOST2001PublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(Alg, CryptoProvider)
		{
			FCryptoProviderManager = Manager;
		}

		public TElGOST2001PublicKeyCrypto() : this(GOST2001Algorithm, (TElCustomCryptoProvider)null)
		{
		}

		protected internal override bool GetSupportsSigning() { return true; }

		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (!(Material is TElGOST2001KeyMaterial))
				throw new EElPublicKeyCryptoError(__Global.SInvalidKeyMaterialType);
			FKeyMaterial = Material;
		}

		protected internal override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			// Null parameters: the provider context gets no properties from here.
			FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoSignDetached, GOST2001Algorithm, null).SignInit(GOST2001Algorithm, FKeyMaterial.FKey, true, null, null, null);
		}

		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			byte[] Tmp = new byte[0];
			int OutSize = 0;
			FContext.CryptoProvider.SignUpdate(FContext, Buffer, Index, Size, ref Tmp, 0, ref OutSize, null, null, null);
		}

		protected internal override void SignFinal()
		{
			byte[] Sig = null;
			int Size = 0;
			// The first call is made only to learn Size; the second fills the buffer allocated
			// from it.
			FContext.CryptoProvider.SignFinal(FContext, ref Sig, 0, ref Size, null, null, null);
			Sig = new byte[Size];
			FContext.CryptoProvider.SignFinal(FContext, ref Sig, 0, ref Size, null, null, null);
			WriteToOutput(Sig, 0, Size);
			// Released after output is written; the next signature needs a fresh SignInit.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}

		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoVerifyDetached, GOST2001Algorithm, null).VerifyInit(GOST2001Algorithm, FKeyMaterial.FKey, Signature, Index, SigSize, null, null, null);
		}

		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			byte[] Tmp = new byte[0];
			int OutSize = 0;
			FContext.CryptoProvider.VerifyUpdate(FContext, Buffer, Index, Size, ref Tmp, 0, ref OutSize, null, null, null);
		}

		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			byte[] Out = null;
			int Size = 0;
			int R = FContext.CryptoProvider.VerifyFinal(FContext, ref Out, 0, ref Size, null, null, null);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			// Any nonzero provider result is reported as an invalid signature, after the context
			// is released.
			return (R == 0) ? TSBPublicKeyVerificationResult.pkvrSuccess : TSBPublicKeyVerificationResult.pkvrInvalidSignature;
		}

		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElGOST2001PublicKeyCrypto.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			internal static readonly new TElGOST2001PublicKeyCrypto.MetaClass fInstance = new TElGOST2001PublicKeyCrypto.MetaClass();

			public static new TElGOST2001PublicKeyCrypto.MetaClass Instance { get { return fInstance; } }
			public override Type ActualType { get { return typeof(TElGOST2001PublicKeyCrypto); } }

			// The GOST 2001 key (24, 29706) and GOST R 34.11-94 with GOST R 34.10-2001 (26).
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg == GOST2001Algorithm || Alg == SBConstants.__Global.SB_CERT_ALGORITHM_GOST_R3410_2001 || Alg == 26;
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return IsAlgorithmSupported(SBConstants.__Global.GetAlgorithmByOID(OID, false));
			}

			protected internal override string GetName() { return "GOST R 34.10-2001"; }
			protected internal override string GetDescription() { return "GOST R 34.10-2001 signatures."; }

			/// <summary>
			/// Alg is validated in the constructor, so an OID that maps to an unsupported value
			/// throws there.
			/// </summary>
			public override object @new(byte[] OID, TElCustomCryptoProvider CryptoProvider) { return new TElGOST2001PublicKeyCrypto(SBConstants.__Global.GetAlgorithmByOID(OID, false), CryptoProvider); }
			public override object @new(int Alg, TElCustomCryptoProvider CryptoProvider) { return new TElGOST2001PublicKeyCrypto(Alg, CryptoProvider); }
			public override object @new(TElCustomCryptoProvider CryptoProvider) { return new TElGOST2001PublicKeyCrypto(GOST2001Algorithm, CryptoProvider); }
			public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElGOST2001PublicKeyCrypto(SBConstants.__Global.GetAlgorithmByOID(OID, false), Manager, CryptoProvider); }
			public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElGOST2001PublicKeyCrypto(Alg, Manager, CryptoProvider); }
			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElGOST2001PublicKeyCrypto(GOST2001Algorithm, Manager, CryptoProvider); }
			public override object @new() { return new TElGOST2001PublicKeyCrypto(); }
		}
	}
}
