/*
 * Signs and verifies with GOST R 34.10-1994 by handing the work to a crypto provider chosen
 * through the base class. SignInit or VerifyInit empties FSpool, builds a list of context
 * properties and opens a provider context in FContext. The Update methods then stream data into
 * that context, and the Final methods gather whatever the provider emits into FSpool before
 * releasing the context. An Init call must therefore come before Update and Final, which read
 * FContext.CryptoProvider. A nested MetaClass singleton answers the static queries about supported
 * algorithms, name and description, and builds instances.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBTypes;
using SBCustomCrypto;

namespace SBPublicKeyCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[PopulateAsyncMethodsAttribute(true)]
	public partial class TElGOST94PublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Collects provider output across one sign or verify session. Each Init empties it and
		/// each Update or Final call appends to its end, so SignFinal can write the whole signature
		/// in one piece.
		/// </summary>
		protected internal byte[] FSpool;

	protected internal override void AdjustContextProps(SBCryptoProv.TElCPParameters Params)
	{
		base.AdjustContextProps(Params);
		// Runs after the base properties are added, so the hash algorithm, given as the OID of
		// FHashAlg, is in the list the provider sees when the context is opened.
		Params.Add(SBCryptoProv.Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.Global.GetOIDByHashAlgorithm(FHashAlg), 0);
	}

	protected internal override void SignInit(bool Detached)
	{
		// Signing only needs key material to be present; VerifyInit also checks for a public key,
		// but no such check is made here.
		if (FKeyMaterial == null)
		{
			throw new EElPublicKeyCryptoError("Bad key material");
		}
		// Drops output left from an earlier session so the new signature starts at offset zero.
		SBUtils.Global.SetLength(ref FSpool, 0);
		SBCryptoProv.TElCPParameters Params = new SBCryptoProv.TElCPParameters();
		try
		{
			AdjustContextProps(Params);
			TSBPublicKeyOperation Op;
			if (Detached)
			{
				Op = TSBPublicKeyOperation.pkoSignDetached;
			}
			else
			{
				Op = TSBPublicKeyOperation.pkoSign;
			}

			// Picks a provider able to perform Op for algorithm 29700 under these properties and
			// keeps the context it opens. Every later Update and Final call goes through
			// FContext.CryptoProvider.
			FContext = GetSuitableCryptoProvider(Op, 29700, Params).SignInit(29700, FKeyMaterial.FKey, Detached, Params, null, null);
		}
		finally
		{
			// Params lives only for this init call. It is freed whether or not opening the context
			// throws, and the local is then reset from the nulled object.
			object ParamsObj = Params;
			SBUtils.Global.FreeAndNil(ref ParamsObj);
			Params = (SBCryptoProv.TElCPParameters)ParamsObj;
		}
	}

	protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
	{
		int Index2, OutSize = 0;
		byte[] Temp = null;
		SBCryptoProv.TElCustomCryptoProvider Prov = FContext.CryptoProvider;
		// The first pass, with a null buffer, only asks the provider how many bytes this chunk
		// produces, reported in OutSize.
		Prov.SignUpdate(FContext, Buffer, Index, Size, ref Temp, 0, ref OutSize, null, null, null);
		Index2 = (FSpool != null) ? FSpool.Length : 0;
		// Grows FSpool by the reported size so the second pass can write at the old end. For
		// example, 10 bytes held and 64 reported gives 74.
		SBUtils.Global.SetLength(ref FSpool, Index2 + OutSize);
		Prov.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, Index2, ref OutSize, null, null, null);
		// Trims FSpool to what the second pass actually wrote, so it ends at 10 plus that count
		// rather than keeping reserved bytes that were not filled.
		SBUtils.Global.SetLength(ref FSpool, Index2 + OutSize);
	}

	protected internal override void SignFinal()
	{
		int Index, OutSize = 0;
		byte[] Temp = null;
		SBCryptoProv.TElCustomCryptoProvider Prov = FContext.CryptoProvider;
		// Uses the same two-pass sizing as SignUpdate: query the size, grow, write at the old end,
		// then trim.
		Prov.SignFinal(FContext, ref Temp, 0, ref OutSize, null, null, null);
		Index = (FSpool != null) ? FSpool.Length : 0;
		SBUtils.Global.SetLength(ref FSpool, Index + OutSize);
		Prov.SignFinal(FContext, ref FSpool, Index, ref OutSize, null, null, null);
		SBUtils.Global.SetLength(ref FSpool, Index + OutSize);
		// Writes the whole spool, including output from earlier Update calls, as the result. An
		// empty spool writes zero bytes.
		WriteToOutput(FSpool, 0, (FSpool != null) ? FSpool.Length : 0);
		// Releasing the context ends the session, so a new SignInit is needed before signing
		// again.
		FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
	}

	protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
	{
		if (FKeyMaterial == null)
		{
			throw new EElPublicKeyCryptoError("Bad key material");
		}
		// Verification also requires the key material to report a public key; without one, the
		// same error as for missing material is raised.
		if (!FKeyMaterial.PublicKey)
		{
			throw new EElPublicKeyCryptoError("Bad key material");
		}
		SBUtils.Global.SetLength(ref FSpool, 0);
		SBCryptoProv.TElCPParameters Params = new SBCryptoProv.TElCPParameters();
		try
		{
			AdjustContextProps(Params);
			TSBPublicKeyOperation Op;
			if (Detached)
			{
				Op = TSBPublicKeyOperation.pkoVerifyDetached;
			}
			else
			{
				Op = TSBPublicKeyOperation.pkoVerify;
			}
			// The signature goes to the provider here, at init, so the Update calls only stream
			// the signed data.
			FContext = GetSuitableCryptoProvider(Op, 29700, Params).VerifyInit(29700, FKeyMaterial.FKey, Signature, Index, SigSize, Params, null, null);
		}
		finally
		{
			object ParamsObj = Params;
			SBUtils.Global.FreeAndNil(ref ParamsObj);
			Params = (SBCryptoProv.TElCPParameters)ParamsObj;
		}
	}

	protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
	{
		int Index2, OutSize = 0;
		byte[] Temp = null;
		SBCryptoProv.TElCustomCryptoProvider Prov = FContext.CryptoProvider;
		Prov.VerifyUpdate(FContext, Buffer, Index, Size, ref Temp, 0, ref OutSize, null, null, null);
		Index2 = (FSpool != null) ? FSpool.Length : 0;
		SBUtils.Global.SetLength(ref FSpool, Index2 + OutSize);
		Prov.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, Index2, ref OutSize, null, null, null);
		SBUtils.Global.SetLength(ref FSpool, Index2 + OutSize);
	}

	protected internal override TSBPublicKeyVerificationResult VerifyFinal()
	{
		int Index, OutSize = 0, RetVal;
		byte[] Temp = null;
		SBCryptoProv.TElCustomCryptoProvider Prov = FContext.CryptoProvider;
		// Gathers provider output with the same size-then-write pattern. The return value of the
		// second call carries the verdict.
		Prov.VerifyFinal(FContext, ref Temp, 0, ref OutSize, null, null, null);
		Index = (FSpool != null) ? FSpool.Length : 0;
		SBUtils.Global.SetLength(ref FSpool, Index + OutSize);
		RetVal = Prov.VerifyFinal(FContext, ref FSpool, Index, ref OutSize, null, null, null);
		SBUtils.Global.SetLength(ref FSpool, Index + OutSize);
		TSBPublicKeyVerificationResult Result;
		// Maps the provider's code: 0 is success, 1 is an invalid signature and 2 is key not
		// found. Any other value, negative ones included, becomes a generic failure.
		switch (RetVal)
		{
			case 0:
				Result = TSBPublicKeyVerificationResult.pkvrSuccess;
				break;
			case 1:
				Result = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
				break;
			case 2:
				Result = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
				break;
			default:
				Result = TSBPublicKeyVerificationResult.pkvrFailure;
				break;
		}
		// The context is released after the verdict is mapped and before returning, so a new
		// VerifyInit can start a fresh session.
		FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		return Result;
	}

	protected internal static bool IsAlgorithmSupported(int Alg)
	{
		// These static forwarders go to the MetaClass singleton, so callers can query support,
		// name and description without an instance.
		return TElGOST94PublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(Alg);
	}

	protected internal static bool IsAlgorithmSupported(byte[] OID)
	{
		return TElGOST94PublicKeyCrypto.MetaClass.fInstance.IsAlgorithmSupported(OID);
	}

	protected internal static string GetName()
	{
		return TElGOST94PublicKeyCrypto.MetaClass.fInstance.GetName();
	}

	protected internal static string GetDescription()
	{
		return TElGOST94PublicKeyCrypto.MetaClass.fInstance.GetDescription();
	}

	/// <summary>
	/// Restores defaults: input is treated as an already computed hash, input and output are
	/// binary, and FHashAlg goes back to 28940, the value the constructors also set.
	/// </summary>
	protected internal void Reset()
	{
		FInputIsHash = true;
		FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
		FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
		FHashAlg = 28940;
	}

	protected internal override bool GetSupportsEncryption()
	{
		bool Result = false;
		return Result;
	}

	protected internal override bool GetSupportsSigning()
	{
		bool Result = true;
		return Result;
	}

	/// <summary>
	/// While FBusy is set, a new key is ignored without error, so an operation in progress keeps
	/// its key. Material of any other type is rejected.
	/// </summary>
	protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
	{
		if (FBusy)
		{
			return;
		}
		if (! (Material is TElGOST94KeyMaterial))
		{
			throw new EElPublicKeyCryptoError("Invalid key material type");
		}
		FKeyMaterial = Material;
	}

	public TElGOST94PublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
	{
		// The check goes through GetMetaClass, so only identifiers accepted by
		// MetaClass.IsAlgorithmSupported get past construction.
		if (!((TElGOST94PublicKeyCrypto.MetaClass)GetMetaClass()).IsAlgorithmSupported(OID))
		{
			throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
		}
		FHashAlg = 28940;
	}

	public TElGOST94PublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
	{
		if (!((TElGOST94PublicKeyCrypto.MetaClass)GetMetaClass()).IsAlgorithmSupported(Alg))
		{
			throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
		}
		FHashAlg = 28940;
	}

	/// <summary>
	/// Delegates with algorithm 29700, which IsAlgorithmSupported accepts, so the algorithm check
	/// in the called constructor passes.
	/// </summary>
	public TElGOST94PublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(29700, CryptoProvider)
	{
	}

	public TElGOST94PublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
	{
		if (!((TElGOST94PublicKeyCrypto.MetaClass)GetMetaClass()).IsAlgorithmSupported(OID))
		{
			throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
		}
		FHashAlg = 28940;
	}

	public TElGOST94PublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
	{
		if (!((TElGOST94PublicKeyCrypto.MetaClass)GetMetaClass()).IsAlgorithmSupported(Alg))
		{
			throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
		}
		FHashAlg = 28940;
	}

	public TElGOST94PublicKeyCrypto(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider)
	{
	}

	public override void Destroy()
	{
		base.Destroy();
	}

    public override TElPublicKeyCrypto.MetaClass GetMetaClass() { return TElGOST94PublicKeyCrypto.MetaClass.fInstance; }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class MetaClass : TElPublicKeyCrypto.MetaClass
    {
      /// <summary>
      /// A single shared instance is created at type initialisation. GetMetaClass, Instance and the
      /// outer static forwarders all return or use it.
      /// </summary>
      internal static readonly TElGOST94PublicKeyCrypto.MetaClass fInstance = new TElGOST94PublicKeyCrypto.MetaClass();

      public MetaClass()
      {
      }

      public static TElGOST94PublicKeyCrypto.MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType { get { return typeof(SBPublicKeyCrypto.TElGOST94PublicKeyCrypto); } }

      static MetaClass()
      {
      }

      protected internal override bool IsAlgorithmSupported(int Alg)
      {
        // Only the two algorithm values 25 and 29700 are accepted.
        bool Result = ((Alg == 25) || (Alg == 29700));
        return Result;
      }

      protected internal override bool IsAlgorithmSupported(byte[] OID)
      {
        // Maps the OID to an algorithm value and reuses the integer check, so an OID passes
        // exactly when its mapped value is 25 or 29700.
        bool Result = IsAlgorithmSupported(SBConstants.Global.GetAlgorithmByOID(OID, false));
        return Result;
      }

      protected internal override string GetName()
      {
        string Result = "GOST R 34.10-1994";
        return Result;
      }

      protected internal override string GetDescription()
      {
        string Result = "Implements GOST 34.10-94 digital signature operations.";
        return Result;
      }

        /// <summary>
        /// These factory overloads mirror the outer constructors, so code holding only the
        /// metaclass can create instances.
        /// </summary>
        public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
        {
            return new TElGOST94PublicKeyCrypto(OID, CryptoProvider);
        }

        public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
        {
            return new TElGOST94PublicKeyCrypto(Alg, CryptoProvider);
        }

        public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
        {
            return new TElGOST94PublicKeyCrypto(CryptoProvider);
        }

        public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
        {
            return new TElGOST94PublicKeyCrypto(OID, Manager, CryptoProvider);
        }

        public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
        {
            return new TElGOST94PublicKeyCrypto(Alg, Manager, CryptoProvider);
        }

        public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
        {
            return new TElGOST94PublicKeyCrypto(Manager, CryptoProvider);
        }

        public override object @new()
        {
            return new TElGOST94PublicKeyCrypto();
        }
    }
	}
}
