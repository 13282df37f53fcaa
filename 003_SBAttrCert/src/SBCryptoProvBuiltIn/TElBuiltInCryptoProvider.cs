using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltInSym;
using SBCryptoProvBuiltInHash;

namespace SBCryptoProvBuiltIn
{
	/// <summary>
	/// A symmetric key of the built-in provider: the key bytes (Value), the IV and the algorithm
	/// they are meant for (28706 stands for "any symmetric algorithm").
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInSymmetricCryptoKey : TElBuiltInCryptoKey
	{
		protected int FAlgorithm;

		public TElBuiltInSymmetricCryptoKey(TElCustomCryptoProvider CryptoProvider, int Algorithm) : base(CryptoProvider)
		{
			FAlgorithm = Algorithm;
		}

		protected override bool GetIsPublic()
		{
			return false;
		}

		protected override bool GetIsSecret()
		{
			// An empty array counts the same as no key, so a key reports secret only after
			// Generate or ImportSecret has stored at least one byte.
			return (FValue != null) && (FValue.Length > 0);
		}

		protected override bool GetIsExportable()
		{
			return true;
		}

		protected override bool GetIsPersistent()
		{
			return false;
		}

		protected override bool GetIsValid()
		{
			return (FValue != null) && (FValue.Length > 0);
		}

		protected override int GetBits()
		{
			// Size in bits from the byte count, e.g. a 16-byte value gives 128, and no value gives
			// 0.
			return (FValue == null) ? 0 : FValue.Length * 8;
		}

		protected override int GetAlgorithm()
		{
			return FAlgorithm;
		}

		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}

		public override void Reset()
		{
			SBUtils.__Global.ReleaseArray(ref FValue);
			SBUtils.__Global.ReleaseArray(ref FIV);
		}

		/// <summary>
		/// Bits / 8 random key bytes (Bits must be a multiple of 8).
		/// </summary>
		public override void Generate(int Bits, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			// Zero, negative, or non-byte-aligned lengths are refused. For example, 128 becomes 16
			// bytes, while 100 throws.
			if (Bits <= 0 || Bits % 8 != 0)
				throw new EElBuiltInCryptoProviderError(88077, "Invalid key length");
			byte[] V = new byte[Bits >> 3];
			SBRandom.__Global.SBRndGenerate(V, 0, V.Length);
			FValue = V;
		}

		public override void ChangeAlgorithm(int Algorithm)
		{
			FAlgorithm = Algorithm;
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			throw new EElBuiltInCryptoProviderError(88067, "Unsupported operation");
		}

