using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBSymmetricCrypto;

namespace SBCryptoProvBuiltInSym
{
	public enum TSBBuiltInSymmetricCryptoMode
	{
		cmDefault,
		cmECB,
		cmCBC,
		cmCTR,
		cmCFB8,
		cmGCM,
		cmCCM,
		cmAEADChaCha20Poly1305
	}

	public enum TSBBuiltInSymmetricCipherPadding
	{
		cpNone,
		cpPKCS5,
		cpANSIX923
	}

	/// <summary>
	/// The block and stream cipher engine of the built-in provider. A subclass gives the cipher
	/// (EncryptBlock8/DecryptBlock8 for 64-bit block ciphers, EncryptStreamBlock/
	/// DecryptStreamBlock for stream ciphers); this class does the chaining (ECB, CBC, CFB8, CTR)
	/// and the padding. Work runs as InitializeEncryption or InitializeDecryption, Update...,
	/// Finish; the IV comes from the key material, zeros when it has none.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInSymmetricCrypto : TSBDisposableBase
	{
		protected TSBBuiltInSymmetricCryptoMode FMode;
		protected TSBBuiltInSymmetricCipherPadding FPadding;
		protected int FBlockSize;
		protected int FKeySize;
		protected byte[] FOID;
		protected byte[] FNonce;
		protected SBCryptoProv.TElCustomCryptoKey FKeyMaterial;

		// The chaining value (CBC, CFB8) or counter (CTR), and input held back for a whole block.
		private byte[] FVector;
		private byte[] FKeyStream;
		private int FKeyStreamPos;
		private byte[] FTail;
		private bool FEncrypting;

		public TElBuiltInSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base()
		{
			FMode = Mode;
			FPadding = TSBBuiltInSymmetricCipherPadding.cpNone;
		}

		protected virtual void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			FKeyMaterial = Material;
		}

		protected virtual void ExpandKeyForEncryption()
		{
		}

		protected virtual void ExpandKeyForDecryption()
		{
		}

		protected virtual void EncryptBlock8(ref uint B0, ref uint B1)
		{
			throw new EElSymmetricCryptoError(88067, "Unsupported operation");
		}

		protected virtual void DecryptBlock8(ref uint B0, ref uint B1)
		{
			throw new EElSymmetricCryptoError(88067, "Unsupported operation");
		}

		protected virtual void EncryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
		{
			throw new EElSymmetricCryptoError(88067, "Unsupported operation");
		}

