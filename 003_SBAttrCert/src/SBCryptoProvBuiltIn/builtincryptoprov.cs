/*
 * Lazily creates one built-in crypto provider, registers it as a global object and returns it on
 * every call. It also converts between the built-in symmetric mode and padding enums and the
 * integer codes used as provider parameters. It declares the provider's options, whose defaults
 * are set in Init and carried over in Assign. It declares an abstract key base that stores mode,
 * IV and value and rejects operations it does not support by throwing provider errors. For each
 * listed mode or padding, converting the enum to an int and back yields the same enum.
 */
using System;
using SBUtils;
using SBConstants;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using SBCryptoProvBuiltInSym;
using SBCryptoProv;

namespace SBCryptoProvBuiltIn
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// The mode codes skip 5, so an incoming 5 has no matching constant and converts back to
		/// cmDefault.
		/// </summary>
		private const int SB_CPARAM_CIPHER_MODE_ECB = 1;
		private const int SB_CPARAM_CIPHER_MODE_CBC = 2;
		private const int SB_CPARAM_CIPHER_MODE_CFB8 = 3;
		private const int SB_CPARAM_CIPHER_MODE_CTR = 4;
		private const int SB_CPARAM_CIPHER_MODE_CCM = 6;
		private const int SB_CPARAM_CIPHER_MODE_GCM = 7;
		private const int SB_CPARAM_CIPHER_MODE_AEAD_CHACHA20_POLY1305 = 8;

		private const int SB_CPARAM_CIPHER_PAD_NONE = 0;
		private const int SB_CPARAM_CIPHER_PAD_PKCS5 = 1;
		private const int SB_CPARAM_CIPHER_PAD_ANSIX923 = 2;

		/// <summary>
		/// Holds the provider once BuiltInCryptoProvider has created it; it stays null until the
		/// first call.
		/// </summary>
		internal static SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProv = null;

		/// <summary>
		/// On the first call the provider is created and passed to RegisterGlobalObject. Later
		/// calls find the field set, return the same instance and do not register it again.
		/// </summary>
		public static SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProvider()
		{
			SBCryptoProv.TElCustomCryptoProvider Result = null;
			if (BuiltInCryptoProv == null)
			{
				BuiltInCryptoProv = new TElBuiltInCryptoProvider();
				SBUtils.__Global.RegisterGlobalObject(BuiltInCryptoProv);
			}

			Result = BuiltInCryptoProv;
			return Result;
		}

		/// <summary>
		/// Enum values not listed, such as cmDefault, leave Result at 0, which matches no mode
		/// constant.
		/// </summary>
		internal static int ConvertSymmetricCipherMode(TSBBuiltInSymmetricCryptoMode Mode)
		{
			int Result = 0;
			switch (Mode) {
				case TSBBuiltInSymmetricCryptoMode.cmECB: Result = SB_CPARAM_CIPHER_MODE_ECB; break;
				case TSBBuiltInSymmetricCryptoMode.cmCBC: Result = SB_CPARAM_CIPHER_MODE_CBC; break;
				case TSBBuiltInSymmetricCryptoMode.cmCTR: Result = SB_CPARAM_CIPHER_MODE_CTR; break;
				case TSBBuiltInSymmetricCryptoMode.cmCFB8: Result = SB_CPARAM_CIPHER_MODE_CFB8; break;
				case TSBBuiltInSymmetricCryptoMode.cmCCM: Result = SB_CPARAM_CIPHER_MODE_CCM; break;
				case TSBBuiltInSymmetricCryptoMode.cmGCM: Result = SB_CPARAM_CIPHER_MODE_GCM; break;
				case TSBBuiltInSymmetricCryptoMode.cmAEADChaCha20Poly1305: Result = SB_CPARAM_CIPHER_MODE_AEAD_CHACHA20_POLY1305; break;
			}

			return Result;
		}
		/// <summary>
		/// Maps a parameter code to the enum; for example 4 gives cmCTR, while 0, 5 or any unknown
		/// code gives cmDefault.
		/// </summary>
		internal static TSBBuiltInSymmetricCryptoMode ConvertSymmetricCipherMode(int Mode)
		{
			TSBBuiltInSymmetricCryptoMode Result;
			switch (Mode)
			{
				case SB_CPARAM_CIPHER_MODE_ECB: Result = TSBBuiltInSymmetricCryptoMode.cmECB; break;
				case SB_CPARAM_CIPHER_MODE_CBC: Result = TSBBuiltInSymmetricCryptoMode.cmCBC; break;
				case SB_CPARAM_CIPHER_MODE_CFB8: Result = TSBBuiltInSymmetricCryptoMode.cmCFB8; break;
				case SB_CPARAM_CIPHER_MODE_CTR: Result = TSBBuiltInSymmetricCryptoMode.cmCTR; break;
				case SB_CPARAM_CIPHER_MODE_CCM: Result = TSBBuiltInSymmetricCryptoMode.cmCCM; break;
				case SB_CPARAM_CIPHER_MODE_GCM: Result = TSBBuiltInSymmetricCryptoMode.cmGCM; break;
				case SB_CPARAM_CIPHER_MODE_AEAD_CHACHA20_POLY1305: Result = TSBBuiltInSymmetricCryptoMode.cmAEADChaCha20Poly1305; break;
				default: Result = TSBBuiltInSymmetricCryptoMode.cmDefault; break;
			}

			return Result;
		}
		/// <summary>
		/// Any padding other than PKCS5 or ANSIX923, including cpNone, maps to
		/// SB_CPARAM_CIPHER_PAD_NONE (0).
		/// </summary>
		internal static int ConvertSymmetricCipherPadding(TSBBuiltInSymmetricCipherPadding Padding)
		{
			int Result = 0;
			switch (Padding)
			{
				case TSBBuiltInSymmetricCipherPadding.cpPKCS5: Result = SB_CPARAM_CIPHER_PAD_PKCS5; break;
				case TSBBuiltInSymmetricCipherPadding.cpANSIX923: Result = SB_CPARAM_CIPHER_PAD_ANSIX923; break;
				default: Result = SB_CPARAM_CIPHER_PAD_NONE; break;
			}

			return Result;
		}
		/// <summary>
		/// For example 2 gives cpANSIX923, while 0 or any unlisted code such as 3 gives cpNone.
		/// </summary>
		internal static TSBBuiltInSymmetricCipherPadding ConvertSymmetricCipherPadding(int Padding)
		{
			TSBBuiltInSymmetricCipherPadding Result;
			switch (Padding)
			{
				case SB_CPARAM_CIPHER_PAD_PKCS5: Result = TSBBuiltInSymmetricCipherPadding.cpPKCS5; break;
				case SB_CPARAM_CIPHER_PAD_ANSIX923: Result = TSBBuiltInSymmetricCipherPadding.cpANSIX923; break;
				default: Result = TSBBuiltInSymmetricCipherPadding.cpNone; break;
			}

			return Result;
		}

		/// <summary>
		/// Scheme names are kept as byte-array constants so they can be compared with scheme
		/// parameters given as bytes.
		/// </summary>
		internal static readonly TByteArrayConst SB_ALGSCHEME_PKCS1 = (TByteArrayConst)"pkcs#1";
		internal static readonly TByteArrayConst SB_ALGSCHEME_PKCS5 = (TByteArrayConst)"pkcs#5";
		internal static readonly TByteArrayConst SB_ALGSCHEME_ANSIX923 = (TByteArrayConst)"ansix923";
		internal static readonly TByteArrayConst SB_ALGSCHEME_OAEP = (TByteArrayConst)"oaep";
		internal static readonly TByteArrayConst SB_ALGSCHEME_PSS = (TByteArrayConst)"pss";

	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit: __Global {}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInCryptoProviderOptions: TElCustomCryptoProviderOptions
	{
		protected internal bool FUsePlatformKeyGeneration;
		protected internal bool FRollbackToBuiltInKeyGeneration;
		protected internal bool FUseTimingAttackProtection;
		protected internal bool FAutoVerifyCreatedSignatures;
		protected internal bool FAlignEncryptedDataToKeyLength;
		/// <summary>
		/// Base defaults are set first. Then every built-in flag is enabled except platform key
		/// generation, which starts off.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			FUsePlatformKeyGeneration = false;
			FRollbackToBuiltInKeyGeneration = true;
			FUseTimingAttackProtection = true;
			FAutoVerifyCreatedSignatures = true;
			FAlignEncryptedDataToKeyLength = true;
		}

		/// <summary>
		/// base.Assign copies the common options. The five built-in flags are copied only when the
		/// source is built-in options too; otherwise they keep their current values.
		/// </summary>
		public override void Assign(TElCustomCryptoProviderOptions Options)
		{
			base.Assign(Options);
			if (Options is TElBuiltInCryptoProviderOptions)
			{
				FUsePlatformKeyGeneration = (Options as TElBuiltInCryptoProviderOptions).FUsePlatformKeyGeneration;
				FUseTimingAttackProtection = (Options as TElBuiltInCryptoProviderOptions).FUseTimingAttackProtection;
				FRollbackToBuiltInKeyGeneration = (Options as TElBuiltInCryptoProviderOptions).FRollbackToBuiltInKeyGeneration;
				FAutoVerifyCreatedSignatures = (Options as TElBuiltInCryptoProviderOptions).FAutoVerifyCreatedSignatures;
				FAlignEncryptedDataToKeyLength = (Options as TElBuiltInCryptoProviderOptions).FAlignEncryptedDataToKeyLength;
			}

		}
		public bool UsePlatformKeyGeneration { get { return FUsePlatformKeyGeneration; } set { FUsePlatformKeyGeneration = value; }}
		public bool RollbackToBuiltInKeyGeneration { get { return FRollbackToBuiltInKeyGeneration; } set { FRollbackToBuiltInKeyGeneration = value; }}
		public bool UseTimingAttackProtection { get { return FUseTimingAttackProtection; } set { FUseTimingAttackProtection = value; }}
		public bool AutoVerifyCreatedSignatures { get { return FAutoVerifyCreatedSignatures; } set { FAutoVerifyCreatedSignatures = value; }}
		public bool AlignEncryptedDataToKeyLength { get { return FAlignEncryptedDataToKeyLength; } set { FAlignEncryptedDataToKeyLength = value; }}
	}

	/// <summary>
	/// Base for built-in keys that keeps mode, IV and value in fields. Subclasses must override the
	/// operations that this class rejects with exceptions.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElBuiltInCryptoKey: TElCustomCryptoKey
	{
		protected int FMode;
		protected byte[] FIV;
		protected byte[] FValue;

		protected override int GetMode()
		{
			int Result = this.FMode;
			return Result;
		}

		protected override void SetMode(int Value)
		{
			this.FMode = Value;
		}

		protected override byte[] GetIV()
		{
			byte[] Result = this.FIV;
			return Result;
		}

		/// <summary>
		/// Stores whatever CloneArray returns for Value. GetIV hands back the stored array itself,
		/// not a new one.
		/// </summary>
		protected override void SetIV(byte[] Value)
		{
			this.FIV = SBUtils.__Global.CloneArray(Value);
		}

		protected override byte[] GetValue()
		{
			byte[] Result = this.FValue;
			return Result;
		}

		/// <summary>
		/// Handled like SetIV: the stored array is what GetValue returns directly.
		/// </summary>
		protected override void SetValue(byte[] Value)
		{
			this.FValue = SBUtils.__Global.CloneArray(Value);
		}

		/// <summary>
		/// Both arrays are released before base.Destroy runs, so the key's own data is dealt with
		/// first.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref this.FIV);
			SBUtils.__Global.ReleaseArray(ref this.FValue);
			base.Destroy();
		}

		/// <summary>
		/// Reset does nothing; this base holds no per-operation state.
		/// </summary>
		public override void Reset()
		{
		}

		/// <summary>
		/// Every call throws error 88089, so a key's algorithm is fixed for its lifetime.
		/// </summary>
		public override void ChangeAlgorithm(int Algorithm)
		{
			throw new EElCryptoProviderError(88089, "The algorithm cannot be changed");
		}

		/// <summary>
		/// Encryption and signing preparation throw 88067 here; a subclass that supports them must
		/// override.
		/// </summary>
		public override void PrepareForEncryption(bool MultiUse = false)
		{
			throw new EElBuiltInCryptoProviderError(88067, "Unsupported operation");
		}

		public override void PrepareForSigning(bool MultiUse = false)
		{
			throw new EElBuiltInCryptoProviderError(88067, "Unsupported operation");
		}

		/// <summary>
		/// Does nothing, because nothing is ever prepared at this level.
		/// </summary>
		public override void CancelPreparation()
		{
		}

		/// <summary>
		/// Always reports false; this base starts no asynchronous work.
		/// </summary>
		public override bool AsyncOperationFinished()
		{
			bool Result = false;
			return Result;
		}

		/// <summary>
		/// Throws 88068 whatever the arguments, so key comparison needs a subclass override.
		/// </summary>
		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			throw new EElBuiltInCryptoProviderError(88068, "Method not implemented");
		}

		/// <summary>
		/// Does nothing at this level.
		/// </summary>
		public override void Persistentiate()
		{
		}

		protected internal TElBuiltInCryptoKey(TElCustomCryptoProvider CryptoProvider): base(CryptoProvider)
		{
		}
		
		/// <summary>
		/// Returns the shared metaclass singleton, so every key of this base type reports the same
		/// MetaClass.Instance.
		/// </summary>
		public override TElCustomCryptoKey.MetaClass GetMetaClass() { return MetaClass.Instance; }

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass: TElCustomCryptoKey.MetaClass
		{

			internal static readonly MetaClass fInstance;

			public MetaClass() {}

			public static MetaClass Instance { get { return fInstance; } }
			public override System.Type ActualType { get { return typeof(TElBuiltInCryptoKey); } }
			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider) { throw new Exception("abstract method"); }
		}
	}
}
