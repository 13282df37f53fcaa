/*
 * Runs ElGamal sign, verify, encrypt and decrypt operations by handing each to a crypto provider
 * context and collecting the provider's output in a shared spool buffer. Each operation follows
 * Init, then any number of Update calls, then Final: Init checks the key material, empties the
 * spool and opens a context, Update appends output, and Final appends the last bytes, writes the
 * whole spool out and releases the context. EncodeResult and DecodeResult pack two values into one
 * blob and split them again. A second class, TElSRPKeyMaterial, holds an SRP context and exposes
 * its big-integer fields as byte arrays.
 */
using System;
using System.Runtime.InteropServices;
using SBElgamal;
using SBStrUtils;
using SBUtils;
using SBCryptoProv;
using SBConstants;
namespace SBPublicKeyCrypto
{
	[SBTypes.PopulateAsyncMethods(true)][StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]public partial class TElElGamalPublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Output gathered from every Update and Final call of the current operation; Init empties
		/// it and Final writes it out, so it only ever holds one operation's output.
		/// </summary>
		protected internal byte[] FSpool;
		/// <summary>
		/// Passed as the algorithm to every provider lookup and context call; the metaclass also
		/// accepts it as a constructor argument.
		/// </summary>
		private const int ElgamalKeyAlgorithm = 29699;
		private const int ElgamalCertAlgorithm = 14;
		private const int Sha1HashAlgorithm = 28929;
		/// <summary>
		/// Runs after the base class has filled its properties, so the hash setting is added to
		/// whatever the base put in.
		/// </summary>
		protected internal override void  AdjustContextProps(TElCPParameters Params)
		{
			base.AdjustContextProps(Params);
			// The OID is looked up from FHashAlg each time, so a hash change made before Init
			// reaches the provider.
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlg), 0);
		}
		
		protected internal override void  SignInit(bool Detached)
		{
			if (FKeyMaterial == null)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}

			// Resets the spool so output from an earlier operation is not prepended to this
			// signature.
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters Params = new TElCPParameters();
			try
			{
				AdjustContextProps(Params);
				TSBPublicKeyOperation Operation;
				// The detached flag picks the operation used for provider selection and is also
				// passed on to the context.
				if (Detached)
					Operation = SBPublicKeyCrypto.TSBPublicKeyOperation.pkoSignDetached;
				else
					Operation = SBPublicKeyCrypto.TSBPublicKeyOperation.pkoSign;
				
				// The context stored here is the one every later SignUpdate and SignFinal works
				// through.
				FContext = GetSuitableCryptoProvider(Operation, ElgamalKeyAlgorithm, Params).SignInit(ElgamalKeyAlgorithm, FKeyMaterial.FKey, Detached, Params, null, null);
			}
			finally
			{
				// Runs even if provider lookup or SignInit throws, so the parameter list is
				// released either way.
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}
		
		/// <summary>
		/// Appends the provider's output for this input chunk to the spool, leaving everything
		/// gathered earlier in place.
		/// </summary>
		protected internal override void  SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int i, j;
			byte[] TempBuf;
			TempBuf = null;
			
			var o = FContext.CryptoProvider;
			j = 0;
			// Given a null buffer with no space, this call is used to learn in j how many bytes
			// the output for this chunk needs.
			o.SignUpdate(FContext, Buffer, Index, Size, ref TempBuf, 0, ref j, null, null, null);
			
			// i is the current spool length, and new output is written from there on. Example:
			// with 40 bytes already spooled and j = 20, the spool grows to 60 and the provider
			// writes at 40.
			i = (FSpool != null)?((Array) FSpool).Length:0;
			SBUtils.__Global.SetLength(ref FSpool, i + j);
			
			// Second call with the same input, this time writing into the grown spool; j comes
			// back as the number of bytes actually written.
			o.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, i, ref j, null, null, null);
			// Trims the spool to the real end, because the written count can be smaller than the
			// size first reported.
			SBUtils.__Global.SetLength(ref FSpool, i + j);
		}
		
		/// <summary>
		/// The same two-call sizing as SignUpdate, followed by output and context release; after
		/// this call FContext can no longer be used until the next Init.
		/// </summary>
		protected internal override void  SignFinal()
		{
			int Index, j;
			byte[] TempBuf;
			TempBuf = null;
			
			var o = FContext.CryptoProvider;
			Index = 0;
			o.SignFinal(FContext, ref TempBuf, 0, ref Index, null, null, null);
			
			j = (FSpool != null)?((Array) FSpool).Length:0;
			SBUtils.__Global.SetLength(ref FSpool, j + Index);
			
			o.SignFinal(FContext, ref FSpool, j, ref Index, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, j + Index);
			
			// The whole spool, including output from earlier Update calls, is written in one go
			// only here.
			this.WriteToOutput(FSpool, 0, (FSpool != null)?((Array) FSpool).Length:0);
			// Releasing through the context's own provider matches the provider that created it in
			// SignInit.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		protected internal override void  EncryptInit()
		{
			if (FKeyMaterial == null)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			// Encryption needs the public part of the key; material without it is rejected before
			// any context is made.
			if (! FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters Params = new TElCPParameters();
			try
			{
				AdjustContextProps(Params);
				// Opens the context through a provider chosen for encryption with this algorithm
				// and the hash set in Params.
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoEncrypt, ElgamalKeyAlgorithm, Params).EncryptInit(ElgamalKeyAlgorithm, 0, FKeyMaterial.FKey, Params, null, null);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}
		
		/// <summary>
		/// Follows the same two-call sizing as SignUpdate, appending encrypted output to the spool.
		/// </summary>
		protected internal override void  EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int i, j;
			byte[] TempBuf;
			TempBuf = null;

			var o = FContext.CryptoProvider;
			j = 0;
			o.EncryptUpdate(FContext, Buffer, Index, Size, ref TempBuf, 0, ref j, null, null, null);
			
			i = (FSpool != null)?((Array) FSpool).Length:0;
			SBUtils.__Global.SetLength(ref FSpool, i + j);
			
			o.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, i, ref j, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, i + j);
		}
		
		/// <summary>
		/// Gets the final bytes by the same size-then-write calls, then writes the full spool out
		/// and releases the context.
		/// </summary>
		protected internal override void  EncryptFinal()
		{
			int Index, j;
			byte[] TempBuf;
			TempBuf = null;
			
			var o = FContext.CryptoProvider;
			Index = 0;
			o.EncryptFinal(FContext, ref TempBuf, 0, ref Index, null, null, null);
			
			j = (FSpool != null)?((Array) FSpool).Length:0;
			SBUtils.__Global.SetLength(ref FSpool, j + Index);
			
			o.EncryptFinal(FContext, ref FSpool, j, ref Index, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, j + Index);
			
			this.WriteToOutput(FSpool, 0, (FSpool != null)?((Array) FSpool).Length:0);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		protected internal override void  DecryptInit()
		{
			if (FKeyMaterial == null)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			// Decryption needs the secret part of the key.
			if (! FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters Params = new TElCPParameters();
			try
			{
				AdjustContextProps(Params);
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecrypt, ElgamalKeyAlgorithm, Params).DecryptInit(ElgamalKeyAlgorithm, 0, FKeyMaterial.FKey, Params, null, null);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}
		
		protected internal override void  DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int i, j;
			byte[] TempBuf;
			TempBuf = null;
			
			var o = FContext.CryptoProvider;
			j = 0;
			o.DecryptUpdate(FContext, Buffer, Index, Size, ref TempBuf, 0, ref j, null, null, null);
			
			i = (FSpool != null)?((Array) FSpool).Length:0;
			SBUtils.__Global.SetLength(ref FSpool, i + j);
			
			o.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, i, ref j, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, i + j);
		}
		
		/// <summary>
		/// The roles of Index and j are swapped compared with the other Final methods, but the
		/// steps are the same: j holds the size and Index is the spool offset.
		/// </summary>
		protected internal override void  DecryptFinal()
		{
			int Index, j;
			byte[] TempBuf;
			TempBuf = null;
			
			var o = FContext.CryptoProvider;
			j = 0;
			// Size query for the last decrypted bytes; the real write into the spool follows once
			// it has grown.
			o.DecryptFinal(FContext, ref TempBuf, 0, ref j, null, null, null);
			
			Index = (FSpool != null)?((Array) FSpool).Length:0;
			SBUtils.__Global.SetLength(ref FSpool, Index + j);
			
			o.DecryptFinal(FContext, ref FSpool, Index, ref j, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, Index + j);
			
			this.WriteToOutput(FSpool, 0, (FSpool != null)?((Array) FSpool).Length:0);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// The signature is handed to the provider here, at context creation, not at VerifyFinal.
		/// </summary>
		protected internal override void  VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if (! FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters Params = new TElCPParameters();
			try
			{
				AdjustContextProps(Params);
				TSBPublicKeyOperation Operation;
				if (Detached)
					Operation = SBPublicKeyCrypto.TSBPublicKeyOperation.pkoVerifyDetached;
				else
					Operation = SBPublicKeyCrypto.TSBPublicKeyOperation.pkoVerify;
				
				// Signature, Index and SigSize are passed on unchanged; this method does no range
				// checks on them.
				FContext = GetSuitableCryptoProvider(Operation, ElgamalKeyAlgorithm, Params).VerifyInit(ElgamalKeyAlgorithm, FKeyMaterial.FKey, Signature, Index, SigSize, Params, null, null);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}
		
		/// <summary>
		/// Spools any output the provider returns while verifying, using the same size-then-write
		/// calls.
		/// </summary>
		protected internal override void  VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int i, j;
			byte[] TempBuf;
			TempBuf = null;
			
			var o = FContext.CryptoProvider;
			j = 0;
			o.VerifyUpdate(FContext, Buffer, Index, Size, ref TempBuf, 0, ref j, null, null, null);
			
			i = (FSpool != null)?((Array) FSpool).Length:0;
			SBUtils.__Global.SetLength(ref FSpool, i + j);
			
			o.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, i, ref j, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, i + j);
		}
		
		/// <summary>
		/// Returns the provider's verdict; unlike the other Final methods it writes nothing to the
		/// output.
		/// </summary>
		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			TSBPublicKeyVerificationResult Result;
			
			TSBPublicKeyVerificationResult TempRes;
			int i, j;
			byte[] TempBuf;
			TempBuf = null;
			var o = FContext.CryptoProvider;
			
			i = 0;
			o.VerifyFinal(FContext, ref TempBuf, 0, ref i, null, null, null);
			
			j = (FSpool != null)?((Array) FSpool).Length:0;
			SBUtils.__Global.SetLength(ref FSpool, j + i);
			
			// The provider's raw result is cast to the verification enum and then mapped below.
			TempRes = (TSBPublicKeyVerificationResult)o.VerifyFinal(FContext, ref FSpool, j, ref i, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, j + i);
			// Success, invalid signature and key not found pass through; any other value,
			// including states added later, becomes pkvrFailure.
			switch (TempRes)
			{
				case TSBPublicKeyVerificationResult.pkvrSuccess:
					Result = SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
					break;
				case TSBPublicKeyVerificationResult.pkvrInvalidSignature:
					Result = SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrInvalidSignature;
					break;
				case TSBPublicKeyVerificationResult.pkvrKeyNotFound:
					Result = SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrKeyNotFound;
					break;
				default:
					Result = SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrFailure;
					break;
			}
			// The context is released after mapping, so the result is kept even though FContext is
			// cleared.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			return Result;
		}

		
		/// <summary>
		/// Each constructor checks the requested algorithm against this class's metaclass and sets
		/// the hash to the Sha1HashAlgorithm constant.
		/// </summary>
		public TElElGamalPublicKeyCrypto(byte[] OID, TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
			if (!GetMetaClass().IsAlgorithmSupported(OID))
			{
				// The message is thrown as written; no algorithm value is filled into it.
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			}
			
			FHashAlg = Sha1HashAlgorithm;
		}
		
		public TElElGamalPublicKeyCrypto(int Alg, TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
			if (!GetMetaClass().IsAlgorithmSupported(Alg))
			{
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			}
			
			FHashAlg = Sha1HashAlgorithm;
		}
		
		/// <summary>
		/// Chains with ElgamalCertAlgorithm, which the metaclass accepts, so this form passes the
		/// support check.
		/// </summary>
		public TElElGamalPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : this(ElgamalCertAlgorithm, CryptoProvider)
		{
		}
		
		public TElElGamalPublicKeyCrypto(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			if (!GetMetaClass().IsAlgorithmSupported(OID))
			{
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			}
			
			FHashAlg = Sha1HashAlgorithm;
		}
		
		public TElElGamalPublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			if (!GetMetaClass().IsAlgorithmSupported(Alg))
			{
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			}
			
			FHashAlg = Sha1HashAlgorithm;
		}
		
		public TElElGamalPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(ElgamalCertAlgorithm, Manager, CryptoProvider)
		{
		}
		
		public override void  Destroy()
		{
			base.Destroy();
		}
		
		/// <summary>
		/// Static lookups go through the single metaclass instance, so they give the same answers
		/// as GetMetaClass().
		/// </summary>
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.fInstance.IsAlgorithmSupported(Alg);
		}
		
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.fInstance.IsAlgorithmSupported(OID);
		}
		
		protected internal static new string GetName()
		{
			return MetaClass.fInstance.GetName();
		}
		
		protected internal static new string GetDescription()
		{
			return MetaClass.fInstance.GetDescription();
		}
		
		/// <summary>
		/// Copies the A and B slices and has SBElgamal encode them into one blob. BlobSize is the
		/// caller's space going in and the encoded length coming out.
		/// </summary>
		public void EncodeResult(byte[] A, int AIndex, int ASize, byte[] B, int BIndex, int BSize, ref byte[] Blob, int BlobIndex, ref int BlobSize)
		{
			byte[] a, b;
			byte[] bl = null;
			
			a = SBStrUtils.__Global.Copy(A, AIndex, ASize);
			b = SBStrUtils.__Global.Copy(B, BIndex, BSize);
			
			// The temporary buffer gets the caller's capacity, so the encoder sees the same space
			// limit the caller gave.
			SBUtils.__Global.SetLength(ref bl, BlobSize);
			int sz = BlobSize;
			
			SBElgamal.__Global.EncodeResult(a, b, ref bl, ref sz);

			// Bytes are copied only when the result fits. Example: with BlobSize 16 and an encoded
			// length of 24, Blob is left untouched and BlobSize becomes 24, so the caller can
			// retry with a larger buffer.
			if (sz <= BlobSize)
			{
				SBUtils.__Global.SBMove(bl, 0, Blob, BlobIndex, sz);
			}
			BlobSize = sz;
			
			SBUtils.__Global.ReleaseArrays(ref a, ref b, ref bl);
		}
		
		/// <summary>
		/// The reverse of EncodeResult: splits the blob into two values, with ASize and BSize
		/// giving capacities going in and actual lengths coming out.
		/// </summary>
		public void DecodeResult(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] A, int AIndex, ref int ASize, ref byte[] B, int BIndex, ref int BSize)
		{
			int sz1, sz2;
			byte[] a, b, TempBlob;
			a = null;
			b = null;
			
			TempBlob = SBStrUtils.__Global.Copy(Blob, BlobIndex, BlobSize);
			
			SBUtils.__Global.SetLength(ref a, ASize);
			SBUtils.__Global.SetLength(ref b, BSize);
			
			sz1 = ASize;
			sz2 = BSize;
			
			SBElgamal.__Global.DecodeResult(TempBlob, ref a, ref sz1, ref b, ref sz2);
			// Both parts must fit before either is copied, so A and B are never half-filled when
			// only one is too small.
			if (sz1 <= ASize && sz2 <= BSize)
			{
				SBUtils.__Global.SBMove(a, 0, A, AIndex, sz1);
				SBUtils.__Global.SBMove(b, 0, B, BIndex, sz2);
			}
			
			// The sizes are reported even when nothing was copied, which lets the caller size its
			// buffers and call again.
			ASize = sz1;
			BSize = sz2;
			
			SBUtils.__Global.ReleaseArrays(ref a, ref b, ref TempBlob);
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]new public class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElElGamalPublicKeyCrypto);
				}
				
			}
			
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				// Only the two integer constants are accepted; every other value makes the
				// constructors throw.
				return Alg == ElgamalCertAlgorithm || Alg == ElgamalKeyAlgorithm;
			}
			
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				// No OID is accepted, so every OID-based constructor fails its support check.
				return false;
			}
			
			protected internal override string GetName()
			{
				return "Elgamal";
			}
			
			protected internal override string GetDescription()
			{
				return "Implements Elgamal signing and encryption operations.";
			}
			
			public override object @new(byte[] OID, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(OID, CryptoProvider);
			}
			
			public override object @new(int Alg, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(Alg, CryptoProvider);
			}
			
			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(CryptoProvider);
			}
			
			public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			
			public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			
			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(Manager, CryptoProvider);
			}
			
			public override object @new()
			{
				return new TElElGamalPublicKeyCrypto();
			}
			
			public static TElElGamalPublicKeyCrypto.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			/// <summary>
			/// Created once in the static constructor and returned by both Instance and
			/// GetMetaClass.
			/// </summary>
			internal static readonly TElElGamalPublicKeyCrypto.MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new TElElGamalPublicKeyCrypto.MetaClass();
			}
		}
		
		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElElGamalPublicKeyCrypto.MetaClass.fInstance;
		}
		
		/// <summary>
		/// Puts the input and output settings back to binary, hashed input and the
		/// Sha1HashAlgorithm hash.
		/// </summary>
		protected internal void Reset()
		{
			FInputIsHash = true;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FHashAlg = Sha1HashAlgorithm;
		}
		
		protected internal override bool GetSupportsEncryption()
		{
			bool Result;
			
			Result = true;
			return Result;
		}
		
		protected internal override bool GetSupportsSigning()
		{
			bool Result;
			
			Result = true;
			return Result;
		}
		
		/// <summary>
		/// Accepts only ElGamal key material; anything else throws.
		/// </summary>
		protected internal override void  SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			// While an operation is running the call returns without changing the key, so the open
			// context keeps the material it began with.
			if (FBusy)
			{
				return ;
			}
			if (!(Material is TElElGamalKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Invalid key material type");
			}
			FKeyMaterial = Material;
		}
	}
	[SBTypes.PopulateAsyncMethods(true), StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]public partial class TElSRPKeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// All SRP values live in this context; the getters below turn its big integers into byte
		/// arrays on each read.
		/// </summary>
		protected internal SBSRP.TSRPContext FSRPContext;
		protected internal byte[] GetSalt()
		{
			byte[] Result;
			
			Result = FSRPContext.Salt;
			return Result;
		}
		
		protected internal byte[] GetN()
		{
			byte[] Result;
			
			// Each call makes a new byte array from the current value, so a changed context is
			// seen on the next read.
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.N);
			return Result;
		}
		
		protected internal byte[] GetG()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.G);
			return Result;
		}
		
		protected internal byte[] GetX()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.X);
			return Result;
		}
		
		protected internal byte[] GetA()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.A);
			return Result;
		}
		
		protected internal byte[] GetK()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.K);
			return Result;
		}
		
		protected internal byte[] GetA_small()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.A_Small);
			return Result;
		}
		
		protected internal byte[] GetB()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.B);
			return Result;
		}
		
		protected internal byte[] GetB_small()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.B_Small);
			return Result;
		}
		
		protected internal byte[] GetV()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.V);
			return Result;
		}
		
		protected internal byte[] GetU()
		{
			byte[] Result;
			
			Result = SBSRP.__Global.LIntToBytes(FSRPContext.U);
			return Result;
		}
		
		protected internal byte[] GetS()
		{
			byte[] Result;
			
			// S uses the implicit conversion routine, not the LIntToBytes used by the other
			// getters.
			Result = SBSRP.__Global.SrpLIntToBytesImplicit(FSRPContext.S);
			return Result;
		}
		
		/// <summary>
		/// The context is set up at construction, so the getters and loaders can run on a fresh
		/// instance.
		/// </summary>
		public TElSRPKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			SBSRP.__Global.SrpInitContext(ref FSRPContext);
		}
		
		public TElSRPKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			SBSRP.__Global.SrpInitContext(ref FSRPContext);
		}
		
		/// <summary>
		/// The SRP context is destroyed before base cleanup runs.
		/// </summary>
		public override void  Destroy()
		{
			SBSRP.__Global.SrpDestroyContext(ref FSRPContext);
			base.Destroy();
		}
		
		/// <summary>
		/// Copies every SRP value from another SRP key material through its public properties and
		/// marks the context initialized; any other type throws.
		/// </summary>
		public override void  Assign(SBCustomCrypto.TElKeyMaterial Source)
		{
			TElSRPKeyMaterial KeySrc;
			
			if (!(Source is TElSRPKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Invalid key material type");
			}
			
			KeySrc = Source as TElSRPKeyMaterial;
			// Each value is read through the source's getter, so the bytes are made from the
			// source's big integers before they are loaded here.
			SBSRP.__Global.LInitBytes(FSRPContext.N, KeySrc.N);
			FSRPContext.Salt = SBUtils.__Global.CloneArray(KeySrc.Salt);
			SBSRP.__Global.LInitBytes(FSRPContext.G, KeySrc.G);
			SBSRP.__Global.LInitBytes(FSRPContext.X, KeySrc.X);
			SBSRP.__Global.LInitBytes(FSRPContext.A, KeySrc.A);
			SBSRP.__Global.LInitBytes(FSRPContext.K, KeySrc.K);
			SBSRP.__Global.LInitBytes(FSRPContext.A_Small, KeySrc.A_small);
			SBSRP.__Global.LInitBytes(FSRPContext.B, KeySrc.B);
			SBSRP.__Global.LInitBytes(FSRPContext.B_Small, KeySrc.B_small);
			SBSRP.__Global.LInitBytes(FSRPContext.V, KeySrc.V);
			SBSRP.__Global.LInitBytes(FSRPContext.U, KeySrc.U);
			SBSRP.__Global.LInitBytes(FSRPContext.S, KeySrc.S);
			FSRPContext.Initialized = true;
		}
		
		/// <summary>
		/// Loads the group, salt and verifier, then runs the server setup on them; this overload
		/// always returns true.
		/// </summary>
		public bool LoadPublic(byte[] N, byte[] G, byte[] Salt, byte[] V)
		{
			bool Result;
			
			SBSRP.__Global.LInitBytes(FSRPContext.N, N);
			FSRPContext.Salt = SBUtils.__Global.CloneArray(Salt);
			SBSRP.__Global.LInitBytes(FSRPContext.G, G);
			SBSRP.__Global.LInitBytes(FSRPContext.V, V);
			// Server setup runs only after N, G and V are loaded, since it works from them.
			SBSRP.__Global.SrpServerInit(ref FSRPContext);
			Result = true;
			return Result;
		}
		
		public bool LoadPublic(byte[] Buffer)
		{
			return false;
		}
		
		/// <summary>
		/// Sets the group, salt and server value B without any further SRP step, unlike LoadPublic.
		/// </summary>
		public void LoadPublicValues(byte[] N, byte[] g, byte[] s, byte[] B)
		{
			// A null array counts as length zero, so null input does not fail on the length
			// lookup.
			SBUtils.__Global.PointerToLInt(ref FSRPContext.N, N, (N != null)?((Array) N).Length:0);
			SBUtils.__Global.PointerToLInt(ref FSRPContext.G, g, (g != null)?((Array) g).Length:0);
			FSRPContext.Salt = SBUtils.__Global.CloneArray(s);
			SBUtils.__Global.PointerToLInt(ref FSRPContext.B, B, (B != null)?((Array) B).Length:0);
		}
		
		/// <summary>
		/// Sets the group, salt and verifier like LoadPublic, but does not run server setup.
		/// </summary>
		public void LoadVerifier(byte[] N, byte[] g, byte[] s, byte[] V)
		{
			SBUtils.__Global.PointerToLInt(ref FSRPContext.N, N, (N != null)?((Array) N).Length:0);
			SBUtils.__Global.PointerToLInt(ref FSRPContext.G, g, (g != null)?((Array) g).Length:0);
			FSRPContext.Salt = SBUtils.__Global.CloneArray(s);
			SBUtils.__Global.PointerToLInt(ref FSRPContext.V, V, (V != null)?((Array) V).Length:0);
		}
		
		/// <summary>
		/// Stores the client's public value A; a null input counts as length zero.
		/// </summary>
		public void LoadClientPublicValue(byte[] A)
		{
			SBUtils.__Global.PointerToLInt(ref FSRPContext.A, A, (A != null)?((Array) A).Length:0);
		}
		
		/// <summary>
		/// Runs the SRP server step on whatever values are loaded at that moment.
		/// </summary>
		public void PrepareServerKeyParam()
		{
			SBSRP.__Global.SrpPrepareServerPreKeyTLS(ref FSRPContext);
		}
		
		/// <summary>
		/// The copy gets this object's provider but is built without a manager, then receives every
		/// SRP value through Assign.
		/// </summary>
		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			TElSRPKeyMaterial Result = new TElSRPKeyMaterial(FProvider);
			Result.Assign(this);
			return Result;
		}
		
		public byte[] Salt
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetSalt();
				return Result;
			}
			
		}
		
		public byte[] N
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetN();
				return Result;
			}
			
		}
		
		public byte[] G
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetG();
				return Result;
			}
			
		}
		
		public byte[] X
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetX();
				return Result;
			}
			
		}
		
		public byte[] A
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetA();
				return Result;
			}
			
		}
		
		public byte[] K
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetK();
				return Result;
			}
			
		}
		
		public byte[] A_small
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetA_small();
				return Result;
			}
			
		}
		
		public byte[] B
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetB();
				return Result;
			}
			
		}
		
		public byte[] B_small
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetB_small();
				return Result;
			}
			
		}
		
		public byte[] V
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetV();
				return Result;
			}
			
		}
		
		public byte[] U
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetU();
				return Result;
			}
			
		}
		
		public byte[] S
		{
			get
			{
				TElSRPKeyMaterial self = this;
				byte[] Result;
				
				Result = self.GetS();
				return Result;
			}
			
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]new public class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElSRPKeyMaterial);
				}
				
			}
			
			public override object @new(TElCustomCryptoProvider Prov)
			{
				return new TElSRPKeyMaterial(Prov);
			}
			
			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElSRPKeyMaterial(Manager, Prov);
			}
			
			public override object @new()
			{
				return new TElSRPKeyMaterial();
			}
			
			public static TElSRPKeyMaterial.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			/// <summary>
			/// Created once in the static constructor and returned by Instance and GetMetaClass.
			/// </summary>
			internal static readonly TElSRPKeyMaterial.MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new TElSRPKeyMaterial.MetaClass();
			}
		}
		
		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElSRPKeyMaterial.MetaClass.fInstance;
		}
	}
}
