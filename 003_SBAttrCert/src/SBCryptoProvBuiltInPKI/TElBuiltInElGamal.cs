using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBMath;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// An ElGamal key of the built-in provider (algorithm 29699): P, G, Y and the private X, read
	/// and written as the SB_KEYPROP_ELGAMAL_* properties (big-endian numbers).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInElGamalCryptoKey : TElBuiltInCryptoKey
	{
		/// <summary>
		/// An empty array means the value is not set; all numbers are big-endian bytes.
		/// </summary>
		internal byte[] FP = new byte[0], FG = new byte[0], FX = new byte[0], FY = new byte[0];

		public TElBuiltInElGamalCryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}

		/// <summary>
		/// A null array is read as an empty one, which the conversion turns into a number.
		/// </summary>
		internal static TLInt L(byte[] V)
		{
			TLInt R;
			SBMath.__Global.LCreate(out R);
			SBMath.__Global.LFromBigInteger(R, TElBuiltInRSACryptoKey.Int(V ?? new byte[0], 0, (V == null) ? 0 : V.Length));
			return R;
		}

		internal static byte[] B(TLInt V)
		{
			return TElBuiltInRSACryptoKey.Bytes(SBMath.__Global.LToBigInteger(V));
		}

		protected override bool GetIsPublic() { return FY.Length > 0; }
		protected override bool GetIsSecret() { return FX.Length > 0; }
		protected override bool GetIsExportable() { return true; }
		protected override bool GetIsPersistent() { return false; }
		/// <summary>
		/// Valid needs P, G and at least one of Y or X, so a secret-only key is valid.
		/// </summary>
		protected override bool GetIsValid() { return FP.Length > 0 && FG.Length > 0 && (FY.Length > 0 || FX.Length > 0); }
		protected override int GetBits() { return (int)SBECMath.__Global.BitLength(TElBuiltInRSACryptoKey.Int(FP, 0, FP.Length)); }
		protected override int GetAlgorithm() { return SBConstants.__Global.SB_ALGORITHM_PK_ELGAMAL; }
		protected override TElCustomCryptoKeyStorage GetKeyStorage() { return null; }

		/// <summary>
		/// Reset keeps P and G, so Generate can run again in the same group.
		/// </summary>
		public override void Reset()
		{
			FX = new byte[0];
			FY = new byte[0];
		}

		/// <summary>
		/// A new X and its Y in the group P, G already set (Bits is not used).
		/// </summary>
		public override void Generate(int Bits, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			// This uses the same pair generation as DH: X in 2..P-2 and Y = G^X mod P. P and G
			// must already be set.
			TElBuiltInDHCryptoKey.GeneratePair(FP, FG, out FX, out FY);
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			FY = SBUtils.__Global.CloneArray(Buffer, StartIndex, Size);
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			FX = SBUtils.__Global.CloneArray(Buffer, StartIndex, Size);
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null) { TElBuiltInRSACryptoKey.Export(FY, ref Buffer, StartIndex, ref Size); }
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null) { TElBuiltInRSACryptoKey.Export(FX, ref Buffer, StartIndex, ref Size); }

		public override TElCustomCryptoKey Clone(TElCPParameters Params = null)
		{
			TElBuiltInElGamalCryptoKey R = (TElBuiltInElGamalCryptoKey)ClonePublic(Params);
			R.FX = SBUtils.__Global.CloneArray(FX);
			return R;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
		{
			TElBuiltInElGamalCryptoKey R = new TElBuiltInElGamalCryptoKey(FCryptoProvider);
			R.FP = SBUtils.__Global.CloneArray(FP); R.FG = SBUtils.__Global.CloneArray(FG); R.FY = SBUtils.__Global.CloneArray(FY);
			return R;
		}

		public override void ClearPublic() { FY = new byte[0]; }
		public override void ClearSecret() { FX = new byte[0]; }

		/// <summary>
		/// Unlike DH, Y is reachable here as a property.
		/// </summary>
		private ref byte[] Field(byte[] PropID)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P)) return ref FP;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G)) return ref FG;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X)) return ref FX;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y)) return ref FY;
			throw new EElCryptoKeyError(88077, "Invalid property value");
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			try
			{
				byte[] V = Field(PropID);
				return (V.Length > 0) ? SBUtils.__Global.CloneArray(V) : Default;
			}
			catch (EElCryptoKeyError)
			{
				return Default;
			}
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			// SetKeyProp stores a copy; an unknown ID throws, while GetKeyProp returns Default.
			Field(PropID) = SBUtils.__Global.CloneArray(Value);
		}

		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			TElBuiltInElGamalCryptoKey S = Source as TElBuiltInElGamalCryptoKey;
			return S != null && SBUtils.__Global.CompareContent(FP, S.FP) && SBUtils.__Global.CompareContent(FG, S.FG) &&
				SBUtils.__Global.CompareContent(FY, S.FY) && (PublicOnly || SBUtils.__Global.CompareContent(FX, S.FX));
		}

		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElBuiltInCryptoKey.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();
			public static new MetaClass Instance { get { return fInstance; } }
			public override Type ActualType { get { return typeof(TElBuiltInElGamalCryptoKey); } }
			public override object @new(TElCustomCryptoProvider CryptoProvider) { return new TElBuiltInElGamalCryptoKey(CryptoProvider); }
		}
	}

	/// <summary>
	/// ElGamal for the built-in provider: encryption of a number below P into the DER pair
	/// (A, B), and signatures (the DER pair (R, S)) over the digest of the data (the hash named in
	/// the context properties, SHA-1 otherwise).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInElGamalPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		protected byte[] FSpool = new byte[0];
		protected byte[] FSignature;
		/// <summary>
		/// SHA-1 unless the provider sets HashAlgorithm from the context's hash property.
		/// </summary>
		protected int FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;

		public TElBuiltInElGamalPublicKeyCrypto(int Alg) : base()
		{
		}

		public TElBuiltInElGamalPublicKeyCrypto() : base()
		{
		}

		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}

		protected override bool GetSupportsEncryption() { return true; }
		protected override bool GetSupportsSigning() { return true; }

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if (!(Material is TElBuiltInElGamalCryptoKey))
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			FKeyMaterial = Material;
		}

		private TElBuiltInElGamalCryptoKey Key
		{
			get { return (TElBuiltInElGamalCryptoKey)FKeyMaterial; }
		}

		private void Spool(byte[] Buffer, int Index, int Size)
		{
			FSpool = SBUtils.__Global.SBConcatArrays(FSpool, SBUtils.__Global.CloneArray(Buffer, Index, Size));
		}

		/// <summary>
		/// The digest covers everything spooled since the last Init.
		/// </summary>
		private byte[] Digest()
		{
			TElBuiltInHashFunction H = new TElBuiltInHashFunction(FHashAlgorithm, null, null);
			H.Update(FSpool, 0, FSpool.Length);
			return H.Finish();
		}

		/// <summary>
		/// The first EncodeResult call reports the size; the second fills a buffer of that size.
		/// </summary>
		private static byte[] Pair(TLInt A, TLInt B)
		{
			byte[] Blob = null;
			int Size = 0;
			SBElgamal.__Global.EncodeResult(TElBuiltInElGamalCryptoKey.B(A), TElBuiltInElGamalCryptoKey.B(B), ref Blob, ref Size);
			Blob = new byte[Size];
			SBElgamal.__Global.EncodeResult(TElBuiltInElGamalCryptoKey.B(A), TElBuiltInElGamalCryptoKey.B(B), ref Blob, ref Size);
			return SBUtils.__Global.CloneArray(Blob, 0, Size);
		}

		private static bool Unpair(byte[] Blob, out TLInt A, out TLInt B)
		{
			// Buffers as long as the whole blob bound each half.
			byte[] AB = new byte[Blob.Length], BB = new byte[Blob.Length];
			int AS = AB.Length, BS = BB.Length;
			A = B = null;
			// On a decode failure, A and B stay null and the caller treats the blob as invalid.
			if (!SBElgamal.__Global.DecodeResult(Blob, ref AB, ref AS, ref BB, ref BS))
				return false;
			A = TElBuiltInElGamalCryptoKey.L(SBUtils.__Global.CloneArray(AB, 0, AS));
			B = TElBuiltInElGamalCryptoKey.L(SBUtils.__Global.CloneArray(BB, 0, BS));
			return true;
		}

		public override void SignInit(bool Detached) { Reset(); FSpool = new byte[0]; }
		public override void SignUpdate(byte[] Buffer, int Index, int Size) { Spool(Buffer, Index, Size); }

		/// <summary>
		/// After the first call the signature stays in the output, so the provider's size query and
		/// the real call see the same signature.
		/// </summary>
		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (!FFinished)
			{
				TLInt R = null, S = null;
				// The signature covers the digest of the data, not the raw bytes.
				SBElgamal.__Global.Sign(TElBuiltInElGamalCryptoKey.L(Digest()), TElBuiltInElGamalCryptoKey.L(Key.FP), TElBuiltInElGamalCryptoKey.L(Key.FG), TElBuiltInElGamalCryptoKey.L(Key.FX), ref R, ref S);
				byte[] Sig = Pair(R, S);
				WriteToOutput(Sig, 0, Sig.Length);
				FFinished = true;
			}
			CopyOutput(ref Buffer, StartIndex, ref Size);
		}

		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			Reset();
			FSpool = new byte[0];
			FSignature = SBUtils.__Global.CloneArray(Signature, Index, SigSize);
		}

		public override void VerifyUpdate(byte[] Buffer, int Index, int Size) { Spool(Buffer, Index, Size); }

		public override int VerifyFinal()
		{
			TLInt R, S;
			if (!Unpair(FSignature, out R, out S))
				return 1;
			// Returns 0 for a good signature and 1 otherwise, including a blob that does not
			// decode.
			return SBElgamal.__Global.Verify(TElBuiltInElGamalCryptoKey.L(Digest()), TElBuiltInElGamalCryptoKey.L(Key.FP), TElBuiltInElGamalCryptoKey.L(Key.FG), TElBuiltInElGamalCryptoKey.L(Key.FY), R, S) ? 0 : 1;
		}

		public override void EncryptInit() { Reset(); FSpool = new byte[0]; }
		public override void EncryptUpdate(byte[] Buffer, int Index, int Size) { Spool(Buffer, Index, Size); }

		public override void EncryptFinal()
		{
			TLInt A = null, B = null;
			// All spooled bytes are read as one big-endian number; the class summary requires it
			// to be below P.
			SBElgamal.__Global.Encrypt(TElBuiltInElGamalCryptoKey.L(FSpool), TElBuiltInElGamalCryptoKey.L(Key.FP), TElBuiltInElGamalCryptoKey.L(Key.FG), TElBuiltInElGamalCryptoKey.L(Key.FY), ref A, ref B);
			byte[] C = Pair(A, B);
			WriteToOutput(C, 0, C.Length);
		}

		public override void DecryptInit() { Reset(); FSpool = new byte[0]; }
		public override void DecryptUpdate(byte[] Buffer, int Index, int Size) { Spool(Buffer, Index, Size); }

		public override void DecryptFinal()
		{
			TLInt A, B, M = null;
			// The input is the DER pair (A, B) written by EncryptFinal; anything that does not
			// decode throws.
			if (!Unpair(FSpool, out A, out B))
				throw new EElBuiltInCryptoProviderError("Decryption failed");
			SBElgamal.__Global.Decrypt(TElBuiltInElGamalCryptoKey.L(Key.FP), TElBuiltInElGamalCryptoKey.L(Key.FX), A, B, ref M);
			byte[] P = TElBuiltInElGamalCryptoKey.B(M);
			WriteToOutput(P, 0, P.Length);
		}

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();
			public static new MetaClass Instance { get { return fInstance; } }
			public override Type ActualType { get { return typeof(TElBuiltInElGamalPublicKeyCrypto); } }
			protected internal override bool IsAlgorithmSupported(int Alg) { return Alg == SBConstants.__Global.SB_ALGORITHM_PK_ELGAMAL; }
			protected internal override string GetName() { return "ElGamal"; }
			protected internal override string GetDescription() { return "ElGamal encryption and signatures."; }
			public override object @new(int Alg) { return new TElBuiltInElGamalPublicKeyCrypto(Alg); }
			public override object @new() { return new TElBuiltInElGamalPublicKeyCrypto(); }
		}
	}
}
