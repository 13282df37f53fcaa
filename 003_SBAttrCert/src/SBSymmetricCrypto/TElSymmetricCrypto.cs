using System;
using System.Security.Cryptography;
using SBUtils;

namespace SBSymmetricCrypto
{
	/// <summary>
	/// A block cipher operation (DES, 3DES, RC2, AES-128 in ECB or CBC) over the key and IV of a
	/// TElSymmetricKeyMaterial; the framework's ciphers do the work.
	/// </summary>
	public class TElSymmetricCrypto : TSBDisposableBase
	{
		protected int FAlgorithm;
		protected TSBSymmetricCryptoMode FMode;
		protected TElSymmetricKeyMaterial FKeyMaterial;
		protected TSBSymmetricCipherPadding FPadding;

		public event TSBProgressEvent OnProgress;

		public TElSymmetricCrypto(int Algorithm, TSBSymmetricCryptoMode Mode) : base()
		{
			FAlgorithm = Algorithm;
			// cmDefault is resolved here, so FMode never holds cmDefault afterwards.
			FMode = Mode == TSBSymmetricCryptoMode.cmDefault ? __Global.SYMMETRIC_DEFAULT_MODE : Mode;
			FPadding = TSBSymmetricCipherPadding.cpPKCS5;
		}

		internal static SymmetricAlgorithm CreateCipher(int Algorithm)
		{
			switch (Algorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_CNT_DES: return DES.Create();
				case SBConstants.__Global.SB_ALGORITHM_CNT_3DES: return TripleDES.Create();
				case SBConstants.__Global.SB_ALGORITHM_CNT_RC2: return RC2.Create();
				case SBConstants.__Global.SB_ALGORITHM_CNT_AES128: return Aes.Create();
				default: return null;
			}
		}

		internal ICryptoTransform CreateTransform(bool Encrypt)
		{
			if (FKeyMaterial == null)
				throw new EElSymmetricCryptoError(__Global.SKeyMaterialIsNotSet);
			SymmetricAlgorithm Cipher = CreateCipher(FAlgorithm);
			// RC2 must have its key size set to the key length in bits before the transform is
			// made, e.g. a 16-byte key needs 128. The other ciphers take the size from the key
			// itself.
			if (Cipher is RC2)
				Cipher.KeySize = FKeyMaterial.Key.Length * 8;
			// Any mode other than ECB becomes CBC.
			Cipher.Mode = FMode == TSBSymmetricCryptoMode.cmECB ? CipherMode.ECB : CipherMode.CBC;
			// Any padding other than cpPKCS5 means none, so the input must then be a whole number
			// of blocks.
			Cipher.Padding = FPadding == TSBSymmetricCipherPadding.cpPKCS5 ? PaddingMode.PKCS7 : PaddingMode.None;
			byte[] IV = FKeyMaterial.IV;
			// A missing IV becomes a zero-filled block: 8 bytes for DES, 3DES and RC2, and 16 for
			// AES.
			if (IV == null || IV.Length == 0)
				IV = new byte[Cipher.BlockSize / 8];
			else if (IV.Length != Cipher.BlockSize / 8)
				throw new EElSymmetricCryptoError(__Global.SInvalidIVLength);
			return Encrypt ? Cipher.CreateEncryptor(FKeyMaterial.Key, IV) : Cipher.CreateDecryptor(FKeyMaterial.Key, IV);
		}

		internal void Run(bool Encrypt, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			byte[] Result;
			using (ICryptoTransform T = CreateTransform(Encrypt))
				Result = T.TransformFinalBlock(InBuffer ?? SBUtils.__Global.EmptyArray(), InIndex, InSize);
			bool Cancel = false;
			if (OnProgress != null)
				OnProgress(this, InSize, InSize, ref Cancel);
			// The room is checked only after transforming. On a shortfall, OutSize is set to the
			// length needed, and a retry repeats the whole transform.
			if (OutBuffer == null || OutSize < Result.Length || OutBuffer.Length < OutIndex + Result.Length)
			{
				OutSize = Result.Length;
				throw new EElSymmetricCryptoError(__Global.SOutputBufferTooSmall);
			}
			SBUtils.__Global.SBMove(Result, 0, OutBuffer, OutIndex, Result.Length);
			OutSize = Result.Length;
		}

		/// <summary>
		/// Encrypts InSize bytes into OutBuffer; OutSize carries the room in and the length out
		/// (EElSymmetricCryptoError with OutSize set to the length needed when there is too little room).
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			Run(true, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize);
		}

		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			Run(false, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize);
		}

		public TElSymmetricKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
			set { FKeyMaterial = value; }
		}

		public TSBSymmetricCipherPadding Padding
		{
			get { return FPadding; }
			set { FPadding = value; }
		}

		public int Algorithm
		{
			get { return FAlgorithm; }
		}
	}

	/// <summary>
	/// Makes the symmetric crypto for an algorithm code (null for a cipher it does not have).
	/// </summary>
	public class TElSymmetricCryptoFactory : TSBDisposableBase
	{
		protected SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		public TElSymmetricCrypto CreateInstance(int Algorithm, TSBSymmetricCryptoMode Mode)
		{
			// The cipher made for this check is only tested for null and then dropped.
			if (TElSymmetricCrypto.CreateCipher(Algorithm) == null)
				return null;
			return new TElSymmetricCrypto(Algorithm, Mode);
		}

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
	}
}
