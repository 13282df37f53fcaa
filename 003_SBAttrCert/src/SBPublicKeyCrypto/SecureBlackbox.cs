/*
 * Provides two pluggable pieces of a public-key crypto framework: an SRP key-exchange engine and a
 * GOST R 34.10-1994 key container. Each class has a nested MetaClass singleton that reports the
 * supported algorithm, name and description, and builds instances through @new overloads; the
 * class's static members forward to that singleton. The SRP engine takes its state from SRP key
 * material set beforehand and fills the client value A, the server value B or the shared secret S
 * in that material's SRP context. The GOST key material keeps every value as a named property of a
 * provider-created key, and its load, save, XML and parameter methods all read or write those
 * properties.
 */
using System;
using SBPublicKeyCrypto;
namespace SBPublicKeyCrypto
{
	using TSBProviderID = Int32;
	[SBTypes.PopulateAsyncMethods(true)]
	public partial class TElSRPPublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Static entry point that forwards to the MetaClass singleton, so the answer matches what
		/// a MetaClass lookup would give.
		/// </summary>
		protected internal static new bool IsAlgorithmSupported(int Alg)
		{
			return TElSRPPublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(Alg);
		}

		protected internal static new bool IsAlgorithmSupported(byte[] OID)
		{
			return TElSRPPublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(OID);
		}

		protected internal static new string GetName()
		{
			return TElSRPPublicKeyCrypto.MetaClass.fInstance.GetName();
		}

		protected internal static new string GetDescription()
		{
			return TElSRPPublicKeyCrypto.MetaClass.fInstance.GetDescription();
		}

		/// <summary>
		/// SRP here only agrees on a shared secret, so the engine reports no encryption support;
		/// signing is refused the same way below.
		/// </summary>
		protected internal override bool GetSupportsEncryption()
		{
			return false;
		}

		protected internal override bool GetSupportsSigning()
		{
			return false;
		}

		/// <summary>
		/// While an operation is running, a new material is ignored without an error and the old
		/// one stays in place. Otherwise only SRP key material is accepted.
		/// </summary>
		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
				return;
			if (!(Material is TElSRPKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			FKeyMaterial = Material;
		}

		public TElSRPPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			
		}

		/// <summary>
		/// The OID and Alg variants take the identifier only to match the MetaClass factory
		/// signatures; they ignore it and build the same engine.
		/// </summary>
		public TElSRPPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : this(CryptoProvider)
		{
			
		}

		public TElSRPPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : this(CryptoProvider)
		{
			
		}

		public TElSRPPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(Manager, CryptoProvider)
		{
			
		}

		public TElSRPPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(Manager, CryptoProvider)
		{
			
		}