		/// <summary>
		/// The Size bytes at StartIndex become the key value.
		/// </summary>
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			FValue = SBUtils.__Global.CloneArray(Buffer, StartIndex, Size);
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			throw new EElBuiltInCryptoProviderError(88067, "Unsupported operation");
		}

		/// <summary>
		/// Copies the key value to Buffer at StartIndex; a null Buffer or zero Size only asks for
		/// the size.
		/// </summary>
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			// Size comes in as the capacity from StartIndex and goes out as the key length. With a
			// 32-byte key, Size 0 reports 32 and copies nothing, Size 40 copies 32 and reports 32,
			// and Size 16 throws.
			int Len = (FValue == null) ? 0 : FValue.Length;
			if (Size == 0 || Buffer == null)
				Size = Len;
			else if (Size >= Len)
			{
				Size = Len;
				SBUtils.__Global.SBMove(FValue, 0, Buffer, StartIndex, Len);
			}
			else
				throw new EElBuiltInCryptoProviderError(88080, "Buffer too small");
		}

		public override TElCustomCryptoKey Clone(TElCPParameters Params = null)
		{
			// The copy keeps the value, IV and mode and has the same provider and algorithm.
			TElBuiltInSymmetricCryptoKey Result = new TElBuiltInSymmetricCryptoKey(FCryptoProvider, FAlgorithm);
			Result.FValue = SBUtils.__Global.CloneArray(FValue);
			Result.FIV = SBUtils.__Global.CloneArray(FIV);
			Result.FMode = FMode;
			return Result;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
		{
			throw new EElBuiltInCryptoProviderError(88067, "Unsupported operation");
		}

		public override void ClearPublic()
		{
		}

		public override void ClearSecret()
		{
			Reset();
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			return Default;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			throw new EElCryptoKeyError(88077, "Invalid property value");
		}

		/// <summary>
		/// Equal when Source is a symmetric key with the same value bytes.
		/// </summary>
		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			// Only the value bytes are compared. IV, mode and algorithm play no part.
			return (Source is TElBuiltInSymmetricCryptoKey) && SBUtils.__Global.CompareContent(FValue, ((TElBuiltInSymmetricCryptoKey)Source).FValue);
		}

		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElBuiltInCryptoKey.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();

			public static new MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElBuiltInSymmetricCryptoKey); }
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				// Keys made through the metaclass get the "any symmetric algorithm" number, so the
				// algorithm used comes from the Init call.
				return new TElBuiltInSymmetricCryptoKey(CryptoProvider, 28706);
			}
		}
	}

	/// <summary>
	/// The state of one built-in operation: a cipher or a hash, and output the caller has not
	/// yet taken (the Update/Final calls first report the size, then hand it over).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInCryptoContext : TElCustomCryptoContext
	{
		internal TElBuiltInSymmetricCrypto FCipher;
		internal TElBuiltInHashFunction FHash;
		// The public-key operation object (from SBCryptoProvBuiltInPKI) and the operation kind.
		internal object FPublicKeyCrypto;
		internal int FPublicKeyOperation;
		internal int FVerifyResult;
		/// <summary>
		/// Output that was computed but not handed over yet. While it is set, the next Update/Final
		/// call only delivers it and does not process new input.
		/// </summary>
		internal byte[] FPending;

		public TElBuiltInCryptoContext(TElCustomCryptoProvider Provider) : base(Provider)
		{
		}

		/// <summary>
		/// The fields are cleared after their objects are destroyed, so a second Destroy does not
		/// release them again.
		/// </summary>
		public override void Destroy()
		{
			if (FCipher != null)
				FCipher.Destroy();
			if (FHash != null)
				FHash.Destroy();
			if (FPublicKeyCrypto is TSBDisposableBase)
				((TSBDisposableBase)FPublicKeyCrypto).Destroy();
			FCipher = null;
			FHash = null;
			FPublicKeyCrypto = null;
			base.Destroy();
		}
	}

	/// <summary>
	/// The provider that does the work in managed code: symmetric ciphers through its cipher
	/// factory (TElBuiltInSymmetricCryptoFactory and its subclasses), digests and MACs through
	/// TElBuiltInHashFunction, public-key keys and operations through the classes of
	/// SBCryptoProvBuiltInPKI (the partial methods below, which that unit gives; without it
	/// public-key algorithms are refused).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElBuiltInCryptoProvider : TElCustomCryptoProvider
	{
		// Operation kinds of a public-key context.
		internal const int PKOpEncrypt = 0, PKOpDecrypt = 1, PKOpSign = 2, PKOpVerify = 3;

		/// <summary>
		/// When no part implements these, the compiler removes the calls. Result then stays false
		/// or null, and PublicKeyInit/Update/Final do nothing.
		/// </summary>
		partial void PublicKeyAlgorithmSupported(int Algorithm, ref bool Result);
		partial void CreatePublicKey(int Algorithm, ref TElCustomCryptoKey Result);
		partial void PublicKeyInit(TElBuiltInCryptoContext Ctx, int Algorithm, TElCustomCryptoKey Key, bool Detached, byte[] SigBuffer, int SigIndex, int SigSize, TElCPParameters Params);
		partial void PublicKeyUpdate(TElBuiltInCryptoContext Ctx, byte[] Buffer, int Index, int Size);
		partial void PublicKeyFinal(TElBuiltInCryptoContext Ctx, ref byte[] Output, ref int VerifyResult);

		private bool IsPublicKey(int Algorithm)
		{
			bool Result = false;
			PublicKeyAlgorithmSupported(Algorithm, ref Result);
			return Result;
		}

		private TElBuiltInCryptoContext PublicKeyStart(int Algorithm, TElCustomCryptoKey Key, int Operation, bool Detached, byte[] SigBuffer, int SigIndex, int SigSize, TElCPParameters Params)
		{
			if (!IsPublicKey(Algorithm))
				throw new EElBuiltInCryptoProviderError(88081, "Unsupported algorithm ({0})", Algorithm);
			// The context is built before PublicKeyInit so that the init can store its operation
			// object in FPublicKeyCrypto.
			TElBuiltInCryptoContext Ctx = new TElBuiltInCryptoContext(this);
			Ctx.Algorithm = Algorithm;
			Ctx.FPublicKeyOperation = Operation;
			PublicKeyInit(Ctx, Algorithm, Key, Detached, SigBuffer, SigIndex, SigSize, Params);
			return Ctx;
		}

		// Public-key operations give no output before the final call. Callers ask first with no
		// output buffer (the size query) and then pass one; the data is taken on that second call.
		private bool PublicKeyUpdateIf(TElCustomCryptoContext Context, byte[] Buffer, int Index, int Size, byte[] OutBuffer, ref int OutSize)
		{
			TElBuiltInCryptoContext Ctx = Context as TElBuiltInCryptoContext;
			// A null FPublicKeyCrypto marks a context as not public-key, and the caller goes on
			// with the symmetric path.
			if (Ctx == null || Ctx.FPublicKeyCrypto == null)
				return false;
			if (OutBuffer != null)
				PublicKeyUpdate(Ctx, Buffer, Index, Size);
			OutSize = 0;
			return true;
		}

		private bool PublicKeyFinalIf(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, ref int VerifyResult)
		{
			TElBuiltInCryptoContext Ctx = Context as TElBuiltInCryptoContext;
			if (Ctx == null || Ctx.FPublicKeyCrypto == null)
				return false;
			// The final result is computed once, on the first call. The size query and the call
			// that takes the bytes get the same output and the same verify result.
			if (Ctx.FPending == null)
			{
				byte[] Output = new byte[0];
				PublicKeyFinal(Ctx, ref Output, ref Ctx.FVerifyResult);
				Ctx.FPending = Output;
			}
			VerifyResult = Ctx.FVerifyResult;
			Deliver(Ctx, ref Buffer, Index, ref Size);
			return true;
		}
		protected const int SymmetricKeyAlgorithm = 28706;
		protected const int AEADChaCha20MacAlgorithm = 29462;

		protected TElBuiltInSymmetricCryptoFactory FSymmetricCryptoFactory;

		public TElBuiltInCryptoProvider() : base()
		{
			// An override of CreateSymmetricCryptoFactory must return a
			// TElBuiltInSymmetricCryptoFactory, or this cast throws. The override runs from the
			// base constructor, before any subclass constructor body, so it cannot rely on
			// subclass fields being set.
			FSymmetricCryptoFactory = (TElBuiltInSymmetricCryptoFactory)CreateSymmetricCryptoFactory();
		}

		public TElBuiltInCryptoProvider(TElCustomCryptoProviderOptions Options) : base(Options)
		{
			FSymmetricCryptoFactory = (TElBuiltInSymmetricCryptoFactory)CreateSymmetricCryptoFactory();
		}

		protected override TElCustomCryptoProviderOptions CreateOptions()
		{
			return new TElBuiltInCryptoProviderOptions();
		}

		protected internal virtual object CreateSymmetricCryptoFactory()
		{
			return new TElBuiltInSymmetricCryptoFactory();
		}

		private bool IsSymmetric(int Algorithm, int Mode)
		{
			// The generic key algorithm counts as symmetric for every mode. Other numbers depend
			// on the factory and on the MAC class the mode selects.
			return (Algorithm == SymmetricKeyAlgorithm) || FSymmetricCryptoFactory.IsAlgorithmSupported(Algorithm, MacFor(Mode));
		}

		// The cipher mode code of the AEAD ChaCha20-Poly1305 mode picks the authenticated class.
		private static int MacFor(int Mode)
		{
			return (Mode == 8) ? AEADChaCha20MacAlgorithm : 0;
		}

		public override bool IsAlgorithmSupported(int Algorithm, int Mode)
		{
			// Checked in this order: symmetric, then digest, then public-key.
			return IsSymmetric(Algorithm, Mode) || TElBuiltInHashFunction.IsAlgorithmSupported(Algorithm) || IsPublicKey(Algorithm);
		}

		public override bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			return IsAlgorithmSupported(SBConstants.__Global.GetAlgorithmByOID(AlgOID, true), Mode);
		}

		public override TElCustomCryptoKey CreateKey(int Algorithm, int Mode, TElCPParameters Params)
		{
			// The order matters. A number that the cipher factory accepts gets a symmetric key
			// even if it is also a digest number.
			if (IsSymmetric(Algorithm, Mode))
				return new TElBuiltInSymmetricCryptoKey(this, Algorithm);
			if (TElBuiltInHashFunction.IsAlgorithmSupported(Algorithm))
				return new TElBuiltInMACKey(this);
			TElCustomCryptoKey Result = null;
			CreatePublicKey(Algorithm, ref Result);
			if (Result != null)
				return Result;
			throw new EElBuiltInCryptoProviderError(88081, "Unsupported algorithm ({0})", Algorithm);
		}

		public override TElCustomCryptoKey CloneKey(TElCustomCryptoKey Key)
		{
			return Key.Clone(null);
		}

		public override void ReleaseKey(ref TElCustomCryptoKey Key)
		{
			// The caller's reference is always set to null, whether or not there was a key.
			if (Key != null)
				Key.Destroy();
			Key = null;
		}

		public override void ReleaseCryptoContext(ref TElCustomCryptoContext Context)
		{
			if (Context != null)
				Context.Destroy();
			Context = null;
		}

		private TElBuiltInCryptoContext SymmetricInit(int Algorithm, int Mode, TElCustomCryptoKey Key, bool Encrypt)
		{
			if (Key == null || !Key.IsValid)
				throw new EElBuiltInCryptoProviderError(88070, "Invalid key material");
			// With the generic key algorithm, the cipher comes from the key's own algorithm.
			// Ctx.Algorithm records the resolved number, not 28706.
			int Alg = (Algorithm == SymmetricKeyAlgorithm) ? Key.Algorithm : Algorithm;
			TSBBuiltInSymmetricCryptoMode CipherMode = __Global.ConvertSymmetricCipherMode(Mode);
			TElBuiltInSymmetricCrypto Cipher = FSymmetricCryptoFactory.CreateInstance(Alg, MacFor(Mode), CipherMode);
			if (Cipher == null)
				throw new EElBuiltInCryptoProviderError(88081, "Unsupported algorithm ({0})", Alg);
			// PKCS5 padding is set only for the default, ECB and CBC modes. Other modes keep the
			// cipher's own padding setting.
			if (CipherMode == TSBBuiltInSymmetricCryptoMode.cmDefault || CipherMode == TSBBuiltInSymmetricCryptoMode.cmECB || CipherMode == TSBBuiltInSymmetricCryptoMode.cmCBC)
				Cipher.Padding = TSBBuiltInSymmetricCipherPadding.cpPKCS5;
			// The key has to be set before InitializeEncryption/InitializeDecryption, which set up
			// the cipher from it.
			Cipher.KeyMaterial = Key;
			if (Encrypt)
				Cipher.InitializeEncryption();
			else
				Cipher.InitializeDecryption();
			TElBuiltInCryptoContext Ctx = new TElBuiltInCryptoContext(this);
			Ctx.Algorithm = Alg;
			Ctx.FCipher = Cipher;
			return Ctx;
		}

		public override TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			// Anything the symmetric side does not accept goes to the public-key path, which
			// throws 88081 when that is also unsupported.
			if (!IsSymmetric(Algorithm, Mode))
				return PublicKeyStart(Algorithm, Key, PKOpEncrypt, false, null, 0, 0, Params);
			return SymmetricInit(Algorithm, Mode, Key, true);
		}

		public override TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			if (!IsSymmetric(Algorithm, Mode))
				return PublicKeyStart(Algorithm, Key, PKOpDecrypt, false, null, 0, 0, Params);
			return SymmetricInit(Algorithm, Mode, Key, false);
		}

		public override TElCustomCryptoContext SignInit(int Algorithm, TElCustomCryptoKey Key, bool Detached, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			return PublicKeyStart(Algorithm, Key, PKOpSign, Detached, null, 0, 0, Params);
		}

		public override TElCustomCryptoContext VerifyInit(int Algorithm, TElCustomCryptoKey Key, byte[] SigBuffer, int SigIndex, int SigSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			return PublicKeyStart(Algorithm, Key, PKOpVerify, true, SigBuffer, SigIndex, SigSize, Params);
		}

		public override TElCustomCryptoContext HashInit(int Algorithm, TElCustomCryptoKey Key, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			TElBuiltInCryptoContext Ctx = new TElBuiltInCryptoContext(this);
			Ctx.Algorithm = Algorithm;
			// An unsupported digest number throws EElHashFunctionUnsupportedError from this
			// constructor, not this provider's error type. When Key is given, its value makes the
			// digest keyed.
			Ctx.FHash = new TElBuiltInHashFunction(Algorithm, Params, Key);
			return Ctx;
		}

		private static TElBuiltInCryptoContext Checked(TElCustomCryptoContext Context, bool Cipher)
		{
			TElBuiltInCryptoContext Ctx = Context as TElBuiltInCryptoContext;
			// A cipher call needs a context with FCipher, and a hash call needs one with FHash. A
			// context of another provider, or of the other kind, throws 88074.
			if (Ctx == null || (Cipher ? Ctx.FCipher == null : Ctx.FHash == null))
				throw new EElBuiltInCryptoProviderError(88074, "Invalid context");
			return Ctx;
		}

		// Hands the pending output over when the caller's buffer takes it, else reports its size.
		private static void Deliver(TElBuiltInCryptoContext Ctx, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int Len = Ctx.FPending.Length;
			// The output is handed over only when OutSize and the array both have room. For
			// example, with 20 pending bytes, OutSize 16 returns 20 and keeps them, while OutSize
			// 32 at index 0 in a 32-byte array copies 20, returns 20 and clears the pending
			// output.
			if (OutBuffer == null || OutSize < Len || OutBuffer.Length < OutIndex + Len)
			{
				OutSize = Len;
				return;
			}
			Array.Copy(Ctx.FPending, 0, OutBuffer, OutIndex, Len);
			OutSize = Len;
			Ctx.FPending = null;
		}

		private void CipherUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (PublicKeyUpdateIf(Context, InBuffer, InIndex, InSize, OutBuffer, ref OutSize))
				return;
			TElBuiltInCryptoContext Ctx = Checked(Context, true);
			// The input is processed only when nothing is pending. A call that finds output
			// waiting from a size query ignores its own input, so the caller has to repeat the
			// same call with a buffer.
			if (Ctx.FPending == null)
				Ctx.FPending = Ctx.FCipher.Update(InBuffer, InIndex, InSize);
			Deliver(Ctx, ref OutBuffer, OutIndex, ref OutSize);
		}

		private void CipherFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size)
		{
			int Verify = 0;
			if (PublicKeyFinalIf(Context, ref Buffer, Index, ref Size, ref Verify))
				return;
			TElBuiltInCryptoContext Ctx = Checked(Context, true);
			if (Ctx.FPending == null)
				Ctx.FPending = Ctx.FCipher.Finish(null, 0, 0);
			Deliver(Ctx, ref Buffer, Index, ref Size);
		}

		public override void EncryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			CipherUpdate(Context, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize);
		}

		public override void DecryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			CipherUpdate(Context, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize);
		}

		public override void EncryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			CipherFinal(Context, ref Buffer, Index, ref Size);
		}

		public override void DecryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			CipherFinal(Context, ref Buffer, Index, ref Size);
		}

		public override void SignUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			// Sign and verify work only on public-key contexts. Symmetric and hash contexts throw
			// 88074.
			if (!PublicKeyUpdateIf(Context, InBuffer, InIndex, InSize, OutBuffer, ref OutSize))
				throw new EElBuiltInCryptoProviderError(88074, "Invalid context");
		}

		public override void VerifyUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			if (!PublicKeyUpdateIf(Context, InBuffer, InIndex, InSize, OutBuffer, ref OutSize))
				throw new EElBuiltInCryptoProviderError(88074, "Invalid context");
		}

		public override void SignFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			int Verify = 0;
			if (!PublicKeyFinalIf(Context, ref Buffer, Index, ref Size, ref Verify))
				throw new EElBuiltInCryptoProviderError(88074, "Invalid context");
		}

		public override int VerifyFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			int Verify = 0;
			if (!PublicKeyFinalIf(Context, ref Buffer, Index, ref Size, ref Verify))
				throw new EElBuiltInCryptoProviderError(88074, "Invalid context");
			// This is the result stored when the final step first ran, so a size-only call already
			// returns it.
			return Verify;
		}

		public override void HashUpdate(TElCustomCryptoContext Context, byte[] Buffer, int Index, int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			Checked(Context, false).FHash.Update(Buffer, Index, Size);
		}

		public override byte[] HashFinal(TElCustomCryptoContext Context, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData)
		{
			return Checked(Context, false).FHash.Finish();
		}

		public override TElCustomCryptoProvider GetDefaultInstance()
		{
			return __Global.BuiltInCryptoProvider();
		}

		public override TElCustomCryptoProvider.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public override void Destroy()
		{
			// The factory belongs to this provider and is destroyed with it. Ciphers it created
			// are destroyed through their contexts.
			if (FSymmetricCryptoFactory != null)
				FSymmetricCryptoFactory.Destroy();
			FSymmetricCryptoFactory = null;
			base.Destroy();
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElCustomCryptoProvider.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();

			public MetaClass() : base()
			{
			}

			public static new MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElBuiltInCryptoProvider); }
			}

			public override void SetAsDefault()
			{
				DoSetAsDefault(Instance);
			}

			public override object @new()
			{
				return new TElBuiltInCryptoProvider();
			}

			public override object @new(TElCustomCryptoProviderOptions Options)
			{
				return new TElBuiltInCryptoProvider(Options);
			}
		}
	}
}
