using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCryptoProv
{
	/// <summary>
	/// A list of named parameters (OID or property name, value bytes, flags) that callers hand to
	/// key and context operations.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCPParameters : TSBDisposableBase
	{
		protected ArrayList FOIDs = new ArrayList();
		protected ArrayList FValues = new ArrayList();
		protected ArrayList FFlags = new ArrayList();

		public TElCPParameters() : base()
		{
		}

		/// <summary>
		/// Appends a parameter (the bytes are copied) and returns its index.
		/// </summary>
		public int Add(byte[] OID, byte[] Value, int Flags = 0)
		{
			FOIDs.Add(SBUtils.__Global.CloneArray(OID));
			FValues.Add(SBUtils.__Global.CloneArray(Value));
			return FFlags.Add(Flags);
		}

		public void Clear()
		{
			FOIDs.Clear();
			FValues.Clear();
			FFlags.Clear();
		}

		public byte[] get_OIDs(int Index)
		{
			return (byte[])FOIDs[Index];
		}

		[System.Runtime.CompilerServices.IndexerName("Values")]
		public byte[] this[int Index]
		{
			get { return (byte[])FValues[Index]; }
		}

		public int Count
		{
			get { return FOIDs.Count; }
		}
	}

	/// <summary>
	/// Settings of a provider; Init sets the defaults, Assign copies them.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomCryptoProviderOptions : TSBDisposableBase
	{
		public TElCustomCryptoProviderOptions() : base()
		{
			Init();
		}

		protected virtual void Init()
		{
		}

		public virtual void Assign(TElCustomCryptoProviderOptions Options)
		{
		}
	}

	/// <summary>
	/// The state of one operation (hashing, encryption, signing...) that a provider's Init call
	/// creates and its Update/Final calls carry on; ReleaseCryptoContext ends it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomCryptoContext : TSBDisposableBase
	{
		protected TElCustomCryptoProvider FProvider;
		protected int FAlgorithm;

		public TElCustomCryptoContext(TElCustomCryptoProvider Provider) : base()
		{
			FProvider = Provider;
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FProvider; }
		}

		public int Algorithm
		{
			get { return FAlgorithm; }
			set { FAlgorithm = value; }
		}
	}

	/// <summary>
	/// A key held by a provider: symmetric key bytes and IV, or a key pair reached through its
	/// properties; what a key can do is decided by the provider's key class.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoKey : TSBDisposableBase
	{
		protected TElCustomCryptoProvider FCryptoProvider;

		protected TElCustomCryptoKey(TElCustomCryptoProvider CryptoProvider) : base()
		{
			FCryptoProvider = CryptoProvider;
		}

		protected abstract bool GetIsPublic();
		protected abstract bool GetIsSecret();
		protected abstract bool GetIsExportable();
		protected abstract bool GetIsPersistent();
		protected abstract bool GetIsValid();
		protected abstract int GetAlgorithm();
		protected abstract TElCustomCryptoKeyStorage GetKeyStorage();
		protected abstract int GetMode();
		protected abstract void SetMode(int Value);
		protected abstract byte[] GetIV();
		protected abstract void SetIV(byte[] Value);
		protected abstract byte[] GetValue();
		protected abstract void SetValue(byte[] Value);

		/// <summary>
		/// The key length in bits; key classes that know it say so.
		/// </summary>
		protected virtual int GetBits()
		{
			return 0;
		}

		public abstract void Reset();
		public abstract void Generate(int Bits, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void ChangeAlgorithm(int Algorithm);
		public abstract void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null);
		public abstract void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null);
		public abstract void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null);
		public abstract void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null);
		public abstract TElCustomCryptoKey Clone(TElCPParameters Params = null);
		public abstract TElCustomCryptoKey ClonePublic(TElCPParameters Params = null);
		public abstract void ClearPublic();
		public abstract void ClearSecret();
		public abstract byte[] GetKeyProp(byte[] PropID, byte[] Default = null);
		public abstract void SetKeyProp(byte[] PropID, byte[] Value);
		public abstract void PrepareForEncryption(bool MultiUse = false);
		public abstract void PrepareForSigning(bool MultiUse = false);
		public abstract void CancelPreparation();
		public abstract bool AsyncOperationFinished();
		public abstract bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null);
		public abstract void Persistentiate();

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public bool IsPublic
		{
			get { return GetIsPublic(); }
		}

		public bool IsSecret
		{
			get { return GetIsSecret(); }
		}

		public bool IsExportable
		{
			get { return GetIsExportable(); }
		}

		public bool IsPersistent
		{
			get { return GetIsPersistent(); }
		}

		public bool IsValid
		{
			get { return GetIsValid(); }
		}

		public int Bits
		{
			get { return GetBits(); }
		}

		public int Algorithm
		{
			get { return GetAlgorithm(); }
		}

		public TElCustomCryptoKeyStorage KeyStorage
		{
			get { return GetKeyStorage(); }
		}

		public int Mode
		{
			get { return GetMode(); }
			set { SetMode(value); }
		}

		public byte[] IV
		{
			get { return GetIV(); }
			set { SetIV(value); }
		}

		public byte[] Value
		{
			get { return GetValue(); }
			set { SetValue(value); }
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
		}

		/// <summary>
		/// Makes keys of a key class for a provider.
		/// </summary>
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
				get { return typeof(TElCustomCryptoKey); }
			}

			public virtual object @new(TElCustomCryptoProvider CryptoProvider)
			{
				throw new EElCryptoProviderError("Cannot create an instance of an abstract key class");
			}
		}
	}

	/// <summary>
	/// Where a provider keeps persistent keys; the built-in providers keep none.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoKeyStorage : TSBDisposableBase
	{
	}

	/// <summary>
	/// A crypto provider: it makes keys and runs operations on them, each operation as
	/// Init, any number of Updates and Final on a context. Algorithms are the library's integer
	/// identifiers (SBConstants); a provider says through IsAlgorithmSupported which it handles.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoProvider : TSBDisposableBase
	{
		protected TElCustomCryptoProviderOptions FOptions;
		protected bool FEnabled = true;

		protected TElCustomCryptoProvider() : base()
		{
			FOptions = CreateOptions();
		}

		protected TElCustomCryptoProvider(TElCustomCryptoProviderOptions Options) : this()
		{
			if (Options != null)
				FOptions.Assign(Options);
		}

		protected virtual TElCustomCryptoProviderOptions CreateOptions()
		{
			return new TElCustomCryptoProviderOptions();
		}

		public abstract bool IsAlgorithmSupported(int Algorithm, int Mode);
		public abstract bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode);

		public abstract TElCustomCryptoKey CreateKey(int Algorithm, int Mode, TElCPParameters Params);
		public abstract TElCustomCryptoKey CloneKey(TElCustomCryptoKey Key);
		public abstract void ReleaseKey(ref TElCustomCryptoKey Key);
		public abstract void ReleaseCryptoContext(ref TElCustomCryptoContext Context);

		public abstract TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract TElCustomCryptoContext SignInit(int Algorithm, TElCustomCryptoKey Key, bool Detached, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract TElCustomCryptoContext VerifyInit(int Algorithm, TElCustomCryptoKey Key, byte[] SigBuffer, int SigIndex, int SigSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract TElCustomCryptoContext HashInit(int Algorithm, TElCustomCryptoKey Key, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);

		/// <summary>
		/// Encrypts InSize bytes into OutBuffer at OutIndex; with OutBuffer null (or OutSize too
		/// small) only OutSize is set to the room needed.
		/// </summary>
		public abstract void EncryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract void DecryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract void SignUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract void VerifyUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract void HashUpdate(TElCustomCryptoContext Context, byte[] Buffer, int Index, int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);

		/// <summary>
		/// Writes what is left into Buffer at Index; as with the Update calls a null Buffer (or a
		/// Size too small) only sets Size to the room needed.
		/// </summary>
		public abstract void EncryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract void DecryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract void SignFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		/// <summary>
		/// Returns 0 for a good signature, another value for a bad one; output (a recovered
		/// message) is handed over as by the other Final calls.
		/// </summary>
		public abstract int VerifyFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int Index, ref int Size, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);
		public abstract byte[] HashFinal(TElCustomCryptoContext Context, TElCPParameters Params, TSBProgressFunc ProgressFunc, object ProgressData);

		/// <summary>
		/// The shared instance of this provider class.
		/// </summary>
		public virtual TElCustomCryptoProvider GetDefaultInstance()
		{
			return this;
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public TElCustomCryptoProviderOptions Options
		{
			get { return FOptions; }
		}

		public bool Enabled
		{
			get { return FEnabled; }
			set { FEnabled = value; }
		}

		/// <summary>
		/// Makes providers of a provider class and makes a class the default one.
		/// </summary>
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
				get { return typeof(TElCustomCryptoProvider); }
			}

			/// <summary>
			/// Makes the registered provider of this class the default one of the default manager.
			/// </summary>
			protected static void DoSetAsDefault(MetaClass Value)
			{
				SBCryptoProvManager.__Global.DefaultCryptoProviderManager().SetDefaultCryptoProviderType(Value);
			}

			public virtual void SetAsDefault()
			{
				DoSetAsDefault(this);
			}

			public virtual object @new()
			{
				throw new EElCryptoProviderError("Cannot create an instance of an abstract provider class");
			}

			public virtual object @new(TElCustomCryptoProviderOptions Options)
			{
				throw new EElCryptoProviderError("Cannot create an instance of an abstract provider class");
			}
		}
	}

	/// <summary>
	/// Holds the providers the library may use and picks one for an algorithm.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomCryptoProviderManager : TSBDisposableBase
	{
		protected ArrayList FProviders = new ArrayList();
		protected TElCustomCryptoProvider FDefaultProvider;

		public TElCustomCryptoProviderManager() : base()
		{
		}

		/// <summary>
		/// Adds a provider (once) and returns its index.
		/// </summary>
		public int RegisterCryptoProvider(TElCustomCryptoProvider Prov)
		{
			int Index = FProviders.IndexOf(Prov);
			if (Index < 0)
				Index = FProviders.Add(Prov);
			return Index;
		}

		/// <summary>
		/// The default provider if it is enabled and handles the algorithm, else the first
		/// registered enabled provider that does; EElCryptoProviderError when none does.
		/// </summary>
		public virtual TElCustomCryptoProvider GetSuitableProvider(int Algorithm, int Mode)
		{
			if (FDefaultProvider != null && FDefaultProvider.Enabled && FDefaultProvider.IsAlgorithmSupported(Algorithm, Mode))
				return FDefaultProvider;
			for (int i = 0; i < FProviders.Count; i++)
			{
				TElCustomCryptoProvider Prov = (TElCustomCryptoProvider)FProviders[i];
				if (Prov.Enabled && Prov.IsAlgorithmSupported(Algorithm, Mode))
					return Prov;
			}
			throw new EElCryptoProviderError(88086, "No crypto provider supports algorithm {0}", Algorithm);
		}

		public virtual TElCustomCryptoProvider GetSuitableProvider(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			if (FDefaultProvider != null && FDefaultProvider.Enabled && FDefaultProvider.IsAlgorithmSupported(AlgOID, AlgParams, Mode))
				return FDefaultProvider;
			for (int i = 0; i < FProviders.Count; i++)
			{
				TElCustomCryptoProvider Prov = (TElCustomCryptoProvider)FProviders[i];
				if (Prov.Enabled && Prov.IsAlgorithmSupported(AlgOID, AlgParams, Mode))
					return Prov;
			}
			throw new EElCryptoProviderError(88086, "No crypto provider supports algorithm {0}", SBStrUtils.__Global.OIDToStr(AlgOID));
		}

		/// <summary>
		/// Makes the registered provider whose class is Value the default; EElCryptoProviderError
		/// when no provider of that class is registered.
		/// </summary>
		public void SetDefaultCryptoProviderType(TElCustomCryptoProvider.MetaClass Value)
		{
			for (int i = 0; i < FProviders.Count; i++)
			{
				if (((TElCustomCryptoProvider)FProviders[i]).GetMetaClass() == Value)
				{
					FDefaultProvider = (TElCustomCryptoProvider)FProviders[i];
					return;
				}
			}
			throw new EElCryptoProviderError(88086, "The crypto provider class is not registered");
		}

		public TElCustomCryptoProvider DefaultCryptoProvider
		{
			get { return FDefaultProvider; }
			set
			{
				if (value != null)
					RegisterCryptoProvider(value);
				FDefaultProvider = value;
			}
		}
	}
}