		public TElSRPPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			
		}

		/// <summary>
		/// Server side of the exchange: runs the TLS server-key step on the shared SRP context,
		/// then returns S as bytes. This assumes SRP material was set and its context already holds
		/// the values that step reads.
		/// </summary>
		public void GetServerKey(ref byte[] PMS)
		{
			TElSRPKeyMaterial KeyMaterial = FKeyMaterial as TElSRPKeyMaterial;
			SBSRP.__Global.SrpPrepareServerKeyTLS(ref KeyMaterial.FSRPContext);
			PMS = SBSRP.__Global.SrpLIntToBytesImplicit(KeyMaterial.FSRPContext.S);
		}

		/// <summary>
		/// Client side: derives X from the user name, password and the context's Salt, then
		/// computes A. X must be ready before SrpPrepareClientKeyTLS runs, which is why these two
		/// calls come in this order. A is returned for sending to the server.
		/// </summary>
		public void GetClientKeyParam(string UserName, string UserPassword, ref byte[] EncPMS)
		{
			TElSRPKeyMaterial KeyMaterial = FKeyMaterial as TElSRPKeyMaterial;
			SBSRP.__Global.SrpPrepareClientX(UserName, UserPassword, KeyMaterial.FSRPContext.Salt, ref KeyMaterial.FSRPContext.X);
			SBSRP.__Global.SrpPrepareClientKeyTLS(ref KeyMaterial.FSRPContext);
			EncPMS = SBSRP.__Global.SrpLIntToBytesImplicit(KeyMaterial.FSRPContext.A);
		}

		/// <summary>
		/// Lets the key material compute the server value B, then returns B as bytes for sending to
		/// the client.
		/// </summary>
		public void GetServerKeyParam(ref byte[] EncPMS)
		{
			TElSRPKeyMaterial KeyMaterial = FKeyMaterial as TElSRPKeyMaterial;
			KeyMaterial.PrepareServerKeyParam();
			EncPMS = SBSRP.__Global.SrpLIntToBytesImplicit(KeyMaterial.FSRPContext.B);
		}

		/// <summary>
		/// Static form of MetaClass.IsTrustedPrime, so callers can check a modulus without an
		/// instance.
		/// </summary>
		public static bool IsTrustedPrime(byte[] N)
		{
			return MetaClass.fInstance.IsTrustedPrime(N);
		}

		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElSRPPublicKeyCrypto.MetaClass.fInstance;
		}

		public new class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			public MetaClass() : base()
			{
				
			}

			/// <summary>
			/// Single shared MetaClass, built once by the static constructor below, and returned by
			/// Instance, GetMetaClass and every static forwarder.
			/// </summary>
			internal static readonly TElSRPPublicKeyCrypto.MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new TElSRPPublicKeyCrypto.MetaClass();
			}

			public static TElSRPPublicKeyCrypto.MetaClass Instance {get {return fInstance;}}
			public override Type ActualType {get {return typeof(TElSRPPublicKeyCrypto);}}
			/// <summary>
			/// Exactly one numeric algorithm constant, 29704, is accepted. Any other value gives
			/// false.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				bool __result = false;
				__result = Alg == 29704;
				return __result;
			}

			/// <summary>
			/// No OID maps to this engine, so lookups by OID always fail.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}

			protected internal override string GetName()
			{
				return "SRP";
			}

			protected internal override string GetDescription()
			{
				return "Implements base SRP key exchange functionality";
			}

			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSRPPublicKeyCrypto(CryptoProvider);
			}

			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSRPPublicKeyCrypto(OID, CryptoProvider);
			}

			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSRPPublicKeyCrypto(Alg, CryptoProvider);
			}

			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSRPPublicKeyCrypto(OID, Manager, CryptoProvider);
			}

			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSRPPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}

			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSRPPublicKeyCrypto(Manager, CryptoProvider);
			}

			/// <summary>
			/// Builds an engine through the parameterless constructor, without naming a provider.
			/// </summary>
			public override object @new()
			{
				return new TElSRPPublicKeyCrypto();
			}

			/// <summary>
			/// Accepts N only when its length matches one of the built-in prime tables and its
			/// bytes are identical to that table. The lengths are 128, 192, 256, 384, 512, 768 and
			/// 1024 bytes, matching 1024 to 8192 bits. For example, a 256-byte N is compared only
			/// with the 2048-bit prime; any other 256-byte value, or a 200-byte value, returns
			/// false. A null N makes every length test false, so the result is false.
			/// </summary>
			public virtual bool IsTrustedPrime(byte[] N)
			{
				bool __result = false;
				if (N?.Length == 128 && SBUtils.__Global.CompareMem(SBSRP.__Global.TSRPPrimes_1024, N))
					__result = true;
				else if (N?.Length == 192 && SBUtils.__Global.CompareMem(SBSRP.__Global.TSRPPrimes_1536, N))
					__result = true;
				else if (N?.Length == 256 && SBUtils.__Global.CompareMem(SBSRP.__Global.TSRPPrimes_2048, N))
					__result = true;
				else if (N?.Length == 384 && SBUtils.__Global.CompareMem(SBSRP.__Global.TSRPPrimes_3072, N))
					__result = true;
				else if (N?.Length == 512 && SBUtils.__Global.CompareMem(SBSRP.__Global.TSRPPrimes_4096, N))
					__result = true;
				else if (N?.Length == 768 && SBUtils.__Global.CompareMem(SBSRP.__Global.TSRPPrimes_6144, N))
					__result = true;
				else if (N?.Length == 1024 && SBUtils.__Global.CompareMem(SBSRP.__Global.TSRPPrimes_8192, N))
					__result = true;
				return __result;
			}
		}
	}
}
namespace SBPublicKeyCrypto
{
	using SBCustomCrypto;
	using TSBProviderID = Int32;
	[SBTypes.PopulateAsyncMethods(true)]
	public partial class TElGOST94KeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// Sets the store format back to raw. The constructors call it before they create the key.
		/// </summary>
		protected internal void Reset()
		{
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}