		protected virtual void DecryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
		{
			throw new EElSymmetricCryptoError(88067, "Unsupported operation");
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		// One block in place; blocks are read as little-endian 32-bit halves.
		private void CipherBlock(byte[] Block, bool Encrypt)
		{
			if (FBlockSize != 8)
				throw new EElSymmetricCryptoError(88067, "Unsupported operation");
			uint B0 = SBUtils.__Global.GetDWordLEFromByteArray(Block, 0);
			uint B1 = SBUtils.__Global.GetDWordLEFromByteArray(Block, 4);
			if (Encrypt)
				EncryptBlock8(ref B0, ref B1);
			else
				DecryptBlock8(ref B0, ref B1);
			SBUtils.__Global.GetByteArrayFromDWordLE(B0, Block, 0);
			SBUtils.__Global.GetByteArrayFromDWordLE(B1, Block, 4);
		}

		private TSBBuiltInSymmetricCryptoMode EffectiveMode
		{
			get { return (FMode == TSBBuiltInSymmetricCryptoMode.cmDefault) ? TSBBuiltInSymmetricCryptoMode.cmCBC : FMode; }
		}

		private void Start(bool Encrypt)
		{
			if (FKeyMaterial == null)
				throw new EElSymmetricCryptoError(88070, "Key material is not set");
			FEncrypting = Encrypt;
			FTail = new byte[0];
			FKeyStreamPos = FBlockSize;
			// A stream cipher without its own nonce takes the key's IV.
			if (GetMetaClass().StreamCipher() && (FNonce == null || FNonce.Length == 0))
				FNonce = SBUtils.__Global.CloneArray(FKeyMaterial.IV);
			if (!GetMetaClass().StreamCipher())
			{
				byte[] IV = FKeyMaterial.IV;
				FVector = new byte[FBlockSize];
				if (IV != null && IV.Length > 0)
				{
					if (IV.Length != FBlockSize && EffectiveMode != TSBBuiltInSymmetricCryptoMode.cmECB)
						throw new EElSymmetricCryptoError(88070, "Provided initialization vector has wrong size");
					Array.Copy(IV, 0, FVector, 0, Math.Min(IV.Length, FBlockSize));
				}
				FKeyStream = new byte[FBlockSize];
			}
			// CFB8 and CTR use the forward cipher in both directions.
			if (Encrypt || EffectiveMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 || EffectiveMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
				ExpandKeyForEncryption();
			else
				ExpandKeyForDecryption();
		}

		public void InitializeEncryption()
		{
			Start(true);
		}

		public void InitializeDecryption()
		{
			Start(false);
		}

		private byte[] Process(byte[] Data, bool Final)
		{
			if (GetMetaClass().StreamCipher())
			{
				byte[] Out = new byte[Data.Length];
				if (Data.Length > 0)
				{
					if (FEncrypting)
						EncryptStreamBlock(Data, 0, ref Out, 0, Data.Length);
					else
						DecryptStreamBlock(Data, 0, ref Out, 0, Data.Length);
				}
				return Out;
			}
			switch (EffectiveMode)
			{
				case TSBBuiltInSymmetricCryptoMode.cmCFB8:
				{
					byte[] Out = new byte[Data.Length];
					for (int i = 0; i < Data.Length; i++)
					{
						byte[] R = (byte[])FVector.Clone();
						CipherBlock(R, true);
						Out[i] = (byte)(Data[i] ^ R[0]);
						Array.Copy(FVector, 1, FVector, 0, FBlockSize - 1);
						FVector[FBlockSize - 1] = FEncrypting ? Out[i] : Data[i];
					}
					return Out;
				}
				case TSBBuiltInSymmetricCryptoMode.cmCTR:
				{
					byte[] Out = new byte[Data.Length];
					for (int i = 0; i < Data.Length; i++)
					{
						if (FKeyStreamPos >= FBlockSize)
						{
							Array.Copy(FVector, FKeyStream, FBlockSize);
							CipherBlock(FKeyStream, true);
							for (int j = FBlockSize - 1; j >= 0; j--)
								if (++FVector[j] != 0)
									break;
							FKeyStreamPos = 0;
						}
						Out[i] = (byte)(Data[i] ^ FKeyStream[FKeyStreamPos++]);
					}
					return Out;
				}
				case TSBBuiltInSymmetricCryptoMode.cmECB:
				case TSBBuiltInSymmetricCryptoMode.cmCBC:
					return ProcessBlocks(Data, Final);
				default:
					throw new EElSymmetricCryptoError(88067, "Unsupported cipher mode");
			}
		}

		// ECB and CBC: whole blocks only; on decryption with padding the last block is kept
		// back until the final call.
		private byte[] ProcessBlocks(byte[] Data, bool Final)
		{
			byte[] All = SBUtils.__Global.SBConcatArrays(FTail, Data);
			if (Final && FEncrypting && FPadding != TSBBuiltInSymmetricCipherPadding.cpNone)
			{
				int Pad = FBlockSize - All.Length % FBlockSize;
				byte[] Padded = new byte[All.Length + Pad];
				Array.Copy(All, Padded, All.Length);
				for (int i = All.Length; i < Padded.Length; i++)
					Padded[i] = (byte)((FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5 || i == Padded.Length - 1) ? Pad : 0);
				All = Padded;
			}
			if (Final && All.Length % FBlockSize != 0)
				throw new EElSymmetricCryptoError(88074, "Invalid input block size");
			int Whole = All.Length - All.Length % FBlockSize;
			if (!Final && !FEncrypting && FPadding != TSBBuiltInSymmetricCipherPadding.cpNone && Whole == All.Length && Whole > 0)
				Whole -= FBlockSize;
			FTail = SBUtils.__Global.CloneArray(All, Whole, All.Length - Whole);
			byte[] Out = new byte[Whole];
			byte[] Block = new byte[FBlockSize];
			bool Cbc = EffectiveMode == TSBBuiltInSymmetricCryptoMode.cmCBC;
			for (int Pos = 0; Pos < Whole; Pos += FBlockSize)
			{
				Array.Copy(All, Pos, Block, 0, FBlockSize);
				if (FEncrypting)
				{
					if (Cbc)
						for (int j = 0; j < FBlockSize; j++)
							Block[j] ^= FVector[j];
					CipherBlock(Block, true);
					if (Cbc)
						Array.Copy(Block, FVector, FBlockSize);
				}
				else
				{
					CipherBlock(Block, false);
					if (Cbc)
					{
						for (int j = 0; j < FBlockSize; j++)
							Block[j] ^= FVector[j];
						Array.Copy(All, Pos, FVector, 0, FBlockSize);
					}
				}
				Array.Copy(Block, 0, Out, Pos, FBlockSize);
			}
			if (Final && !FEncrypting && FPadding != TSBBuiltInSymmetricCipherPadding.cpNone)
			{
				int Pad = (Out.Length > 0) ? Out[Out.Length - 1] : 0;
				if (Pad < 1 || Pad > FBlockSize)
					throw new EElSymmetricCryptoError(88074, "Invalid padding");
				for (int i = Out.Length - Pad; i < Out.Length - 1; i++)
					if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5 ? Out[i] != Pad : Out[i] != 0)
						throw new EElSymmetricCryptoError(88074, "Invalid padding");
				Out = SBUtils.__Global.CloneArray(Out, 0, Out.Length - Pad);
			}
			return Out;
		}

		/// <summary>
		/// Encrypts or decrypts (as initialized) InSize bytes of InBuffer and returns the output
		/// ready so far.
		/// </summary>
		public byte[] Update(byte[] InBuffer, int InIndex, int InSize)
		{
			return Process(SBUtils.__Global.CloneArray(InBuffer, InIndex, InSize), false);
		}

		/// <summary>
		/// Processes InBuffer together with what was held back and pads (encryption) or removes
		/// the padding (decryption); the result is returned whole.
		/// </summary>
		public byte[] Finish(byte[] InBuffer, int InIndex, int InSize)
		{
			return Process(SBUtils.__Global.CloneArray(InBuffer ?? new byte[0], InIndex, InSize), true);
		}

		public TSBBuiltInSymmetricCryptoMode Mode
		{
			get { return FMode; }
		}

		public TSBBuiltInSymmetricCipherPadding Padding
		{
			get { return FPadding; }
			set { FPadding = value; }
		}

		public int BlockSize
		{
			get { return FBlockSize; }
		}

		public int KeySize
		{
			get { return FKeySize; }
		}

		public byte[] Nonce
		{
			get { return FNonce; }
			set { FNonce = SBUtils.__Global.CloneArray(value); }
		}

		public SBCryptoProv.TElCustomCryptoKey KeyMaterial
		{
			get { return FKeyMaterial; }
			set { SetKeyMaterial(value); }
		}

		/// <summary>
		/// Says which algorithms a cipher class handles and makes instances of it.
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
				get { return typeof(TElBuiltInSymmetricCrypto); }
			}

