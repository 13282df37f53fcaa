/*
 * Provides a DH public-key operation that runs encryption and decryption through a crypto-provider
 * context, and an ElGamal key material that keeps P, G, Y and X as properties of a provider key.
 * For DH, EncryptInit or DecryptInit selects a provider and opens a context in FContext. Each
 * Update call appends provider output to the FSpool buffer, and Final appends the remaining
 * output, writes the whole spool and releases the context, so Init must come first and Final last.
 * Each class has a nested MetaClass singleton that answers static queries and creates instances
 * through its @new overloads. The ElGamal material loads and exports raw components, round-trips
 * an XML form with base64 values and compares keys component by component.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using SBSharedResource;
using SBTypes;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBAlgorithmIdentifier;
using SBCryptoProv;
using SBRDN;
using SBECDSA;
using SBDSA;
using SBPublicKeyCrypto;
using SBDHCrypto;
using SBX509;
using SBMD;
using SBMath;
using SBCustomCrypto;
using SBSymmetricCrypto;
using SBStrUtils;
using SBHashFunction;
using SBSHA;
using SBRandom;
using SBHMAC;
using SBX509Ext;

namespace SBPublicKeyCrypto
{
	#region Publics
	
	#region Records
	#endregion
	
	#region Interface
	//type
	[SBTypes.PopulateAsyncMethods(true)]
	public partial class TElDHPublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Singleton factory for the DH class: it reports the supported algorithm, name and
		/// description, and builds instances, and the outer class's static helpers all delegate to
		/// it.
		/// </summary>
		public new class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			/// <summary>
			/// Created once by the static constructor and returned by GetMetaClass and the Instance
			/// property, so every caller shares this object.
			/// </summary>
			internal static readonly SBPublicKeyCrypto.TElDHPublicKeyCrypto.MetaClass fInstance;
			
			#region Constructors
			public MetaClass() : base() {}
			
			static MetaClass()
			{
				fInstance = new SBPublicKeyCrypto.TElDHPublicKeyCrypto.MetaClass();
			}
			#endregion
			
			#region Properties
			public static SBPublicKeyCrypto.TElDHPublicKeyCrypto.MetaClass Instance
			{
				get { return fInstance; }
			}
			
			public override System.Type ActualType
			{
				get { return typeof(TElDHPublicKeyCrypto); }
			}
			#endregion
			
			#region Methods
			/// <summary>
			/// Accepts only the integer identifier 29703, the same constant that EncryptInit and
			/// DecryptInit pass when they open a provider context.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				//var
				bool Result;
				Result = (Alg == 29703);
				return Result;
			}
			
			/// <summary>
			/// Returns false for every OID, so a lookup by OID never matches this class.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				//var
				bool Result;
				Result = false;
				return Result;
			}
			
			protected internal override string GetName()
			{
				string Result;
				Result = "DH";
				return Result;
			}
			
			protected internal override string GetDescription()
			{
				string Result;
				Result = "Implements base DH key exchange functionality";
				return Result;
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElDHPublicKeyCrypto(CryptoProvider);
			}
			
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElDHPublicKeyCrypto(OID, CryptoProvider);
			}
			
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElDHPublicKeyCrypto(Alg, CryptoProvider);
			}
			
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElDHPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElDHPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBPublicKeyCrypto.TElDHPublicKeyCrypto(Manager, CryptoProvider);
			}
			
			public override object @new()
			{
				return new SBPublicKeyCrypto.TElDHPublicKeyCrypto();
			}
			#endregion
		}
		
		#region Constructors
		/// <summary>
		/// Both base-calling constructors set the crypto type to dhpktRaw, and the OID and Alg
		/// overloads chain to one of these two.
		/// </summary>
		public TElDHPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			FCryptoType = SBDHCrypto.TSBDHPublicKeyCryptoType.dhpktRaw;
		}
		
		public TElDHPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : this(CryptoProvider)
		{
		}
		
		public TElDHPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : this(CryptoProvider)
		{
		}
		
		public TElDHPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(Manager, CryptoProvider)
		{
		}
		
		public TElDHPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(Manager, CryptoProvider)
		{
		}
		
		public TElDHPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			FCryptoType = SBDHCrypto.TSBDHPublicKeyCryptoType.dhpktRaw;
		}
		#endregion
		
		#region Methods and Functions
		public override void Destroy()
		{
			base.Destroy();
		}
		
		/// <summary>
		/// Only checks the identifier's type: any identifier that is not a TElDHAlgorithmIdentifier
		/// raises EElPublicKeyCryptoError.
		/// </summary>
		public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElDHAlgorithmIdentifier)
			{
				//begin
			}
			else
			{
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
			}
		}
		
		/// <summary>
		/// Same type check as LoadParameters, and a non-DH identifier raises the same error.
		/// </summary>
		public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElDHAlgorithmIdentifier)
			{
				//begin
			}
			else
			{
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
			}
		}
		
		public override SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return SBPublicKeyCrypto.TElDHPublicKeyCrypto.MetaClass.fInstance;
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Writes go through SetCryptoType, so an assignment made while an operation is busy is
		/// silently dropped.
		/// </summary>
		public SBDHCrypto.TSBDHPublicKeyCryptoType CryptoType 
		{
			get 
			{
				return FCryptoType;
			}
			set
			{
				SBPublicKeyCrypto.TElDHPublicKeyCrypto _self = this;
				_self.SetCryptoType(value);
			}
		}
		#endregion
		#region Internal
		
		#region Fields
		/// <summary>
		/// Collects provider output between Init and Final; each Init empties it and each Final
		/// writes it out in one piece.
		/// </summary>
		protected internal byte[] FSpool;
		protected internal SBDHCrypto.TSBDHPublicKeyCryptoType FCryptoType;
		#endregion
		
		#region Routines
		/// <summary>
		/// Encryption needs key material that has its public part, and either failed check raises
		/// "Bad key material" before any provider is touched.
		/// </summary>
		protected internal override void EncryptInit()
		{
			//var
			//begin
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			// Emptying the spool here keeps output left over from an earlier operation out of this
			// one.
			SBUtils.__Global.SetLength(ref FSpool, 0);
			// The parameter object lives only for provider selection and context creation, and the
			// finally block frees it even when either step throws.
			SBCryptoProv.TElCPParameters vParams = new SBCryptoProv.TElCPParameters();
			try
			{
				AdjustContextProps(vParams);
				// Picks a provider able to encrypt with algorithm 29703 under the adjusted
				// parameters, and opens a context with the key's provider key that Update and
				// Final then use.
				FContext = GetSuitableCryptoProvider(SBPublicKeyCrypto.TSBPublicKeyOperation.pkoEncrypt, 29703, vParams).EncryptInit(
					29703, 0,
					FKeyMaterial.FKey, vParams, null, null);
			}
			finally
			{
				object tempObject11 = vParams;
				SBUtils.__Global.FreeAndNil(ref tempObject11);
				vParams = (SBCryptoProv.TElCPParameters)tempObject11;
			}
		}
		
		/// <summary>
		/// Uses two provider calls: the first reports the output size, the spool grows by that
		/// much, and the second writes into the new tail.
		/// </summary>
		protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			//var
            int LDataLen = 0;
            int Len = 0;
            byte[] Tmp = null;
            SBCryptoProv.TElCustomCryptoProvider vProv = null;
                             
			//begin
            vProv = FContext.CryptoProvider;
            Len   = 0;
            // With a null buffer and Len 0 this call only stores the needed output size in Len.
            vProv.EncryptUpdate(FContext, Buffer, Index, Size, ref Tmp, 0, ref Len, null, null, null);
            LDataLen = SBUtils.__Global.Length(FSpool);
            // Example: if the spool already holds 10 bytes and Len is 32, the spool grows to 42
            // bytes and the next call writes from offset 10.
            SBUtils.__Global.SetLength(ref FSpool, LDataLen + Len);

            vProv.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, LDataLen, ref Len, null, null, null);
            
            // Trims the spool to the length the writing call actually reported, which can be less
            // than the size first asked for.
            SBUtils.__Global.SetLength(ref FSpool, LDataLen + Len);
		}
		
		/// <summary>
		/// Applies the same size-then-write pattern to the provider's final output, then emits
		/// everything gathered since EncryptInit.
		/// </summary>
		protected internal override void EncryptFinal()
		{
			//var
            int Index = 0;
            int LDataLen = 0;
            byte[] Tmp = null;
            SBCryptoProv.TElCustomCryptoProvider LProv = null;
            
			//begin
            LProv = FContext.CryptoProvider;
            Index = 0;
            LProv.EncryptFinal(FContext, ref Tmp, 0, ref Index, null, null, null);
            LDataLen = SBUtils.__Global.Length(FSpool);
            SBUtils.__Global.SetLength(ref FSpool, LDataLen + Index);
            LProv.EncryptFinal(FContext, ref FSpool, LDataLen, ref Index, null, null, null);
            SBUtils.__Global.SetLength(ref FSpool, LDataLen + Index);
			// Output reaches the caller only here, as one block holding every Update result plus
			// the final tail.
			this.WriteToOutput(FSpool, 0, SBUtils.__Global.Length(FSpool));
			// Releases the context through its own provider, so another Init is needed before the
			// next operation.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// Unlike EncryptInit, this only requires key material to be present and does not check for
		/// a public part.
		/// </summary>
		protected internal override void DecryptInit()
		{
			if (FKeyMaterial == null)
            {
				throw new EElPublicKeyCryptoError("Bad key material");
            }
            SBUtils.__Global.SetLength(ref FSpool, 0);
            SBCryptoProv.TElCPParameters vParams = new SBCryptoProv.TElCPParameters();
            try
			{
                AdjustContextProps(vParams);
                // Same selection as in EncryptInit but for pkoDecrypt, with the context stored in
                // FContext for DecryptUpdate and DecryptFinal.
                FContext = GetSuitableCryptoProvider(SBPublicKeyCrypto.TSBPublicKeyOperation.pkoDecrypt, 29703, vParams).DecryptInit(
                    29703, 0,
                    FKeyMaterial.FKey, vParams, null, null);
			}
			finally
			{
				object tempObject12 = vParams;
				SBUtils.__Global.FreeAndNil(ref tempObject12);
				vParams = (SBCryptoProv.TElCPParameters)tempObject12;
			}
		}
		
		/// <summary>
		/// Mirrors EncryptUpdate: it queries the size, grows the spool, writes at the old end and
		/// trims to the reported length.
		/// </summary>
		protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
            int LDataLen = 0;
            int Len = 0;
            byte[] Tmp = null;
            SBCryptoProv.TElCustomCryptoProvider vProv = null;
            
            vProv = FContext.CryptoProvider;
            Len   = 0;
            vProv.DecryptUpdate(FContext, Buffer, Index, Size, ref Tmp, 0, ref Len, null, null, null);
            LDataLen = SBUtils.__Global.Length(FSpool);
            SBUtils.__Global.SetLength(ref FSpool, LDataLen + Len);

            vProv.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, LDataLen, ref Len, null, null, null);
            
            SBUtils.__Global.SetLength(ref FSpool, LDataLen + Len);
		}
		
		/// <summary>
		/// Appends the provider's final decrypted output, writes the whole spool and releases the
		/// context, as EncryptFinal does.
		/// </summary>
		protected internal override void DecryptFinal()
		{
			//var
            int Index = 0;
            int LDataLen = 0;
            byte[] Tmp = null;
            SBCryptoProv.TElCustomCryptoProvider LProv = null;

			//begin
            LProv = FContext.CryptoProvider;
            Index = 0;
            LProv.DecryptFinal(FContext, ref Tmp, 0, ref Index, null, null, null);
            LDataLen = SBUtils.__Global.Length(FSpool);
            SBUtils.__Global.SetLength(ref FSpool, LDataLen + Index);

            LProv.DecryptFinal(FContext, ref FSpool, LDataLen, ref Index, null, null, null);
            
            SBUtils.__Global.SetLength(ref FSpool, LDataLen + Index);
			this.WriteToOutput(FSpool, 0, SBUtils.__Global.Length(FSpool));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// Signing and verification always throw, and the key material must be TElDHKeyMaterial.
		/// For encryption and decryption the input may not exceed Bits &gt;&gt; 3 bytes. Example:
		/// with a 2048-bit key the limit is 256 bytes, so an InSize of 257 throws, and 256 is
		/// returned for every operation that passes the checks.
		/// </summary>
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, SBPublicKeyCrypto.TSBPublicKeyOperation Operation)
		{
			//var
			int Result;
			SBPublicKeyCrypto.TElDHPublicKeyCrypto _self = this;
			switch (Operation)
            {
                case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoVerify:
                case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoSign :
				{
					throw new EElPublicKeyCryptoError("Algorithm does not support signing");
				}
            }
            if (!(_self.KeyMaterial is SBPublicKeyCrypto.TElDHKeyMaterial))
            {
                throw new EElPublicKeyCryptoError("Bad key material");
            }
            if ((Operation == SBPublicKeyCrypto.TSBPublicKeyOperation.pkoEncrypt ||
                 Operation == SBPublicKeyCrypto.TSBPublicKeyOperation.pkoDecrypt) &&
                 (InSize > FKeyMaterial.Bits >> 3))
            {
                throw new EElPublicKeyCryptoError("Input is too long");
            }
            Result = FKeyMaterial.Bits >> 3;
			return Result;
		}
		
		/// <summary>
		/// These static helpers ask the metaclass singleton, so class-level and metaclass answers
		/// always agree.
		/// </summary>
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			//var
			bool Result;
			Result = SBPublicKeyCrypto.TElDHPublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(Alg);
			return Result;
		}
		
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			//var
			bool Result;
			Result = SBPublicKeyCrypto.TElDHPublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(OID);
			return Result;
		}
		
		protected internal static string GetName()
		{
			//var
			string Result;
			Result = SBPublicKeyCrypto.TElDHPublicKeyCrypto.MetaClass.fInstance.GetName();
			return Result;
		}
		
		protected internal static string GetDescription()
		{
			//var
			string Result;
			Result = SBPublicKeyCrypto.TElDHPublicKeyCrypto.MetaClass.fInstance.GetDescription();
			return Result;
		}
		
		/// <summary>
		/// A change requested while FBusy is set is ignored without raising an error.
		/// </summary>
		protected internal void SetCryptoType(SBDHCrypto.TSBDHPublicKeyCryptoType Value)
		{
			//begin
			if (FBusy)
			{
				//exit
				return;
			}
			FCryptoType = Value;
		}
		
		/// <summary>
		/// Reports encryption as supported; GetSupportsSigning reports signing as unsupported, in
		/// line with EstimateOutputSize rejecting sign and verify.
		/// </summary>
		protected internal override bool GetSupportsEncryption()
		{
			//var
			bool Result;
			//begin
            Result = true;
			return Result;
		}
		
		protected internal override bool GetSupportsSigning()
		{
			//var
			bool Result;
			//begin
            Result = false;
			return Result;
		}
		
		/// <summary>
		/// Ignored while busy; material that is not TElDHKeyMaterial throws, and otherwise the
		/// given object itself is stored.
		/// </summary>
		protected internal override void SetKeyMaterial(SBPublicKeyCrypto.TElPublicKeyMaterial Material)
		{
			//begin
			if (FBusy)
			{
				//exit
				return;
			}
			if (!(Material is SBPublicKeyCrypto.TElDHKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			FKeyMaterial = Material;
		}
		
		#endregion
		#region Initialization
		#endregion
		#region Finalization
		#endregion
		#endregion
	}
	//type
	#region Metaclass
	[SBTypes.PopulateAsyncMethods(true)]
	public partial class TElElGamalKeyMaterial : SBPublicKeyCrypto.TElPublicKeyMaterial
	{
		public new class MetaClass : SBPublicKeyCrypto.TElPublicKeyMaterial.MetaClass
		{
			/// <summary>
			/// Built once in the static constructor and returned by GetMetaClass.
			/// </summary>
			internal static readonly SBPublicKeyCrypto.TElElGamalKeyMaterial.MetaClass fInstance;
			
			#region Constructors
			public MetaClass() : base() {}
			
			static MetaClass()
			{
				fInstance = new SBPublicKeyCrypto.TElElGamalKeyMaterial.MetaClass();
			}
			#endregion
			
			#region Properties
			public static SBPublicKeyCrypto.TElElGamalKeyMaterial.MetaClass Instance
			{
				get { return fInstance; }
			}
			
			public override System.Type ActualType
			{
				get { return typeof(TElElGamalKeyMaterial); }
			}
			#endregion
			
			#region Methods
            public override object @new(SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new SBPublicKeyCrypto.TElElGamalKeyMaterial(Prov);
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new SBPublicKeyCrypto.TElElGamalKeyMaterial(Manager, Prov);
			}
			
			public override object @new()
			{
				return new SBPublicKeyCrypto.TElElGamalKeyMaterial();
			}
			#endregion
		}
		
		#region Constructors
		/// <summary>
		/// Reset sets the raw store format, then the provider creates the underlying key with the
		/// constant 29699, which every later property access uses.
		/// </summary>
		public TElElGamalKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
		{
			SBPublicKeyCrypto.TElElGamalKeyMaterial _self = this;
			_self.Reset();
			FKey = FProvider.CreateKey(29699, 0, null);
		}
		
		public TElElGamalKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			SBPublicKeyCrypto.TElElGamalKeyMaterial _self = this;
			_self.Reset();
			FKey = FProvider.CreateKey(29699, 0, null);
		}
		#endregion
		
		#region Methods and Functions
		public override void Destroy()
		{
			base.Destroy();
		}
		
		/// <summary>
		/// Rejects other material types. It releases the current key before replacing it with a
		/// clone made by the source key's own provider, then takes over the source's provider and
		/// manager.
		/// </summary>
		public override void Assign(SBCustomCrypto.TElKeyMaterial Source)
		{
			if (!(Source is SBPublicKeyCrypto.TElElGamalKeyMaterial))
            {
                throw new EElPublicKeyCryptoError("Invalid key material type");
            }
            FProvider.ReleaseKey(ref FKey);
            FKey = (Source as SBPublicKeyCrypto.TElElGamalKeyMaterial).FKey.CryptoProvider.
                CloneKey((Source as SBPublicKeyCrypto.TElElGamalKeyMaterial).FKey);
            FProvider = (Source as SBPublicKeyCrypto.TElElGamalKeyMaterial).FProvider;
            FProviderManager = (Source as SBPublicKeyCrypto.TElElGamalKeyMaterial).FProviderManager;
		}
		
		/// <summary>
		/// Builds fresh material on the same provider and runs Assign, so the copy gets its own
		/// cloned provider key.
		/// </summary>
		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			//var
			SBCustomCrypto.TElKeyMaterial Result;
			SBCustomCrypto.TElKeyMaterial NewMat;
			//begin
			NewMat = new SBPublicKeyCrypto.TElElGamalKeyMaterial(FProvider);
			NewMat.Assign(this);
			Result = NewMat;
			return Result;
		}
		
		/// <summary>
		/// Each slice is copied with CloneArray, so later changes to the caller's buffers do not
		/// affect the key. Setting X to an empty array discards any secret loaded before.
		/// </summary>
		public void LoadPublic(byte[] P, int PIndex, int PSize, byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.CloneArray(P, PIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.CloneArray(G, GIndex, GSize));
	        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, SBUtils.__Global.CloneArray(Y, YIndex, YSize));
	        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.EmptyArray());
		}
		
		/// <summary>
		/// Sets all four components, each copied from the given slice of its buffer.
		/// </summary>
		public void LoadSecret(byte[] P, int PIndex, int PSize, byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize, byte[] X, int XIndex, int XSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.CloneArray(P, PIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.CloneArray(G, GIndex, GSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, SBUtils.__Global.CloneArray(Y, YIndex, YSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.CloneArray(X, XIndex, XSize));
		}
		
		/// <summary>
		/// Exports in two passes: first to learn the length, then into a buffer of that length. A
		/// Size of 0 is a size query that returns the length and copies nothing. Example: a
		/// 300-byte export with Size 256 throws, while Size 512 copies 300 bytes at Index and sets
		/// Size to 300.
		/// </summary>
		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			//var
			int Len;
			byte[] Tmp = null;
			byte[] TmpKey = null;
			//begin
			Len = 0;
			FKey.ExportPublic(ref Tmp, 0, ref Len, null);
			SBUtils.__Global.SetLength(ref TmpKey, Len);
			FKey.ExportPublic(ref TmpKey, 0, ref Len, null);
			SBUtils.__Global.SetLength(ref TmpKey, Len);
			if (Size == 0)
			{
				Size = SBUtils.__Global.Length(TmpKey);
				//exit
				return;
			}
			if (Size < SBUtils.__Global.Length(TmpKey))
			{
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
            Size = SBUtils.__Global.Length(TmpKey);
			SBUtils.__Global.SBMove(TmpKey, 0, Buffer, Index, Size);
		}
		
		/// <summary>
		/// Same two-pass export and size handling as SavePublic, but it exports the secret form of
		/// the key.
		/// </summary>
		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			//var
			int Len;
			byte[] Tmp = null;
			byte[] TmpKey = null;
			//begin
			Len = 0;
			FKey.ExportSecret(ref Tmp, 0, ref Len, null);
			SBUtils.__Global.SetLength(ref TmpKey, Len);
			FKey.ExportSecret(ref TmpKey, 0, ref Len, null);
			SBUtils.__Global.SetLength(ref TmpKey, Len);
			if (Size == 0)
			{
				Size = SBUtils.__Global.Length(TmpKey);
				//exit
				return;
			}
			if (Size < SBUtils.__Global.Length(TmpKey))
			{
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
            Size = SBUtils.__Global.Length(TmpKey);
            SBUtils.__Global.SBMove(TmpKey, 0, Buffer, Index, Size);
		}
		
		/// <summary>
		/// Clears the key, then parses the ElGamalKeyValue element into an array ordered as
		/// LoadSecret takes it: P, G, Y and X in entries 0 to 3.
		/// </summary>
		public override void LoadFromXML(string Str)
		{
			byte[][] Arr = null;
			SBPublicKeyCrypto.TElElGamalKeyMaterial _self = this;
			_self.Clear();
			Arr = SBPublicKeyCrypto.__Global.ParseXmlString(Str, "ElGamalKeyValue", SBPublicKeyCrypto.__Global.xmlElGamalParamNames);
			// Anything other than exactly six parsed entries is rejected.
			if (SBUtils.__Global.Length(Arr) != 6)
			{
				throw new EElPublicKeyCryptoError("Invalid XML string");
			}
			// When entry 1 or 2 is empty, entry 4 or 5 respectively is used in its place before
			// validation.
			if (SBUtils.__Global.Length(Arr[1]) == 0)
			{
				Arr[1] = Arr[4];
			}
			if (SBUtils.__Global.Length(Arr[2]) == 0)
			{
				Arr[2] = Arr[5];
			}
			// P, G and Y must all be non-empty after the fallbacks, or the string is rejected.
			if (SBUtils.__Global.Length(Arr[0]) == 0 || 
				SBUtils.__Global.Length(Arr[1]) == 0 || 
				SBUtils.__Global.Length(Arr[2]) == 0)
			{
				throw new EElPublicKeyCryptoError("Invalid XML string");
			}
			// A non-empty X loads a secret key; otherwise only the public components are loaded.
			if (SBUtils.__Global.Length(Arr[3]) > 0)
			{
				_self.LoadSecret(Arr[0], 0, SBUtils.__Global.Length(Arr[0]), Arr[1], 0, SBUtils.__Global.Length(Arr[1]), 
					Arr[2], 0, SBUtils.__Global.Length(Arr[2]), Arr[3], 0, SBUtils.__Global.Length(Arr[3]));
			}
			else
			{
				_self.LoadPublic(Arr[0], 0, SBUtils.__Global.Length(Arr[0]), Arr[1], 0, SBUtils.__Global.Length(Arr[1]), 
					Arr[2], 0, SBUtils.__Global.Length(Arr[2]));
			}
		}
		
		/// <summary>
		/// Writes X only when asked and when a secret is present. Otherwise it writes P, G and Y if
		/// the key has its public part, and returns an empty string if it has neither. Every value
		/// is base64.
		/// </summary>
		public override string SaveToXML(bool IncludePrivateKey = false)
		{
			//var
			string Result;
			SBPublicKeyCrypto.TElElGamalKeyMaterial _self = this;
			Result = "";
			if (IncludePrivateKey && _self.SecretKey)
			{
				Result = String.Format("<ElGamalKeyValue><P>{0}</P><G>{1}</G><Y>{2}</Y><X>{3}</X></ElGamalKeyValue>", 
					SBUtils.__Global.ConvertToBase64String(_self.P), SBUtils.__Global.ConvertToBase64String(_self.G), 
					SBUtils.__Global.ConvertToBase64String(_self.Y), SBUtils.__Global.ConvertToBase64String(_self.X));
			}
			else
			{
				if (_self.PublicKey)
				{
					Result = String.Format("<ElGamalKeyValue><P>{0}</P><G>{1}</G><Y>{2}</Y></ElGamalKeyValue>", 
						SBUtils.__Global.ConvertToBase64String(_self.P), SBUtils.__Global.ConvertToBase64String(_self.G), 
						SBUtils.__Global.ConvertToBase64String(_self.Y));
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Returns false for other material types or when only one side has a public part. When
		/// both keys hold secrets and PublicOnly is false, it defers to the provider key's Equals;
		/// otherwise it compares G, P and Y byte by byte.
		/// </summary>
		public override bool Equals(SBCustomCrypto.TElKeyMaterial Source, bool PublicOnly)
		{
			//var
			byte[] A = null;
			byte[] B = null;
			bool Result;
			Result = false;
			SBUtils.__Global.SetLength(ref A, 0);
			SBUtils.__Global.SetLength(ref B, 0);
			if (!(Source is SBPublicKeyCrypto.TElElGamalKeyMaterial))
				//begin
				//exit
				return Result;
			if (Key.IsPublic != Source.Key.IsPublic)
				//begin
				//exit
				return Result;
			if (Key.IsSecret && Source.Key.IsSecret && 
				!PublicOnly)
            {
				Result = Key.Equals(Source.Key, false, null);
                return Result;
			}
			Result = true;
			A = (Source as SBPublicKeyCrypto.TElElGamalKeyMaterial).GetG();
			B = GetG();
			// A length mismatch gives false, and because each later check also needs Result to be
			// true, one mismatch keeps the result false.
			if (Result && SBUtils.__Global.Length(A) == SBUtils.__Global.Length(B))
			{
				Result = SBUtils.__Global.CompareMem(B, 0, A, 0, SBUtils.__Global.Length(B));
			}
			else
				Result = false;
			A = (Source as SBPublicKeyCrypto.TElElGamalKeyMaterial).GetP();
			B = GetP();
			if (Result && SBUtils.__Global.Length(A) == SBUtils.__Global.Length(B))
			{
				Result = SBUtils.__Global.CompareMem(B, 0, A, 0, SBUtils.__Global.Length(B));
			}
			else
				Result = false;
			A = (Source as SBPublicKeyCrypto.TElElGamalKeyMaterial).GetY();
			B = GetY();
			if (Result && SBUtils.__Global.Length(A) == SBUtils.__Global.Length(B))
			{
				Result = SBUtils.__Global.CompareMem(B, 0, A, 0, SBUtils.__Global.Length(B));
			}
			else
				Result = false;
			// Releases the local component copies before the result is returned.
			SBUtils.__Global.ReleaseArrays(ref A, ref B);
			return Result;
		}
		
		public override void ClearSecret()
		{
			FKey.ClearSecret();
		}
		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}
		public override SBPublicKeyCrypto.TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return SBPublicKeyCrypto.TElElGamalKeyMaterial.MetaClass.fInstance;
		}
		#endregion
		
		#region Properties
		public byte[] P 
		{
			get 
			{
				SBPublicKeyCrypto.TElElGamalKeyMaterial _self = this;
				return _self.GetP();
			}
		}
		public byte[] G 
		{
			get 
			{
				SBPublicKeyCrypto.TElElGamalKeyMaterial _self = this;
				return _self.GetG();
			}
		}
		public byte[] Y 
		{
			get 
			{
				SBPublicKeyCrypto.TElElGamalKeyMaterial _self = this;
				return _self.GetY();
			}
		}
		public byte[] X 
		{
			get 
			{
				SBPublicKeyCrypto.TElElGamalKeyMaterial _self = this;
				return _self.GetX();
			}
		}
		#endregion
		#region Internal
		/// <summary>
		/// Sets the raw store format; both constructors call this before they create the provider
		/// key.
		/// </summary>
		protected internal void Reset()
		{
			FStoreFormat = SBCustomCrypto.TSBKeyStoreFormat.ksfRaw;
		}
		
		/// <summary>
		/// Key generation is passed straight to the provider key with the requested bit count.
		/// </summary>
		protected internal override void InternalGenerate(int Bits)
		{
			//var
			SBUtils.TSBProgressFunc Func;

			if (FWorkingThread != null)
			{
				Func = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
			}
			else
				Func = null;
			
			FKey.Generate(Bits, null, null, null);
		}
		
		/// <summary>
		/// Validity and bit size come directly from the provider key.
		/// </summary>
		protected override bool GetValid()
		{
			//var
			bool Result;
			Result = FKey.IsValid;
			return Result;
		}
		
		protected override int GetBits()
		{
			//var
			int Result;
			Result = FKey.Bits;
			return Result;
		}
		
		/// <summary>
		/// P, G, Y and X are read as key properties of the provider key, and the public properties
		/// route through these getters.
		/// </summary>
		protected internal byte[] GetP()
		{
			//var
			byte[] Result;
			Result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, null);
			return Result;
		}
		
		protected internal byte[] GetG()
		{
			//var
			byte[] Result;
			Result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, null);
			return Result;
		}
		
		protected internal byte[] GetY()
		{
			//var
			byte[] Result;
			Result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, null);
			return Result;
		}
		
		protected internal byte[] GetX()
		{
			//var
			byte[] Result;
			Result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, null);
			return Result;
		}
		
		#endregion
		#region Initialization
		#endregion
		#region Finalization
		#endregion
	}
	#endregion
	//type
	#region Metaclass
	#endregion
	#endregion
	#endregion

}
