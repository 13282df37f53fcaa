/*
 * Wraps a provider key object, held in FKey, that carries elliptic-curve Q and D values and GOST R
 * 34.10 parameter sets, and reads and writes each of these as a key property. Both constructors
 * reset the storage format to raw and then ask the provider for a new key of type 29706, so FKey
 * exists before any other member runs. LoadParameters and SaveParameters move the parameter sets
 * between the key and a GOST 34.10 algorithm identifier. Raw key bytes are imported, exported,
 * compared and cleared by the provider key itself. A nested MetaClass singleton builds instances
 * by type.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBTypes;
using SBAlgorithmIdentifier;
using SBCustomCrypto;
using SBCryptoProv;
using SBPublicKeyCrypto;

namespace SBPublicKeyCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[PopulateAsyncMethodsAttribute(true)]
	public partial class TElGOST2001KeyMaterial : TElPublicKeyMaterial
    {

		protected internal void Reset()
		{
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}

		protected internal override void InternalGenerate(int Bits)
		{
            SBUtils.TSBProgressFunc ProgressCallback;
            if (FWorkingThread != null)
			{
				// When generation runs on a worker thread, that thread's progress handler is
				// passed on to the provider; otherwise no callback is given.
				ProgressCallback = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
			}
			else
			{
				ProgressCallback = null;
			}

			// Bits is passed to the provider unchanged; Generate passes 0.
			FKey.Generate(Bits, null, ProgressCallback, null);
		}

		protected override int GetBits()
		{
			int Result = FKey.Bits;
			return Result;
		}

		protected override bool GetValid()
		{
			bool Result = FKey.IsValid;
			return Result;
		}

		protected internal byte[] GetQ()
		{
			// Q and D pass an empty array as the second argument of GetKeyProp, while the
			// parameter-set getters below pass null.
			byte[] Result = FKey.GetKeyProp(SBCryptoProv.Global.SB_KEYPROP_EC_Q, SBUtils.Global.EmptyArray());
			return Result;
		}

		protected internal void SetQ(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.Global.SB_KEYPROP_EC_Q, Value);
		}

		protected internal byte[] GetD()
		{
			byte[] Result = FKey.GetKeyProp(SBCryptoProv.Global.SB_KEYPROP_EC_D, SBUtils.Global.EmptyArray());
			return Result;
		}

		protected internal void SetD(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.Global.SB_KEYPROP_EC_D, Value);
		}

		protected internal byte[] GetParamSet()
		{
			byte[] Result = FKey.GetKeyProp(SBCryptoProv.Global.SB_KEYPROP_GOST_R3410_PARAMSET, null);
			return Result;
		}

		protected internal void SetParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.Global.SB_KEYPROP_GOST_R3410_PARAMSET, Value);
		}

		protected internal byte[] GetDigestParamSet()
		{
			byte[] Result = FKey.GetKeyProp(SBCryptoProv.Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, null);
			return Result;
		}

		protected internal void SetDigestParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, Value);
		}

		protected internal byte[] GetEncryptionParamSet()
		{
			byte[] Result = FKey.GetKeyProp(SBCryptoProv.Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET, null);
			return Result;
		}

		protected internal void SetEncryptionParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET, Value);
		}

		public TElGOST2001KeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29706, 0, null);
		}

		public TElGOST2001KeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29706, 0, null);
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Each property forwards to its Get or Set helper, so every read and write goes straight
		/// to the provider key with no copy kept in this object.
		/// </summary>
		public byte[] Q
		{
			get
			{
				byte[] Result = GetQ();
				return Result;
			}
			set
			{
				SetQ(value);
			}
		}

		public byte[] D
		{
			get
			{
				byte[] Result = GetD();
				return Result;
			}
			set
			{
				SetD(value);
			}
		}

		public byte[] ParamSet
		{
			get
			{
				byte[] Result = GetParamSet();
				return Result;
			}
			set
			{
				SetParamSet(value);
			}
		}

		public byte[] DigestParamSet
		{
			get
			{
				byte[] Result = GetDigestParamSet();
				return Result;
			}
			set
			{
				SetDigestParamSet(value);
			}
		}

		public byte[] EncryptionParamSet
		{
			get
			{
				byte[] Result = GetEncryptionParamSet();
				return Result;
			}
			set
			{
				SetEncryptionParamSet(value);
			}
		}

		public override void Assign(TElKeyMaterial Source)
		{
			// Rejects other material types before touching FKey, so a failed type check leaves the
			// current key in place.
			if (! (Source is TElGOST2001KeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Invalid key material type");
			}

			// The old key is released through this object's provider and replaced by a copy made
			// by the source key's own provider.
			FProvider.ReleaseKey(ref FKey);
            FKey = ((Source as TElGOST2001KeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElGOST2001KeyMaterial).FKey));
		}

		public virtual void Generate()
		{
            InternalGenerate(0);
		}

		public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			// A combined hash-with-signature identifier is accepted and leaves the key unchanged.
			// Any identifier that is neither this kind nor a GOST 34.10 identifier is rejected.
			if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElGOST3411WithGOST3410AlgorithmIdentifier)
            {
                return;
            }
            if (!(AlgorithmIdentifier is SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier))
            {
                throw new EElPublicKeyCryptoError("Invalid key parameters");
            }
            
			// All three parameter sets are copied from the identifier into the key: public-key,
			// then digest, then encryption.
			ParamSet = (AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).PublicKeyParamSet;
			DigestParamSet = (AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).DigestParamSet;
			EncryptionParamSet = (AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).EncryptionParamSet;
		}

		public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			// Unlike LoadParameters, this method has no early return for the combined
			// hash-with-signature identifier, so it accepts only a GOST 34.10 identifier.
			if (!(AlgorithmIdentifier is SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier))
			{
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			}

			(AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).PublicKeyParamSet = ParamSet;

			(AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).DigestParamSet = DigestParamSet;

			(AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).EncryptionParamSet = EncryptionParamSet;
		}

		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			// Import and export are done entirely by the provider key, with Buffer, Index and Size
			// passed through as they are.
			FKey.ImportSecret(Buffer, Index, Size, null);
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportPublic(Buffer, Index, Size, null);
		}

		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		public override TElKeyMaterial Clone()
		{
			// Builds a fresh material on the same provider; Assign then releases that new object's
			// key and replaces it with a copy of this one's key.
			TElKeyMaterial Result = new TElGOST2001KeyMaterial(FProvider);

			Result.Assign(this);
			return Result;
		}

        public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			// The comparison is done by the provider key against Source.Key, with PublicOnly
			// passed through.
			bool Result = FKey.Equals(Source.Key, PublicOnly, null);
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

        public override TElPublicKeyMaterial.MetaClass GetMetaClass() { return TElGOST2001KeyMaterial.MetaClass.fInstance; }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public new class MetaClass : TElPublicKeyMaterial.MetaClass
        {
          /// <summary>
          /// This shared singleton is returned by Instance and by GetMetaClass.
          /// </summary>
          static internal readonly TElGOST2001KeyMaterial.MetaClass fInstance = new TElGOST2001KeyMaterial.MetaClass();

          public MetaClass()
            {
            }

          public static TElGOST2001KeyMaterial.MetaClass Instance { get { return fInstance; } }

          public override System.Type ActualType { get { return typeof(SBPublicKeyCrypto.TElGOST2001KeyMaterial); } }

          static MetaClass()
            {
            }

            /// <summary>
            /// These factories mirror the constructors, so code holding only the metaclass can
            /// create key material.
            /// </summary>
            public override object @new(SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new TElGOST2001KeyMaterial(Prov);
            }

            public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new TElGOST2001KeyMaterial(Manager, Prov);
            }

            public override object @new()
            {
                return new TElGOST2001KeyMaterial();
            }
        }
	}
}
