using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;

namespace SBCryptoProvBuiltInPKI
{
	public enum TSBBuiltInPublicKeyOperation
	{
		opEncrypt,
		opDecrypt,
		opSign,
		opVerify,
		opUnwrapKey
	}

	/// <summary>
	/// The base of the built-in public-key algorithms: the key, the data flags (InputIsHash,
	/// output to a stream or to a buffer) and the output WriteToOutput collects. Each operation
	/// runs as Init, Update..., Final; the subclasses do the work.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInPublicKeyCrypto : TSBDisposableBase
	{
		protected TElCustomCryptoKey FKeyMaterial;
		protected byte[] FOutput;
		protected Stream FOutputStream;
		protected bool FOutputIsStream;
		protected bool FInputIsHash;
		protected bool FFinished;

		public TElBuiltInPublicKeyCrypto() : base()
		{
			Reset();
		}

		/// <summary>
		/// Forgets the output of the last operation.
		/// </summary>
		protected virtual void Reset()
		{
			FOutput = new byte[0];
			FFinished = false;
		}

		protected virtual bool GetSupportsEncryption()
		{
			return false;
		}

		protected virtual bool GetSupportsSigning()
		{
			return false;
		}

		protected virtual void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			FKeyMaterial = Material;
		}

		/// <summary>
		/// Appends output: to the output stream when one is set, else to the output buffer.
		/// </summary>
		protected virtual void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			if (Size <= 0)
				return;
			if (FOutputIsStream)
				FOutputStream.Write(Buffer, Index, Size);
			else
				FOutput = SBUtils.__Global.SBConcatArrays(FOutput, SBUtils.__Global.CloneArray(Buffer, Index, Size));
		}

		/// <summary>
		/// Copies the output to Buffer at StartIndex; a null Buffer or one smaller than the output
		/// only gets the size (a signature's Final, asked again with room, copies it then).
		/// </summary>
		protected void CopyOutput(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (Buffer == null || Size < FOutput.Length)
			{
				Size = FOutput.Length;
				return;
			}
			Size = FOutput.Length;
			SBUtils.__Global.SBMove(FOutput, 0, Buffer, StartIndex, Size);
		}

		private static Exception Unsupported()
		{
			return new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(88067, "Unsupported operation");
		}

		public virtual void EncryptInit() { throw Unsupported(); }
		public virtual void EncryptUpdate(byte[] Buffer, int Index, int Size) { throw Unsupported(); }
		public virtual void EncryptFinal() { throw Unsupported(); }
		public virtual void DecryptInit() { throw Unsupported(); }
		public virtual void DecryptUpdate(byte[] Buffer, int Index, int Size) { throw Unsupported(); }
		public virtual void DecryptFinal() { throw Unsupported(); }
		public virtual void SignInit(bool Detached) { throw Unsupported(); }
		public virtual void SignUpdate(byte[] Buffer, int Index, int Size) { throw Unsupported(); }
		public virtual void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size) { throw Unsupported(); }
		public virtual void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize) { throw Unsupported(); }
		public virtual void VerifyUpdate(byte[] Buffer, int Index, int Size) { throw Unsupported(); }

		/// <summary>
		/// 0 for a good signature, another value for a bad one.
		/// </summary>
		public virtual int VerifyFinal() { throw Unsupported(); }

		public virtual long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			return 0;
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		/// <summary>
		/// The collected output of the last operation.
		/// </summary>
		public byte[] Output
		{
			get { return FOutput; }
		}

		/// <summary>
		/// When set, output goes to this stream instead of Output.
		/// </summary>
		public Stream OutputStream
		{
			get { return FOutputStream; }
			set
			{
				FOutputStream = value;
				FOutputIsStream = value != null;
			}
		}

		public bool InputIsHash
		{
			get { return FInputIsHash; }
			set { FInputIsHash = value; }
		}

		public TElCustomCryptoKey KeyMaterial
		{
			get { return FKeyMaterial; }
			set { SetKeyMaterial(value); }
		}

		public bool SupportsEncryption
		{
			get { return GetSupportsEncryption(); }
		}

		public bool SupportsSigning
		{
			get { return GetSupportsSigning(); }
		}

		/// <summary>
		/// Says which algorithms a public-key class handles and makes instances of it.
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
				get { return typeof(TElBuiltInPublicKeyCrypto); }
			}

			protected internal virtual bool IsAlgorithmSupported(int Alg)
			{
				return false;
			}

			protected internal virtual bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}

			protected internal virtual string GetName()
			{
				return "";
			}

			protected internal virtual string GetDescription()
			{
				return "";
			}

			public virtual object @new(int Alg)
			{
				throw Unsupported();
			}

			public virtual object @new(byte[] OID)
			{
				throw Unsupported();
			}

			public virtual object @new()
			{
				throw Unsupported();
			}
		}
	}
}