			protected internal virtual bool StreamCipher()
			{
				return false;
			}

			protected internal virtual bool IsAlgorithmSupported(int AlgID)
			{
				return false;
			}

			protected internal virtual bool IsAlgorithmSupported(int AlgID, int MacAlgID)
			{
				return false;
			}

			protected internal virtual bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return false;
			}

			protected internal virtual void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 0;
				BlockLen = 0;
			}

			protected internal virtual void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 0;
				BlockLen = 0;
			}

			public virtual object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode)
			{
				throw new EElSymmetricCryptoError(88081, "Unsupported algorithm ({0})", AlgID);
			}

			public virtual object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode)
			{
				throw new EElSymmetricCryptoError(88081, "Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID));
			}

			public virtual object @new(TSBBuiltInSymmetricCryptoMode Mode)
			{
				throw new EElSymmetricCryptoError(88081, "Unsupported algorithm");
			}
		}
	}

	/// <summary>
	/// The cipher classes the built-in provider knows; CreateInstance picks the one that handles
	/// an algorithm.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInSymmetricCryptoFactory : TSBDisposableBase
	{
		protected ArrayList FClasses = new ArrayList();

		public TElBuiltInSymmetricCryptoFactory() : base()
		{
			RegisterDefaultClasses();
		}

		protected internal virtual void RegisterDefaultClasses()
		{
			RegisterClass(TElBuiltInGOST28147SymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInChaCha20SymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInAEADChaCha20Poly1305SymmetricCrypto.MetaClass.Instance);
		}

		public void RegisterClass(TElBuiltInSymmetricCrypto.MetaClass Cls)
		{
			FClasses.Add(Cls);
		}

		public bool IsAlgorithmSupported(int AlgID, int MacAlgID)
		{
			return FindClass(AlgID, MacAlgID) != null;
		}

		private TElBuiltInSymmetricCrypto.MetaClass FindClass(int AlgID, int MacAlgID)
		{
			foreach (TElBuiltInSymmetricCrypto.MetaClass Cls in FClasses)
				if (Cls.IsAlgorithmSupported(AlgID, MacAlgID))
					return Cls;
			return null;
		}

		/// <summary>
		/// A new cipher for AlgID (MacAlgID picks between plain and authenticated variants), or
		/// null when no registered class handles it.
		/// </summary>
		public TElBuiltInSymmetricCrypto CreateInstance(int AlgID, int MacAlgID, TSBBuiltInSymmetricCryptoMode Mode)
		{
			TElBuiltInSymmetricCrypto.MetaClass Cls = FindClass(AlgID, MacAlgID);
			return (Cls == null) ? null : (TElBuiltInSymmetricCrypto)Cls.@new(AlgID, Mode);
		}
	}
}
