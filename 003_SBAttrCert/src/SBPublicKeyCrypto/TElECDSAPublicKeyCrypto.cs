using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// ECDSA signatures (DER form) through the provider, on EC key material; the signature
	/// algorithm picks the digest (SHA-1 for plain ECDSA), which the provider computes.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElECDSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Provider calls always use this bare ECDSA value, whatever Alg was given. The digest
		/// choice travels separately in FHashAlg.
		/// </summary>
		private const int ECDSAAlgorithm = 29702;
		protected byte[] FSignature;

		public TElECDSAPublicKeyCrypto(int Alg, TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
			// Validated before HashOf, so an unsupported value never falls through to the SHA-1
			// default.
			if (!MetaClass.fInstance.IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError(88081, __Global.SUnsupportedAlgorithmInt, Alg);
			FHashAlg = HashOf(Alg);
		}

		/// <summary>
		/// The chained constructor runs first, so an unsupported Alg throws before the manager is
		/// stored.
		/// </summary>
		public TElECDSAPublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(Alg, CryptoProvider)
		{
			FCryptoProviderManager = Manager;
		}

		public TElECDSAPublicKeyCrypto() : this(ECDSAAlgorithm, (TElCustomCryptoProvider)null)
		{
		}

		/// <summary>
		/// Only values accepted by IsAlgorithmSupported reach here, so the default serves
		/// ECDSAAlgorithm and 15.
		/// </summary>
		private static int HashOf(int Alg)
		{
			switch (Alg)
			{
				case 17: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
				case 18: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				case 19: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
				case 20: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
				default: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			}
		}

		protected internal override bool GetSupportsSigning() { return true; }

		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (!(Material is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError(__Global.SInvalidKeyMaterialType);
			FKeyMaterial = Material;
		}

		protected internal override void AdjustContextProps(TElCPParameters Params)
		{
			// The hash goes to the provider as an OID, in both signing and verifying contexts.
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlg), 0);
		}

		protected internal override void SignInit(bool Detached)
		{
			// Signing needs the secret part; verifying below needs only the public part.
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			TElCPParameters Params = new TElCPParameters();
			AdjustContextProps(Params);
			FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoSignDetached, ECDSAAlgorithm, Params).SignInit(ECDSAAlgorithm, FKeyMaterial.FKey, true, Params, null, null);
		}

		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			// Update output is ignored; the signature appears only in SignFinal.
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
			// The context is released after the output is written, so every signature needs a
			// fresh SignInit.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}

		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			TElCPParameters Params = new TElCPParameters();
			AdjustContextProps(Params);
			FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoVerifyDetached, ECDSAAlgorithm, Params).VerifyInit(ECDSAAlgorithm, FKeyMaterial.FKey, Signature, Index, SigSize, Params, null, null);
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
			// Any nonzero provider result is reported as an invalid signature. The context has
			// already been released by this point.
			return (R == 0) ? TSBPublicKeyVerificationResult.pkvrSuccess : TSBPublicKeyVerificationResult.pkvrInvalidSignature;
		}

		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElECDSAPublicKeyCrypto.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			internal static readonly new TElECDSAPublicKeyCrypto.MetaClass fInstance = new TElECDSAPublicKeyCrypto.MetaClass();

			public static new TElECDSAPublicKeyCrypto.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElECDSAPublicKeyCrypto); }
			}

			// ECDSA itself and ecdsa-with-SHA1/224/256/384/512.
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg == ECDSAAlgorithm || Alg == 15 || (Alg >= 17 && Alg <= 20);
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return IsAlgorithmSupported(SBConstants.__Global.GetAlgorithmByOID(OID, false));
			}

			protected internal override string GetName() { return "ECDSA"; }
			protected internal override string GetDescription() { return "ECDSA signatures."; }

			/// <summary>
			/// An OID that does not map to a supported value makes the constructor throw.
			/// </summary>
			public override object @new(byte[] OID, TElCustomCryptoProvider CryptoProvider) { return new TElECDSAPublicKeyCrypto(SBConstants.__Global.GetAlgorithmByOID(OID, false), CryptoProvider); }
			public override object @new(int Alg, TElCustomCryptoProvider CryptoProvider) { return new TElECDSAPublicKeyCrypto(Alg, CryptoProvider); }
			public override object @new(TElCustomCryptoProvider CryptoProvider) { return new TElECDSAPublicKeyCrypto(ECDSAAlgorithm, CryptoProvider); }
			public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElECDSAPublicKeyCrypto(SBConstants.__Global.GetAlgorithmByOID(OID, false), Manager, CryptoProvider); }
			public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElECDSAPublicKeyCrypto(Alg, Manager, CryptoProvider); }
			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElECDSAPublicKeyCrypto(ECDSAAlgorithm, Manager, CryptoProvider); }
			public override object @new() { return new TElECDSAPublicKeyCrypto(); }
		}
	}
}
