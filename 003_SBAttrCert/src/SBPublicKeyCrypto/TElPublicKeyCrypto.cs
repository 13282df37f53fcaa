using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCustomCrypto;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Passed to GetSuitableCryptoProvider to say which operation a provider is being sought for.
	/// </summary>
	public enum TSBPublicKeyOperation
	{
		pkoEncrypt,
		pkoDecrypt,
		pkoSign,
		pkoSignDetached,
		pkoVerify,
		pkoVerifyDetached
	}

	/// <summary>
	/// The RSA and DSA VerifyFinal methods return only pkvrSuccess or pkvrInvalidSignature.
	/// </summary>
	public enum TSBPublicKeyVerificationResult
	{
		pkvrSuccess,
		pkvrInvalidSignature,
		pkvrKeyNotFound,
		pkvrFailure
	}

	public enum TSBPublicKeyCryptoEncoding
	{
		pkeBinary,
		pkeBase64
	}

	/// <summary>
	/// Runs a key material's generation on its own thread; ProgressHandler passes the progress
	/// on and stops the work when Terminate was asked for.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPublicKeyMaterialWorkingThread
	{
		protected TElPublicKeyMaterial FOwner;
		protected int FBits;
		/// <summary>
		/// Volatile because Terminate writes it on the caller's thread while ProgressHandler reads
		/// it on the worker thread.
		/// </summary>
		protected volatile bool FTerminated;
		protected System.Threading.Thread FThread;
		protected Exception FError;

		public TElPublicKeyMaterialWorkingThread(TElPublicKeyMaterial Owner, int Bits)
		{
			FOwner = Owner;
			FBits = Bits;
		}

		/// <summary>
		/// Returning false asks the generation to stop. It returns true until Terminate is called,
		/// and Total, Current and Data are not looked at.
		/// </summary>
		public bool ProgressHandler(int Total, int Current, object Data)
		{
			return !FTerminated;
		}

		public void Start()
		{
			// Any exception is caught and kept in FError instead of escaping the thread, where an
			// unhandled exception would end the process. EndGenerate rethrows it on the caller's
			// thread.
			FThread = new System.Threading.Thread(() =>
			{
				try
				{
					FOwner.InternalGenerate(FBits);
				}
				catch (Exception E)
				{
					FError = E;
				}
				finally
				{
					// Cleared in finally, so Busy drops after a failure as well as after success.
					// This write happens on the worker thread.
					FOwner.FBusy = false;
				}
			});
			// A background thread does not keep the process alive if generation is still running
			// at exit.
			FThread.IsBackground = true;
			FThread.Start();
		}

		public void Terminate()
		{
			FTerminated = true;
		}

		public void WaitFor()
		{
			// Before Start there is no thread, so there is nothing to wait for.
			if (FThread != null)
				FThread.Join();
		}

		public Exception Error
		{
			// Only meaningful after WaitFor, because the Join is what makes the worker's write
			// visible here.
			get { return FError; }
		}
	}

	/// <summary>
	/// The base of the public-key materials: the provider key (FKey) made by a provider (the given
	/// one, or the one the manager picks), and the load, save and generation operations each
	/// algorithm's material gives.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPublicKeyMaterial : TElKeyMaterial
	{
		protected internal TElCustomCryptoProvider FProvider;
		protected internal TElCustomCryptoProviderManager FProviderManager;
		protected internal bool FBusy;
		protected internal object FWorkingThread;
		protected internal TSBKeyStoreFormat FStoreFormat;

		public TElPublicKeyMaterial(TElCustomCryptoProvider Prov) : base()
		{
			// With no provider given, the default manager's default provider is used. FProvider is
			// therefore set before a subclass constructor calls CreateKey on it.
			FProvider = Prov ?? SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;
		}

		public TElPublicKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base()
		{
			FProviderManager = Manager;
			// Falls back in order: the given provider, then the given manager's default, then the
			// global default manager's default. The last step also applies when the given manager
			// has no default.
			FProvider = Prov ?? (Manager ?? SBCryptoProvManager.__Global.DefaultCryptoProviderManager()).DefaultCryptoProvider
				?? SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;
		}

		public TElPublicKeyMaterial() : this((TElCustomCryptoProvider)null)
		{
		}

		/// <summary>
		/// A key property, an empty array when the key does not have it.
		/// </summary>
		protected internal byte[] GetProp(byte[] PropID)
		{
			return FKey.GetKeyProp(PropID, SBUtils.__Global.EmptyArray());
		}

		protected override int GetAlgorithm()
		{
			// Without a key the algorithm is 0, and Bits, Valid, PublicKey and SecretKey likewise
			// report 0 or false.
			return (FKey != null) ? FKey.Algorithm : 0;
		}

		protected override int GetBits()
		{
			return (FKey != null) ? FKey.Bits : 0;
		}

		protected override bool GetValid()
		{
			return (FKey != null) && FKey.IsValid;
		}

		protected virtual bool GetPublicKey()
		{
			return (FKey != null) && FKey.IsPublic;
		}

		protected virtual bool GetSecretKey()
		{
			return (FKey != null) && FKey.IsSecret;
		}

		protected internal virtual void InternalGenerate(int Bits)
		{
			FKey.Generate(Bits, null, null, null);
		}

		/// <summary>
		/// A new key of Bits bits (the algorithms with fixed parameters ignore Bits).
		/// </summary>
		public override void Generate(int Bits)
		{
			// Refused while a BeginGenerate thread is running, because both would generate into
			// the same FKey.
			if (FBusy)
				throw new EElPublicKeyCryptoError(__Global.SAsyncOperationPending);
			InternalGenerate(Bits);
		}

		/// <summary>
		/// Starts generation on a thread of its own; Busy is set until it ends.
		/// </summary>
		public void BeginGenerate(int Bits)
		{
			if (FBusy)
				throw new EElPublicKeyCryptoError(__Global.SAsyncOperationPending);
			// Set before the thread starts, so a second BeginGenerate or Generate is refused from
			// this point on. The worker clears it when it finishes.
			FBusy = true;
			TElPublicKeyMaterialWorkingThread T = new TElPublicKeyMaterialWorkingThread(this, Bits);
			FWorkingThread = T;
			T.Start();
		}

		/// <summary>
		/// Waits for the generation BeginGenerate started and passes on its error.
		/// </summary>
		public void EndGenerate()
		{
			TElPublicKeyMaterialWorkingThread T = FWorkingThread as TElPublicKeyMaterialWorkingThread;
			if (T == null)
				throw new EElPublicKeyCryptoError(__Global.SNoAsyncOperationPending);
			T.WaitFor();
			// Cleared before the error is rethrown, so the error is reported once and a second
			// EndGenerate throws SNoAsyncOperationPending.
			FWorkingThread = null;
			if (T.Error != null)
				throw T.Error;
		}

		public virtual void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation);
		}

		public virtual void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation);
		}

		public virtual void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation);
		}

		public virtual void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation);
		}

		public virtual void LoadFromXML(string Str)
		{
			throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation);
		}

		public virtual string SaveToXML(bool IncludePrivateKey = false)
		{
			throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation);
		}

		public virtual void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
		}

		public virtual void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
		}

		/// <summary>
		/// Writes the secret key when there is one, else the public key.
		/// </summary>
		public override void Save(Stream Stream)
		{
			byte[] Buf = null;
			int Size = 0;
			bool Secret = GetSecretKey();
			// This is a two-pass save. The first call, with a null buffer and Size 0, is relied on
			// to report the needed size; the second fills a buffer of exactly that size. A
			// material holding both keys writes only the secret form.
			if (Secret) SaveSecret(ref Buf, 0, ref Size); else SavePublic(ref Buf, 0, ref Size);
			Buf = new byte[Size];
			if (Secret) SaveSecret(ref Buf, 0, ref Size); else SavePublic(ref Buf, 0, ref Size);
			Stream.Write(Buf, 0, Size);
		}

		public override void Persistentiate()
		{
			if (FKey != null)
				FKey.Persistentiate();
		}

		public override void Destroy()
		{
			// A key without a provider is not released, but base.Destroy runs either way.
			if (FKey != null && FKey.CryptoProvider != null)
				FKey.CryptoProvider.ReleaseKey(ref FKey);
			base.Destroy();
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public bool PublicKey
		{
			get { return GetPublicKey(); }
		}

		public bool SecretKey
		{
			get { return GetSecretKey(); }
		}

		public int Algorithm
		{
			get { return GetAlgorithm(); }
		}

		public bool Busy
		{
			get { return FBusy; }
		}

		public TSBKeyStoreFormat StoreFormat
		{
			get { return FStoreFormat; }
			set { FStoreFormat = value; }
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FProvider; }
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public virtual Type ActualType
			{
				get { return typeof(TElPublicKeyMaterial); }
			}

			public virtual object @new(TElCustomCryptoProvider Prov)
			{
				return new TElPublicKeyMaterial(Prov);
			}

			public virtual object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElPublicKeyMaterial(Manager, Prov);
			}

			public virtual object @new()
			{
				return new TElPublicKeyMaterial();
			}
		}
	}

	/// <summary>
	/// The base of the public-key operations (encryption, decryption, signing, verification) on
	/// a key material; the work is done by the provider that takes the operation
	/// (GetSuitableCryptoProvider), and the result is collected through WriteToOutput.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPublicKeyCrypto : TSBDisposableBase
	{
		protected internal TElPublicKeyMaterial FKeyMaterial;
		protected internal TElCustomCryptoContext FContext;
		protected internal TElCustomCryptoProvider FCryptoProvider;
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal bool FBusy;
		protected internal bool FInputIsHash;
		protected internal TSBPublicKeyCryptoEncoding FInputEncoding;
		protected internal TSBPublicKeyCryptoEncoding FOutputEncoding;
		protected internal int FHashAlg;
		protected internal MemoryStream FOutput;

		public TElPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : base()
		{
			FCryptoProvider = CryptoProvider;
		}

		public TElPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider)
		{
			FCryptoProviderManager = Manager;
		}

		public TElPublicKeyCrypto() : this((TElCustomCryptoProvider)null)
		{
		}

		/// <summary>
		/// The provider for an operation: the crypto's own, else the key's, else the one the
		/// manager (or the default manager) picks for the algorithm.
		/// </summary>
		protected internal TElCustomCryptoProvider GetSuitableCryptoProvider(TSBPublicKeyOperation Operation, int Algorithm, TElCPParameters Params)
		{
			// A provider given to the crypto object takes precedence over the one that holds the
			// key.
			if (FCryptoProvider != null)
				return FCryptoProvider;
			if (FKeyMaterial != null && FKeyMaterial.FKey != null && FKeyMaterial.FKey.CryptoProvider != null)
				return FKeyMaterial.FKey.CryptoProvider;
			// The manager is asked only when neither provider exists, and it chooses by algorithm
			// alone.
			TElCustomCryptoProviderManager Manager = FCryptoProviderManager ?? SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
			return Manager.GetSuitableProvider(Algorithm, 0);
		}

		/// <summary>
		/// Adds the context properties the operation needs (the subclasses add their hash).
		/// </summary>
		protected internal virtual void AdjustContextProps(TElCPParameters Params)
		{
		}

		protected internal virtual void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			// Relies on FOutput, which Begin creates. A Size of 0 writes nothing.
			if (Size > 0)
				FOutput.Write(Buffer, Index, Size);
		}

		protected internal virtual bool GetSupportsEncryption() { return false; }
		protected internal virtual bool GetSupportsSigning() { return false; }

		protected internal virtual void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			FKeyMaterial = Material;
		}

		protected internal virtual void EncryptInit() { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void EncryptUpdate(byte[] Buffer, int Index, int Size) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void EncryptFinal() { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void DecryptInit() { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void DecryptUpdate(byte[] Buffer, int Index, int Size) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void DecryptFinal() { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void SignInit(bool Detached) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void SignUpdate(byte[] Buffer, int Index, int Size) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void SignFinal() { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual void VerifyUpdate(byte[] Buffer, int Index, int Size) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		protected internal virtual TSBPublicKeyVerificationResult VerifyFinal() { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }

		/// <summary>
		/// Reads algorithm parameters the operation needs from an identifier (none by default).
		/// </summary>
		public virtual void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
		}

		public virtual void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
		}

		protected internal virtual int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			return -1;
		}

		private void Begin()
		{
			// These checks run before any Init, so a missing key material fails before subclass
			// state is touched.
			if (FBusy)
				throw new EElPublicKeyCryptoError(__Global.SAsyncOperationPending);
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError(__Global.SBadKeyMaterial);
			// A fresh stream is created per call, so output from an earlier operation never
			// carries over.
			FOutput = new MemoryStream();
		}

		// Hands the collected output over in the library's two-pass way.
		private void Deliver(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			byte[] Result = FOutput.ToArray();
			// The caller must give the room in OutSize and a buffer that really holds that much
			// from OutIndex. For example, a 256-byte result at OutIndex 10 needs OutSize of at
			// least 256 and a buffer of at least 266 bytes. On failure OutSize receives the needed
			// length. Nothing is kept between calls, so the retry performs the whole operation
			// again.
			if (OutBuffer == null || OutSize < Result.Length || OutBuffer.Length < OutIndex + Result.Length)
			{
				OutSize = Result.Length;
				throw new EElPublicKeyCryptoError(__Global.SBufferTooSmall);
			}
			Array.Copy(Result, 0, OutBuffer, OutIndex, Result.Length);
			// On success OutSize holds the bytes written, not the room that was passed in.
			OutSize = Result.Length;
		}

		/// <summary>
		/// Encrypts InSize bytes into OutBuffer; OutSize carries the room in and the length out
		/// (EElPublicKeyCryptoError with OutSize set when the room is too small).
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			Begin();
			EncryptInit();
			EncryptUpdate(InBuffer, InIndex, InSize);
			EncryptFinal();
			Deliver(ref OutBuffer, OutIndex, ref OutSize);
		}

		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			Begin();
			DecryptInit();
			DecryptUpdate(InBuffer, InIndex, InSize);
			DecryptFinal();
			Deliver(ref OutBuffer, OutIndex, ref OutSize);
		}

		/// <summary>
		/// The detached signature of InSize bytes (or of the hash, with InputIsHash).
		/// </summary>
		public void SignDetached(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			Begin();
			SignInit(true);
			SignUpdate(InBuffer, InIndex, InSize);
			SignFinal();
			Deliver(ref OutBuffer, OutIndex, ref OutSize);
		}

		public TSBPublicKeyVerificationResult VerifyDetached(byte[] InBuffer, int InIndex, int InSize, byte[] SigBuffer, int SigIndex, int SigSize)
		{
			// The outcome comes back as the return value and is not delivered through the output
			// stream.
			Begin();
			VerifyInit(true, SigBuffer, SigIndex, SigSize);
			VerifyUpdate(InBuffer, InIndex, InSize);
			return VerifyFinal();
		}

		/// <summary>
		/// Verifies the signature read from SigStream over the data read from InStream (Count 0
		/// reads to the end).
		/// </summary>
		public TSBPublicKeyVerificationResult VerifyDetached(Stream InStream, Stream SigStream, long InCount = 0, long SigCount = 0)
		{
			// Both streams are read whole into memory before verification starts.
			byte[] Data = ReadAll(InStream, InCount);
			byte[] Sig = ReadAll(SigStream, SigCount);
			return VerifyDetached(Data, 0, Data.Length, Sig, 0, Sig.Length);
		}

		private static byte[] ReadAll(Stream S, long Count)
		{
			MemoryStream M = new MemoryStream();
			byte[] Buf = new byte[8192];
			// A Count of 0 or less means read to the end of the stream.
			long Left = (Count > 0) ? Count : long.MaxValue;
			int N;
			// The Min never exceeds 8192, so the cast to int is exact. For example, a Count of
			// 10000 reads 8192 bytes, then 1808, then stops at Left 0 even if the stream holds
			// more. A stream that ends early simply yields fewer bytes.
			while (Left > 0 && (N = S.Read(Buf, 0, (int)Math.Min(Buf.Length, Left))) > 0)
			{
				M.Write(Buf, 0, N);
				Left -= N;
			}
			return M.ToArray();
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public TElPublicKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
			set { SetKeyMaterial(value); }
		}

		public bool InputIsHash
		{
			get { return FInputIsHash; }
			set { FInputIsHash = value; }
		}

		public TSBPublicKeyCryptoEncoding InputEncoding
		{
			get { return FInputEncoding; }
			set { FInputEncoding = value; }
		}

		public TSBPublicKeyCryptoEncoding OutputEncoding
		{
			get { return FOutputEncoding; }
			set { FOutputEncoding = value; }
		}

		public bool SupportsEncryption
		{
			get { return GetSupportsEncryption(); }
		}

		public bool SupportsSigning
		{
			get { return GetSupportsSigning(); }
		}

		public int HashAlgorithm
		{
			get { return FHashAlg; }
			set { FHashAlg = value; }
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public virtual Type ActualType
			{
				get { return typeof(TElPublicKeyCrypto); }
			}

			protected internal virtual bool IsAlgorithmSupported(int Alg) { return false; }
			protected internal virtual bool IsAlgorithmSupported(byte[] OID) { return false; }
			protected internal virtual string GetName() { return ""; }
			protected internal virtual string GetDescription() { return ""; }

			public virtual object @new(byte[] OID, TElCustomCryptoProvider CryptoProvider) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
			public virtual object @new(int Alg, TElCustomCryptoProvider CryptoProvider) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
			public virtual object @new(TElCustomCryptoProvider CryptoProvider) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
			public virtual object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
			public virtual object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
			public virtual object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
			public virtual object @new() { throw new EElPublicKeyCryptoError(__Global.SUnsupportedOperation); }
		}
	}

	/// <summary>
	/// Makes the public-key crypto object for an algorithm from the classes it knows.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPublicKeyCryptoFactory : TSBDisposableBase
	{
		protected System.Collections.ArrayList FClasses = new System.Collections.ArrayList();
		protected TElCustomCryptoProvider FCryptoProvider;
		protected TElCustomCryptoProviderManager FCryptoProviderManager;

		public TElPublicKeyCryptoFactory(TElCustomCryptoProvider CryptoProvider) : base()
		{
			FCryptoProvider = CryptoProvider;
			// The defaults are registered in the base constructor; the manager constructor sets
			// FCryptoProviderManager only after that.
			RegisterDefaultClasses();
		}

		public TElPublicKeyCryptoFactory(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider)
		{
			FCryptoProviderManager = Manager;
		}

		protected virtual void RegisterDefaultClasses()
		{
			RegisterClass(TElRSAPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElECDSAPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElDSAPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElGOST2001PublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElGOST94PublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElElGamalPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElDHPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElSRPPublicKeyCrypto.MetaClass.Instance);
		}

		public void RegisterClass(TElPublicKeyCrypto.MetaClass Cls)
		{
			FClasses.Add(Cls);
		}

		/// <summary>
		/// A new crypto object for the algorithm, or null when no class handles it.
		/// </summary>
		public TElPublicKeyCrypto CreateInstance(int Alg)
		{
			// The first registered class that supports the algorithm wins. RegisterClass appends,
			// so an added class only receives algorithms that no default class claims.
			foreach (TElPublicKeyCrypto.MetaClass Cls in FClasses)
				if (Cls.IsAlgorithmSupported(Alg))
					return (TElPublicKeyCrypto)Cls.@new(Alg, FCryptoProviderManager, FCryptoProvider);
			// Returns null rather than throwing when nothing matches.
			return null;
		}

		public TElPublicKeyCrypto CreateInstance(byte[] OID)
		{
			foreach (TElPublicKeyCrypto.MetaClass Cls in FClasses)
				if (Cls.IsAlgorithmSupported(OID))
					return (TElPublicKeyCrypto)Cls.@new(OID, FCryptoProviderManager, FCryptoProvider);
			return null;
		}
	}
}