		/// <summary>
		/// During asynchronous generation, the working thread's progress handler receives progress
		/// from the provider; when no thread is running, generation reports no progress.
		/// </summary>
		protected internal override void InternalGenerate(int Bits)
		{
			SBUtils.TSBProgressFunc ProgressFunc;
			if (FWorkingThread != null)
				ProgressFunc = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
			else
				ProgressFunc = null;
			FKey.Generate(Bits, null, ProgressFunc, null);
		}

		/// <summary>
		/// Validity and the bit size below both come straight from the provider key, with no
		/// caching.
		/// </summary>
		protected override bool GetValid()
		{
			bool __result = false;
			__result = FKey.IsValid;
			return __result;
		}

		protected override int GetBits()
		{
			int __result = 0;
			__result = FKey.Bits;
			return __result;
		}

		protected internal byte[] GetP()
		{
			byte[] __result = null;
			__result = GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P);
			return __result;
		}

		protected internal byte[] GetQ()
		{
			byte[] __result = null;
			__result = GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q);
			return __result;
		}

		protected internal byte[] GetA()
		{
			byte[] __result = null;
			__result = GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A);
			return __result;
		}

		protected internal byte[] GetX()
		{
			byte[] __result = null;
			__result = GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X);
			return __result;
		}

		protected internal void SetX(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X, Value);
		}

		protected internal byte[] GetY()
		{
			byte[] __result = null;
			__result = GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y);
			return __result;
		}

		protected internal void SetY(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y, Value);
		}

		/// <summary>
		/// Shared reader for the P, Q, A, X and Y getters: fetches the named property from the
		/// provider key.
		/// </summary>
		protected internal byte[] GetProp(byte[] PropID)
		{
			byte[] __result = null;
			__result = FKey.GetKeyProp(PropID, null);
			return __result;
		}

		protected internal byte[] GetParamSet()
		{
			byte[] __result = null;
			__result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_PARAMSET, null);
			return __result;
		}

		protected internal void SetParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_PARAMSET, Value);
		}

		protected internal byte[] GetDigestParamSet()
		{
			byte[] __result = null;
			__result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, null);
			return __result;
		}

		protected internal void SetDigestParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, Value);
		}

		protected internal byte[] GetEncryptionParamSet()
		{
			byte[] __result = null;
			__result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET, null);
			return __result;
		}

		protected internal void SetEncryptionParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET, Value);
		}

		/// <summary>
		/// Creates the underlying key from the provider with algorithm constant 29700. Every
		/// property accessor and load or save method in this class works on that key.
		/// </summary>
		public TElGOST94KeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29700, 0, null);
		}

		public TElGOST94KeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29700, 0, null);
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Makes this object a copy of another GOST material. The current key goes back to its
		/// provider first, and the source key is cloned through the source's own provider. This
		/// object then adopts the source's provider and manager, so later key operations go to that
		/// provider. Any other material type is rejected before anything changes.
		/// </summary>
		public override void Assign(SBCustomCrypto.TElKeyMaterial Source)
		{
			if (!(Source is TElGOST94KeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			FProvider.ReleaseKey(ref FKey);
			FKey = (Source as TElGOST94KeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElGOST94KeyMaterial).FKey);
			FProvider = (Source as TElGOST94KeyMaterial).FProvider;
			FProviderManager = (Source as TElGOST94KeyMaterial).FProviderManager;
		}

		/// <summary>
		/// Builds a fresh instance on the same provider, then uses Assign so that the key clone and
		/// the provider hand-over follow one code path.
		/// </summary>
		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			SBCustomCrypto.TElKeyMaterial __result = null;
			SBCustomCrypto.TElKeyMaterial Result = new TElGOST94KeyMaterial(FProvider);
			Result.Assign(this);
			__result = Result;
			return __result;
		}

		/// <summary>
		/// Imports a secret key blob in the provider's own encoding; the overload below sets the
		/// components one by one instead.
		/// </summary>
		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportSecret(Buffer, Index, Size, null);
		}

		/// <summary>
		/// Stores each (array, start, length) slice under its GOST property: P, Q, A, public Y and
		/// private X.
		/// </summary>
		public void LoadSecret(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] A, int AIndex, int ASize, byte[] Y, int YIndex, int YSize, byte[] X, int XIndex, int XSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P, SBUtils.__Global.CloneArray(P, PIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q, SBUtils.__Global.CloneArray(Q, QIndex, QSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A, SBUtils.__Global.CloneArray(A, AIndex, ASize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y, SBUtils.__Global.CloneArray(Y, YIndex, YSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X, SBUtils.__Global.CloneArray(X, XIndex, XSize));
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportPublic(Buffer, Index, Size, null);
		}

		/// <summary>
		/// Public-only load: sets P, Q, A and Y, and sets X to an empty array so that no earlier
		/// private value is left behind.
		/// </summary>
		public void LoadPublic(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] A, int AIndex, int ASize, byte[] Y, int YIndex, int YSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P, SBUtils.__Global.CloneArray(P, PIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q, SBUtils.__Global.CloneArray(Q, QIndex, QSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A, SBUtils.__Global.CloneArray(A, AIndex, ASize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y, SBUtils.__Global.CloneArray(Y, YIndex, YSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X, SBUtils.__Global.EmptyArray());
		}

		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		/// <summary>
		/// Clears the key, then parses the GOSTKeyValue element into five parts, used in the order
		/// P, Q, A, Y, X. The first four must be present and non-empty. A non-empty fifth part
		/// loads a private key; otherwise only the public key is loaded. For example, XML without
		/// an X element gives a public-only key.
		/// </summary>
		public override void LoadFromXML(string Str)
		{
			Clear();
			byte[][] Params = __Global.ParseXmlString(Str, "GOSTKeyValue", __Global.xmlElGamalParamNames);
			if (Params == null || Params.Length != 5)
				throw new EElPublicKeyCryptoError("Invalid XML string");
			if (Params[0] == null || Params[0].Length == 0 || Params[1] == null || Params[1].Length == 0 || Params[2] == null || Params[2].Length == 0 || Params[3] == null || Params[3].Length == 0)
				throw new EElPublicKeyCryptoError("Invalid XML string");
			if (Params[4] != null && Params[4].Length > 0)
				LoadSecret(Params[0], 0, Params[0].Length, Params[1], 0, Params[1].Length, Params[2], 0, Params[2].Length, Params[3], 0, Params[3].Length, Params[4], 0, Params[4].Length);
			else
				LoadPublic(Params[0], 0, Params[0].Length, Params[1], 0, Params[1].Length, Params[2], 0, Params[2].Length, Params[3], 0, Params[3].Length);
		}

		/// <summary>
		/// Writes each component as Base64. X is written only when asked for and a secret key is
		/// present; otherwise the public form is written if a public key exists. With neither, the
		/// result is an empty string.
		/// </summary>
		public override string SaveToXML(bool IncludePrivateKey = false)
		{
			string __result = null;
			string Res = "";
			if (IncludePrivateKey && SecretKey)
				Res = $"<GOSTKeyValue><P>{__Global.ConvertToBase64String(P)}</P><Q>{__Global.ConvertToBase64String(Q)}</Q><A>{__Global.ConvertToBase64String(A)}</A><Y>{__Global.ConvertToBase64String(Y)}</Y><X>{__Global.ConvertToBase64String(X)}</X></GOSTKeyValue>";
			else if (PublicKey)
				Res = $"<GOSTKeyValue><P>{__Global.ConvertToBase64String(P)}</P><Q>{__Global.ConvertToBase64String(Q)}</Q><A>{__Global.ConvertToBase64String(A)}</A><Y>{__Global.ConvertToBase64String(Y)}</Y></GOSTKeyValue>";
			__result = Res;
			return __result;
		}

		/// <summary>
		/// The comparison is done by the provider key against the source's Key; PublicOnly limits
		/// it to the public parts.
		/// </summary>
		public override bool Equals(SBCustomCrypto.TElKeyMaterial Source, bool PublicOnly)
		{
			bool __result = false;
			__result = FKey.Equals(Source.Key, PublicOnly, null);
			return __result;
		}

		public override void ClearSecret()
		{
			FKey.ClearSecret();
		}

		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}

		/// <summary>
		/// A combined GOST 34.11-with-34.10 identifier leaves the parameter sets unchanged. A plain
		/// GOST 34.10 identifier supplies the public key, digest and encryption parameter sets. Any
		/// other identifier type throws.
		/// </summary>
		public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElGOST3411WithGOST3410AlgorithmIdentifier)
				return;
			if (!(AlgorithmIdentifier is SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier))
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			ParamSet = (AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).PublicKeyParamSet;
			DigestParamSet = (AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).DigestParamSet;
			EncryptionParamSet = (AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).EncryptionParamSet;
		}

		/// <summary>
		/// Copies the three parameter sets into the identifier; it must be a GOST 34.10 identifier,
		/// as it is when loading.
		/// </summary>
		public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (!(AlgorithmIdentifier is SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier))
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			(AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).PublicKeyParamSet = this.ParamSet;
			(AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).DigestParamSet = this.DigestParamSet;
			(AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).EncryptionParamSet = this.EncryptionParamSet;
		}

		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElGOST94KeyMaterial.MetaClass.fInstance;
		}

		/// <summary>
		/// P, Q and A can be read but not set here; they change only through the load methods, XML
		/// or Assign.
		/// </summary>
		public byte[] P {get {return GetP();}}
		public byte[] Q {get {return GetQ();}}
		public byte[] A {get {return GetA();}}
		public byte[] Y {get {return GetY();} set {SetY(value);}}
		public byte[] X {get {return GetX();} set {SetX(value);}}
		public byte[] ParamSet {get {return GetParamSet();} set {SetParamSet(value);}}
		public byte[] DigestParamSet {get {return GetDigestParamSet();} set {SetDigestParamSet(value);}}
		public byte[] EncryptionParamSet {get {return GetEncryptionParamSet();} set {SetEncryptionParamSet(value);}}
		public new class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			public MetaClass() : base()
			{
				
			}

			/// <summary>
			/// Single MetaClass instance for GOST key material, built once by the static
			/// constructor and returned by GetMetaClass.
			/// </summary>
			internal static readonly TElGOST94KeyMaterial.MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new TElGOST94KeyMaterial.MetaClass();
			}

			public static TElGOST94KeyMaterial.MetaClass Instance {get {return fInstance;}}
			public override Type ActualType {get {return typeof(TElGOST94KeyMaterial);}}
			public override object @new(SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElGOST94KeyMaterial(Prov);
			}

			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElGOST94KeyMaterial(Manager, Prov);
			}

			/// <summary>
			/// Builds a material through the parameterless constructor, without naming a provider.
			/// </summary>
			public override object @new()
			{
				return new TElGOST94KeyMaterial();
			}
		}
	}
}
