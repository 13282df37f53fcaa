using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCustomCrypto;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// RSA key material (the provider's key 29697). LoadPublic takes the PKCS #1 RSAPublicKey
	/// (or, unless RawPublicKey is set, a SubjectPublicKeyInfo around it); LoadSecret the PKCS #1
	/// RSAPrivateKey.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElRSAKeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// Read only by LoadPublic. Assign copies it along with the key.
		/// </summary>
		protected bool FRawPublicKey;

		public TElRSAKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			// The key object exists from construction, empty, so loading and generation fill it in
			// place.
			FKey = FProvider.CreateKey(SBConstants.__Global.SB_ALGORITHM_PK_RSA, 0, null);
		}

		public TElRSAKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			FKey = FProvider.CreateKey(SBConstants.__Global.SB_ALGORITHM_PK_RSA, 0, null);
		}

		public TElRSAKeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}

		// The RSAPublicKey inside a SubjectPublicKeyInfo, or the data itself.
		private static byte[] Unwrap(byte[] Buffer, int Index, int Size)
		{
			// Input counts as SubjectPublicKeyInfo only when it is a single top-level SEQUENCE
			// holding exactly a SEQUENCE and a BIT STRING. A bare RSAPublicKey is a SEQUENCE of
			// two INTEGERs, so it fails the inner test and passes through unchanged. Input that
			// does not parse also passes through unchanged.
			SBASN1Tree.TElASN1ConstrainedTag Root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			if (Root.LoadFromBuffer(SBUtils.__Global.CloneArray(Buffer, Index, Size)) && Root.Count == 1 && Root.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
			{
				SBASN1Tree.TElASN1ConstrainedTag Spki = (SBASN1Tree.TElASN1ConstrainedTag)Root.GetField(0);
				if (Spki.Count == 2 && Spki.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) && Spki.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_BIT_STRING, false))
				{
					byte[] Bits = ((SBASN1Tree.TElASN1SimpleTag)Spki.GetField(1)).Content;
					// The first byte of BIT STRING content is the unused-bit count, not key data.
					// For example, 271 content bytes give a 270-byte RSAPublicKey.
					return SBUtils.__Global.CloneArray(Bits, 1, Bits.Length - 1);
				}
			}
			return SBUtils.__Global.CloneArray(Buffer, Index, Size);
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			// With RawPublicKey set, no unwrapping is attempted at all.
			byte[] Key = FRawPublicKey ? SBUtils.__Global.CloneArray(Buffer, Index, Size) : Unwrap(Buffer, Index, Size);
			FKey.ImportPublic(Key, 0, Key.Length, null);
		}

		/// <summary>
		/// Loads the public key from its modulus and public exponent (big-endian).
		/// </summary>
		public void LoadPublic(byte[] Modulus, int ModulusIndex, int ModulusSize, byte[] Exponent, int ExponentIndex, int ExponentSize)
		{
			// Builds RSAPublicKey SEQUENCE { modulus INTEGER, publicExponent INTEGER } in that
			// order and imports it as if it had been loaded. For example, a 256-byte modulus with
			// exponent bytes 01 00 01 gives a 2048-bit key with exponent 65537.
			byte[] Key = SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_SEQUENCE, SBUtils.__Global.SBConcatArrays(SBASN1.__Global.WriteInteger(SBUtils.__Global.CloneArray(Modulus, ModulusIndex, ModulusSize)), SBASN1.__Global.WriteInteger(SBUtils.__Global.CloneArray(Exponent, ExponentIndex, ExponentSize))));
			FKey.ImportPublic(Key, 0, Key.Length, null);
		}

		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportSecret(Buffer, Index, Size, null);
		}

		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		public override void Assign(TElKeyMaterial Source)
		{
			if (!(Source is TElRSAKeyMaterial))
				throw new EElPublicKeyCryptoError(__Global.SInvalidKeyMaterialType);
			// The own key is released first. The copy is made by the source key's provider, so the
			// new FKey belongs to that provider rather than to FProvider.
			FProvider.ReleaseKey(ref FKey);
			FKey = Source.FKey.CryptoProvider.CloneKey(Source.FKey);
			FRawPublicKey = ((TElRSAKeyMaterial)Source).FRawPublicKey;
		}

		public override TElKeyMaterial Clone()
		{
			// The new material starts with an empty key from this provider, which Assign then
			// releases and replaces.
			TElRSAKeyMaterial Result = new TElRSAKeyMaterial(FProvider);
			Result.Assign(this);
			return Result;
		}

		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}

		public override void ClearSecret()
		{
			FKey.ClearSecret();
		}

		/// <summary>
		/// When set, LoadPublic takes only the bare RSAPublicKey.
		/// </summary>
		public bool RawPublicKey
		{
			get { return FRawPublicKey; }
			set { FRawPublicKey = value; }
		}

		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElRSAKeyMaterial.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			internal static readonly new TElRSAKeyMaterial.MetaClass fInstance = new TElRSAKeyMaterial.MetaClass();

			public override Type ActualType
			{
				get { return typeof(TElRSAKeyMaterial); }
			}

			public override object @new(TElCustomCryptoProvider Prov)
			{
				return new TElRSAKeyMaterial(Prov);
			}

			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElRSAKeyMaterial(Manager, Prov);
			}

			public override object @new()
			{
				return new TElRSAKeyMaterial();
			}
		}
	}

	/// <summary>
	/// DSA key material (the provider's key 29698). The domain P, Q, G comes from the key's
	/// algorithm identifier (LoadParameters) or with the secret key; LoadPublic takes the public
	/// value Y as a DER INTEGER (a certificate's key bits), LoadSecret the provider's secret form.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDSAKeyMaterial : TElPublicKeyMaterial
	{
		protected byte[] FP = new byte[0], FQ = new byte[0], FG = new byte[0];

		public TElDSAKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			FKey = FProvider.CreateKey(SBConstants.__Global.SB_ALGORITHM_PK_DSA, 0, null);
		}

		public TElDSAKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			FKey = FProvider.CreateKey(SBConstants.__Global.SB_ALGORITHM_PK_DSA, 0, null);
		}

		public TElDSAKeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}

		public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			// Any identifier that is not a DSA one is refused, both here and in SaveParameters.
			SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier Id = AlgorithmIdentifier as SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier;
			if (Id == null)
				throw new EElPublicKeyCryptoError(__Global.SInvalidAlgorithmIdentifier);
			// These must be loaded before LoadPublic, which builds the key from them.
			FP = Id.P; FQ = Id.Q; FG = Id.G;
		}

		public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier Id = AlgorithmIdentifier as SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier;
			if (Id == null)
				throw new EElPublicKeyCryptoError(__Global.SInvalidAlgorithmIdentifier);
			Id.P = FP; Id.Q = FQ; Id.G = FG;
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			// Y must arrive as a DER INTEGER: at least a tag and a length byte, with tag 2.
			// Anything else is refused before import.
			if (Size < 2 || Buffer[Index] != 2)
				throw new EElPublicKeyCryptoError(__Global.SInvalidPublicKey);
			// Assembles SEQUENCE { P, Q, G, Y }. P, Q and G are encoded here, while Y is appended
			// exactly as received because it is already DER.
			byte[] Key = SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_SEQUENCE, SBUtils.__Global.SBConcatArrays(SBASN1.__Global.WriteInteger(FP), SBASN1.__Global.WriteInteger(FQ), SBUtils.__Global.SBConcatArrays(SBASN1.__Global.WriteInteger(FG), SBUtils.__Global.CloneArray(Buffer, Index, Size))));
			FKey.ImportPublic(Key, 0, Key.Length, null);
		}

		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportSecret(Buffer, Index, Size, null);
		}

		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElDSAKeyMaterial.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			internal static readonly new TElDSAKeyMaterial.MetaClass fInstance = new TElDSAKeyMaterial.MetaClass();

			public override Type ActualType { get { return typeof(TElDSAKeyMaterial); } }
			public override object @new(TElCustomCryptoProvider Prov) { return new TElDSAKeyMaterial(Prov); }
			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) { return new TElDSAKeyMaterial(Manager, Prov); }
			public override object @new() { return new TElDSAKeyMaterial(); }
		}
	}

	/// <summary>
	/// DSA signatures (DER) through the provider; the signature algorithm picks the digest,
	/// which is computed here (SHA-1 for plain DSA).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		protected byte[] FSpool;
		protected byte[] FSignature;

		public TElDSAPublicKeyCrypto(int Alg, TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
			// An unsupported algorithm is refused with code 88081 before any field is set.
			if (!MetaClass.fInstance.IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError(88081, __Global.SUnsupportedAlgorithmInt, Alg);
			// 34 takes SHA-224 and 35 takes SHA-256; 4, 5 and the bare DSA value take SHA-1.
			FHashAlg = (Alg == 34) ? SBConstants.__Global.SB_ALGORITHM_DGST_SHA224 : (Alg == 35) ? SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 : SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
		}

		public TElDSAPublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(Alg, CryptoProvider)
		{
			FCryptoProviderManager = Manager;
		}

		/// <summary>
		/// The default of 4 gives a SHA-1 digest.
		/// </summary>
		public TElDSAPublicKeyCrypto() : this(4, (TElCustomCryptoProvider)null)
		{
		}

		protected internal override bool GetSupportsSigning() { return true; }

		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (!(Material is TElDSAKeyMaterial))
				throw new EElPublicKeyCryptoError(__Global.SInvalidKeyMaterialType);
			FKeyMaterial = Material;
		}

		private byte[] Digest()
		{
			// With InputIsHash the spooled bytes are passed on as the digest, and their length is
			// not checked.
			return FInputIsHash ? FSpool : SBHashFunction.TElHashFunction.Hash(FHashAlg, FSpool, 0, FSpool.Length);
		}

		protected internal override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			// Signing needs the secret key. The spool restarts here, so data from an earlier call
			// is dropped.
			FSpool = new byte[0];
		}

		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			// Each update copies the whole spool. All input is therefore held in memory, and the
			// copying cost grows with the input size.
			FSpool = SBUtils.__Global.SBConcatArrays(FSpool, SBUtils.__Global.CloneArray(Buffer, Index, Size));
		}

		protected internal override void SignFinal()
		{
			TElCustomCryptoProvider Prov = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoSignDetached, SBConstants.__Global.SB_ALGORITHM_PK_DSA, null);
			// The provider receives the finished digest under the bare DSA algorithm, so it signs
			// D and does not hash it again.
			TElCustomCryptoContext Ctx = Prov.SignInit(SBConstants.__Global.SB_ALGORITHM_PK_DSA, FKeyMaterial.FKey, true, null, null, null);
			byte[] D = Digest(), Tmp = new byte[0], Sig = null;
			int Size = 0;
			// The update gets an empty output buffer and Size 0, because no output is expected
			// before the final step.
			Prov.SignUpdate(Ctx, D, 0, D.Length, ref Tmp, 0, ref Size, null, null, null);
			Size = 0;
			// The first final call, with a null buffer and Size 0, learns the signature length;
			// the second writes into a buffer of that size. Size is reset first so the update's
			// value does not leak in.
			Prov.SignFinal(Ctx, ref Sig, 0, ref Size, null, null, null);
			Sig = new byte[Size];
			Prov.SignFinal(Ctx, ref Sig, 0, ref Size, null, null, null);
			Prov.ReleaseCryptoContext(ref Ctx);
			WriteToOutput(Sig, 0, Size);
		}

		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			FSpool = new byte[0];
			// The signature is copied now, so the caller's buffer may change before VerifyFinal
			// runs.
			FSignature = SBUtils.__Global.CloneArray(Signature, Index, SigSize);
		}

		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			// Verification spools its input the same way signing does; VerifyInit has already
			// reset the spool.
			SignUpdate(Buffer, Index, Size);
		}

		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			TElCustomCryptoProvider Prov = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoVerifyDetached, SBConstants.__Global.SB_ALGORITHM_PK_DSA, null);
			TElCustomCryptoContext Ctx = Prov.VerifyInit(SBConstants.__Global.SB_ALGORITHM_PK_DSA, FKeyMaterial.FKey, FSignature, 0, FSignature.Length, null, null, null);
			byte[] D = Digest(), Tmp = new byte[0], Out = null;
			int Size = 0;
			Prov.VerifyUpdate(Ctx, D, 0, D.Length, ref Tmp, 0, ref Size, null, null, null);
			Size = 0;
			int R = Prov.VerifyFinal(Ctx, ref Out, 0, ref Size, null, null, null);
			Prov.ReleaseCryptoContext(ref Ctx);
			// Only a provider result of 0 counts as success. Every other value is reported as an
			// invalid signature and never as pkvrFailure.
			return (R == 0) ? TSBPublicKeyVerificationResult.pkvrSuccess : TSBPublicKeyVerificationResult.pkvrInvalidSignature;
		}

		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElDSAPublicKeyCrypto.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			internal static readonly new TElDSAPublicKeyCrypto.MetaClass fInstance = new TElDSAPublicKeyCrypto.MetaClass();

			public static new TElDSAPublicKeyCrypto.MetaClass Instance { get { return fInstance; } }
			public override Type ActualType { get { return typeof(TElDSAPublicKeyCrypto); } }

			// DSA, dsa-with-SHA1, -SHA224, -SHA256.
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg == 4 || Alg == 5 || Alg == 34 || Alg == 35 || Alg == SBConstants.__Global.SB_ALGORITHM_PK_DSA;
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return IsAlgorithmSupported(SBConstants.__Global.GetAlgorithmByOID(OID, false));
			}

			protected internal override string GetName() { return "DSA"; }
			protected internal override string GetDescription() { return "DSA signatures."; }

			/// <summary>
			/// The OID is first mapped to an algorithm number, which then goes through the same
			/// constructor check.
			/// </summary>
			public override object @new(byte[] OID, TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(SBConstants.__Global.GetAlgorithmByOID(OID, false), CryptoProvider); }
			public override object @new(int Alg, TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(Alg, CryptoProvider); }
			public override object @new(TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(4, CryptoProvider); }
			public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(SBConstants.__Global.GetAlgorithmByOID(OID, false), Manager, CryptoProvider); }
			public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(Alg, Manager, CryptoProvider); }
			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(4, Manager, CryptoProvider); }
			public override object @new() { return new TElDSAPublicKeyCrypto(); }
		}
	}

	/// <summary>
	/// RSA signatures and encryption (PKCS #1 v1.5) through the provider. The signature
	/// algorithm picks the digest (SHA-1 for plain RSA); UseAlgorithmPrefix signs the digest
	/// inside its DigestInfo, else bare.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElRSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// On by default, so the digest is signed inside its DigestInfo.
		/// </summary>
		protected bool FUseAlgorithmPrefix = true;
		protected byte[] FSpool;
		protected byte[] FSignature;
		protected bool FDetached;

		public TElRSAPublicKeyCrypto(int Alg, TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
			if (!MetaClass.fInstance.IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError(88081, __Global.SUnsupportedAlgorithmInt, Alg);
			// Fixed at construction from the algorithm; HashAlgorithm can change it later.
			FHashAlg = HashOf(Alg);
		}

		public TElRSAPublicKeyCrypto(byte[] OID, TElCustomCryptoProvider CryptoProvider = null) : this(SBConstants.__Global.GetAlgorithmByOID(OID, false), CryptoProvider)
		{
		}

		public TElRSAPublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(Alg, CryptoProvider)
		{
			FCryptoProviderManager = Manager;
		}

		public TElRSAPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : this(0, CryptoProvider)
		{
		}

		public TElRSAPublicKeyCrypto() : this(0, (TElCustomCryptoProvider)null)
		{
		}

		// The digest a signature algorithm names.
		private static int HashOf(int Alg)
		{
			// Algorithms not listed here, including 0, 3 and the bare RSA value, use SHA-1.
			switch (Alg)
			{
				case 2: return SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
				case 7: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
				case 8: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				case 9: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
				case 10: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
				case 13: return SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160;
				default: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			}
		}

		protected internal override bool GetSupportsEncryption() { return true; }
		protected internal override bool GetSupportsSigning() { return true; }

		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (!(Material is TElRSAKeyMaterial))
				throw new EElPublicKeyCryptoError(__Global.SInvalidKeyMaterialType);
			FKeyMaterial = Material;
		}

		protected internal override void AdjustContextProps(TElCPParameters Params)
		{
			// Only with the prefix on does the context carry the hash algorithm's OID. Without it
			// the provider receives nothing but the bare digest.
			if (FUseAlgorithmPrefix)
				Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlg), 0);
		}

		private byte[] Digest()
		{
			if (FInputIsHash)
				return FSpool;
			return SBHashFunction.TElHashFunction.Hash(FHashAlg, FSpool, 0, FSpool.Length);
		}

		// Runs one provider operation on Data and returns its output.
		private byte[] Run(TElCustomCryptoContext Ctx, byte[] Data, bool Verify, ref int VerifyResult)
		{
			TElCustomCryptoProvider Prov = Ctx.CryptoProvider;
			byte[] Tmp = new byte[0];
			int Size = 0;
			if (Verify)
				Prov.VerifyUpdate(Ctx, Data, 0, Data.Length, ref Tmp, 0, ref Size, null, null, null);
			else
				Prov.SignUpdate(Ctx, Data, 0, Data.Length, ref Tmp, 0, ref Size, null, null, null);
			byte[] Out = null;
			Size = 0;
			if (Verify)
			{
				// Verification ends without output: the outcome travels in VerifyResult, and an
				// empty array is returned.
				VerifyResult = Prov.VerifyFinal(Ctx, ref Out, 0, ref Size, null, null, null);
				return new byte[0];
			}
			Prov.SignFinal(Ctx, ref Out, 0, ref Size, null, null, null);
			// The first final call, with a null buffer, learns the length; the second fills the
			// buffer. The clone trims the result to the Size actually written.
			Out = new byte[Size];
			Prov.SignFinal(Ctx, ref Out, 0, ref Size, null, null, null);
			return SBUtils.__Global.CloneArray(Out, 0, Size);
		}

		protected internal override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			FSpool = new byte[0];
			FDetached = Detached;
		}

		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			FSpool = SBUtils.__Global.SBConcatArrays(FSpool, SBUtils.__Global.CloneArray(Buffer, Index, Size));
		}

		protected internal override void SignFinal()
		{
			TElCPParameters Params = new TElCPParameters();
			AdjustContextProps(Params);
			// The same Params go to the provider lookup and to SignInit, so the hash OID reaches
			// the context.
			TElCustomCryptoContext Ctx = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoSignDetached, SBConstants.__Global.SB_ALGORITHM_PK_RSA, Params).SignInit(SBConstants.__Global.SB_ALGORITHM_PK_RSA, FKeyMaterial.FKey, true, Params, null, null);
			int Unused = 0;
			byte[] Sig = Run(Ctx, Digest(), false, ref Unused);
			Ctx.CryptoProvider.ReleaseCryptoContext(ref Ctx);
			WriteToOutput(Sig, 0, Sig.Length);
		}

		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			FSpool = new byte[0];
			FSignature = SBUtils.__Global.CloneArray(Signature, Index, SigSize);
		}

		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			SignUpdate(Buffer, Index, Size);
		}

		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			TElCPParameters Params = new TElCPParameters();
			AdjustContextProps(Params);
			TElCustomCryptoContext Ctx = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoVerifyDetached, SBConstants.__Global.SB_ALGORITHM_PK_RSA, Params).VerifyInit(SBConstants.__Global.SB_ALGORITHM_PK_RSA, FKeyMaterial.FKey, FSignature, 0, FSignature.Length, Params, null, null);
			// Starts non-zero so that nothing counts as success unless the provider reports 0.
			int Result = 1;
			Run(Ctx, Digest(), true, ref Result);
			Ctx.CryptoProvider.ReleaseCryptoContext(ref Ctx);
			return (Result == 0) ? TSBPublicKeyVerificationResult.pkvrSuccess : TSBPublicKeyVerificationResult.pkvrInvalidSignature;
		}

		private byte[] Cipher(bool Encrypt, byte[] Data)
		{
			// All spooled input goes to one context in a single update, without splitting into
			// blocks, so it must fit what one RSA operation takes.
			TElCustomCryptoProvider Prov = GetSuitableCryptoProvider(Encrypt ? TSBPublicKeyOperation.pkoEncrypt : TSBPublicKeyOperation.pkoDecrypt, SBConstants.__Global.SB_ALGORITHM_PK_RSA, null);
			TElCustomCryptoContext Ctx = Encrypt ? Prov.EncryptInit(SBConstants.__Global.SB_ALGORITHM_PK_RSA, 0, FKeyMaterial.FKey, null, null, null) : Prov.DecryptInit(SBConstants.__Global.SB_ALGORITHM_PK_RSA, 0, FKeyMaterial.FKey, null, null, null);
			byte[] Tmp = new byte[0];
			int Size = 0;
			if (Encrypt) Prov.EncryptUpdate(Ctx, Data, 0, Data.Length, ref Tmp, 0, ref Size, null, null, null);
			else Prov.DecryptUpdate(Ctx, Data, 0, Data.Length, ref Tmp, 0, ref Size, null, null, null);
			byte[] Out = null;
			Size = 0;
			if (Encrypt) Prov.EncryptFinal(Ctx, ref Out, 0, ref Size, null, null, null);
			else Prov.DecryptFinal(Ctx, ref Out, 0, ref Size, null, null, null);
			Out = new byte[Size];
			if (Encrypt) Prov.EncryptFinal(Ctx, ref Out, 0, ref Size, null, null, null);
			else Prov.DecryptFinal(Ctx, ref Out, 0, ref Size, null, null, null);
			Prov.ReleaseCryptoContext(ref Ctx);
			return SBUtils.__Global.CloneArray(Out, 0, Size);
		}

		protected internal override void EncryptInit()
		{
			// Encryption needs the public key, while DecryptInit requires the secret key.
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			FSpool = new byte[0];
		}

		protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			// Encryption uses the same spool as signing.
			SignUpdate(Buffer, Index, Size);
		}

		protected internal override void EncryptFinal()
		{
			byte[] C = Cipher(true, FSpool);
			WriteToOutput(C, 0, C.Length);
		}

		protected internal override void DecryptInit()
		{
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			FSpool = new byte[0];
		}

		protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			SignUpdate(Buffer, Index, Size);
		}

		protected internal override void DecryptFinal()
		{
			byte[] P = Cipher(false, FSpool);
			WriteToOutput(P, 0, P.Length);
		}

		/// <summary>
		/// Whether the digest is signed inside its DigestInfo (PKCS #1) or bare.
		/// </summary>
		public bool UseAlgorithmPrefix
		{
			get { return FUseAlgorithmPrefix; }
			set { FUseAlgorithmPrefix = value; }
		}

		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElRSAPublicKeyCrypto.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			internal static readonly new TElRSAPublicKeyCrypto.MetaClass fInstance = new TElRSAPublicKeyCrypto.MetaClass();

			public static new TElRSAPublicKeyCrypto.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElRSAPublicKeyCrypto); }
			}

			// RSA itself (0 and 29697) and the PKCS #1 v1.5 signature algorithms.
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				// 0 is accepted because the parameterless constructors pass it in.
				switch (Alg)
				{
					case 0: case SBConstants.__Global.SB_ALGORITHM_PK_RSA: case 2: case 3: case 7: case 8: case 9: case 10: case 13:
						return true;
					default:
						return false;
				}
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return IsAlgorithmSupported(SBConstants.__Global.GetAlgorithmByOID(OID, false));
			}

			protected internal override string GetName() { return "RSA"; }
			protected internal override string GetDescription() { return "RSA PKCS #1 v1.5 signatures and encryption."; }

			public override object @new(byte[] OID, TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(OID, CryptoProvider); }
			public override object @new(int Alg, TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(Alg, CryptoProvider); }
			public override object @new(TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(CryptoProvider); }
			public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(SBConstants.__Global.GetAlgorithmByOID(OID, false), Manager, CryptoProvider); }
			public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(Alg, Manager, CryptoProvider); }
			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(0, Manager, CryptoProvider); }
			public override object @new() { return new TElRSAPublicKeyCrypto(); }
		}
	}
}
