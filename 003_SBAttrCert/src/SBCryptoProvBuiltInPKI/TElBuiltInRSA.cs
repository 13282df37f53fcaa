using System;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// An RSA key of the built-in provider (algorithm 29697). The public form is the PKCS #1
	/// RSAPublicKey, the secret form the PKCS #1 RSAPrivateKey (DER); generation is the
	/// framework's.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInRSACryptoKey : TElBuiltInCryptoKey
	{
		internal BigInteger FN, FE, FD, FP, FQ, FDP, FDQ, FQInv;

		public TElBuiltInRSACryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}

		internal static BigInteger Int(byte[] V, int Index, int Size)
		{
			// The extra zero byte keeps the top bit from being read as a sign. {0x80} becomes
			// {0x80,0x00}, which is 128, not -128. Size 0 gives zero.
			byte[] R = new byte[Size + 1];
			for (int i = 0; i < Size; i++)
				R[i] = V[Index + Size - 1 - i];
			return new BigInteger(R);
		}

		internal static byte[] Bytes(BigInteger V, int Len = 0)
		{
			// ToByteArray is little-endian with sign padding. For 128 it gives {0x80,0x00};
			// trimming leaves L=1, and with Len 3 the result is {0x00,0x00,0x80}. Zero gives
			// {0x00}. A value longer than Len is not cut.
			byte[] B = V.ToByteArray();
			int L = B.Length;
			while (L > 1 && B[L - 1] == 0)
				L--;
			int Out = Math.Max(L, Len);
			byte[] R = new byte[Out];
			for (int i = 0; i < L; i++)
				R[Out - 1 - i] = B[i];
			return R;
		}

		internal static byte[] DerInt(BigInteger V)
		{
			return SBASN1.__Global.WriteInteger(Bytes(V));
		}

		// The INTEGERs of a DER SEQUENCE of INTEGERs, or null for data of another shape.
		internal static BigInteger[] ReadInts(byte[] Buf, int Index, int Size)
		{
			int Pos = Index, End = Index + Size;
			int Len;
			// The SEQUENCE must end exactly at Index + Size; trailing bytes make the data
			// unreadable.
			if (!ReadHeader(Buf, ref Pos, End, SBASN1.__Global.SB_ASN1_SEQUENCE, out Len) || Pos + Len != End)
				return null;
			System.Collections.Generic.List<BigInteger> R = new System.Collections.Generic.List<BigInteger>();
			while (Pos < End)
			{
				if (!ReadHeader(Buf, ref Pos, End, SBASN1.__Global.SB_ASN1_INTEGER, out Len))
					return null;
				R.Add(Int(Buf, Pos, Len));
				Pos += Len;
			}
			return R.ToArray();
		}

		/// <summary>
		/// The tag is one byte. The length is short form, or long form with 1 to 3 length bytes;
		/// for example, 82 01 00 gives 256. An indefinite length (0x80) is refused. Pos ends at the
		/// contents.
		/// </summary>
		internal static bool ReadHeader(byte[] Buf, ref int Pos, int End, byte Tag, out int Len)
		{
			Len = 0;
			if (Pos + 2 > End || Buf[Pos] != Tag)
				return false;
			int L = Buf[Pos + 1];
			Pos += 2;
			if (L >= 0x80)
			{
				int N = L & 0x7F;
				if (N == 0 || N > 3 || Pos + N > End)
					return false;
				L = 0;
				for (int i = 0; i < N; i++)
					L = (L << 8) | Buf[Pos++];
			}
			Len = L;
			return Pos + L <= End;
		}

		protected override bool GetIsPublic() { return !FN.IsZero; }
		protected override bool GetIsSecret() { return !FD.IsZero; }
		protected override bool GetIsExportable() { return true; }
		protected override bool GetIsPersistent() { return false; }
		protected override bool GetIsValid() { return !FN.IsZero && !FE.IsZero; }
		protected override int GetBits() { return (int)SBECMath.__Global.BitLength(FN); }
		protected override int GetAlgorithm() { return SBConstants.__Global.SB_ALGORITHM_PK_RSA; }
		protected override TElCustomCryptoKeyStorage GetKeyStorage() { return null; }

		public override void Reset()
		{
			// Zero means absent; GetIsPublic, GetIsSecret and GetIsValid test for it.
			FN = FE = FD = FP = FQ = FDP = FDQ = FQInv = BigInteger.Zero;
		}

		public override void Generate(int Bits, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			using (RSA R = new RSACryptoServiceProvider(Bits))
			{
				// ExportParameters gives big-endian arrays, which Int reverses.
				RSAParameters K = R.ExportParameters(true);
				FN = Int(K.Modulus, 0, K.Modulus.Length);
				FE = Int(K.Exponent, 0, K.Exponent.Length);
				FD = Int(K.D, 0, K.D.Length);
				FP = Int(K.P, 0, K.P.Length);
				FQ = Int(K.Q, 0, K.Q.Length);
				FDP = Int(K.DP, 0, K.DP.Length);
				FDQ = Int(K.DQ, 0, K.DQ.Length);
				FQInv = Int(K.InverseQ, 0, K.InverseQ.Length);
			}
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			BigInteger[] V = ReadInts(Buffer, StartIndex, Size);
			// Exactly two INTEGERs are accepted: the modulus, then the exponent.
			if (V == null || V.Length != 2)
				throw new EElBuiltInCryptoProviderError(88070, "Invalid public key");
			// The key is cleared first, so secret values of an earlier key do not stay with the
			// new modulus.
			Reset();
			FN = V[0];
			FE = V[1];
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			BigInteger[] V = ReadInts(Buffer, StartIndex, Size);
			if (V == null || V.Length < 9)
				throw new EElBuiltInCryptoProviderError(88070, "Invalid secret key");
			// V[0], the version, is skipped. INTEGERs after the ninth are ignored.
			FN = V[1]; FE = V[2]; FD = V[3]; FP = V[4]; FQ = V[5]; FDP = V[6]; FDQ = V[7]; FQInv = V[8];
		}

		// Value to Buffer at StartIndex; a null Buffer or zero Size only asks for the size.
		internal static void Export(byte[] Value, ref byte[] Buffer, int StartIndex, ref int Size)
		{
			// A non-zero Size smaller than Value throws. On success, Size becomes the number of
			// bytes written.
			if (Size == 0 || Buffer == null)
				Size = Value.Length;
			else if (Size >= Value.Length)
			{
				Size = Value.Length;
				SBUtils.__Global.SBMove(Value, 0, Buffer, StartIndex, Size);
			}
			else
				throw new EElBuiltInCryptoProviderError(88080, "Buffer too small");
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			Export(SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_SEQUENCE, SBUtils.__Global.SBConcatArrays(DerInt(FN), DerInt(FE))), ref Buffer, StartIndex, ref Size);
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			// The version 0 comes first, then the eight values in the order ImportSecret reads at
			// indices 1 to 8.
			byte[] Body = DerInt(BigInteger.Zero);
			foreach (BigInteger V in new[] { FN, FE, FD, FP, FQ, FDP, FDQ, FQInv })
				Body = SBUtils.__Global.SBConcatArrays(Body, DerInt(V));
			Export(SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_SEQUENCE, Body), ref Buffer, StartIndex, ref Size);
		}

		public override TElCustomCryptoKey Clone(TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey R = (TElBuiltInRSACryptoKey)ClonePublic(Params);
			// BigInteger is a struct, so these assignments copy the values.
			R.FD = FD; R.FP = FP; R.FQ = FQ; R.FDP = FDP; R.FDQ = FDQ; R.FQInv = FQInv;
			return R;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey R = new TElBuiltInRSACryptoKey(FCryptoProvider);
			R.FN = FN;
			R.FE = FE;
			return R;
		}

		public override void ClearPublic()
		{
			Reset();
		}

		public override void ClearSecret()
		{
			FD = FP = FQ = FDP = FDQ = FQInv = BigInteger.Zero;
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			// This key has no properties: GetKeyProp always returns Default and SetKeyProp always
			// throws.
			return Default;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			throw new EElCryptoKeyError(88077, "Invalid property value");
		}

		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey S = Source as TElBuiltInRSACryptoKey;
			// Only N and E make up the public part; D alone decides the secret part.
			return S != null && S.FN == FN && S.FE == FE && (PublicOnly || S.FD == FD);
		}

		// Raw RSA with the private key (by the CRT when the primes are known).
		internal BigInteger PrivateOp(BigInteger M)
		{
			if (FD.IsZero)
				throw new EElBuiltInCryptoProviderError(88070, "Invalid secret key");
			// Without both primes, the plain exponent D is used.
			if (FP.IsZero || FQ.IsZero)
				return BigInteger.ModPow(M, FD, FN);
			BigInteger M1 = BigInteger.ModPow(M % FP, FDP, FP), M2 = BigInteger.ModPow(M % FQ, FDQ, FQ);
			// M1 - M2 can be negative. C# % keeps the sign, so the value is reduced with ModP. The
			// result is M2 + H·Q.
			BigInteger H = SBECMath.__Global.ModP(FQInv * (M1 - M2), FP);
			return M2 + H * FQ;
		}

		internal BigInteger PublicOp(BigInteger M)
		{
			return BigInteger.ModPow(M, FE, FN);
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
				get { return typeof(TElBuiltInRSACryptoKey); }
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInRSACryptoKey(CryptoProvider);
			}
		}
	}

	/// <summary>
	/// RSA PKCS #1 v1.5 for the built-in provider. Signing and verification take the digest
	/// (the input is the hash); with a hash algorithm in the context properties
	/// (SB_CTXPROP_HASH_ALGORITHM, its OID) the digest is wrapped in a DigestInfo, without one it
	/// is signed bare. Encryption pads with random bytes (type 2).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInRSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		protected byte[] FSpool = new byte[0];
		protected byte[] FHashOID = new byte[0];
		protected byte[] FSignature;

		public TElBuiltInRSAPublicKeyCrypto(int Alg) : base()
		{
		}

		public TElBuiltInRSAPublicKeyCrypto() : base()
		{
		}

		/// <summary>
		/// The hash whose DigestInfo wraps the digest (its OID; empty for a bare digest).
		/// </summary>
		public byte[] HashOID
		{
			get { return FHashOID; }
			set { FHashOID = SBUtils.__Global.CloneArray(value); }
		}

		protected override bool GetSupportsEncryption() { return true; }
		protected override bool GetSupportsSigning() { return true; }

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if (!(Material is TElBuiltInRSACryptoKey))
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			FKeyMaterial = Material;
		}

		private TElBuiltInRSACryptoKey Key
		{
			get { return (TElBuiltInRSACryptoKey)FKeyMaterial; }
		}

		private int ModLen
		{
			// This is the modulus length in bytes: both 2047 and 2048 bits give 256.
			get { return (Key.Bits + 7) / 8; }
		}

		private byte[] EncodedDigest()
		{
			if (FHashOID == null || FHashOID.Length == 0)
				return FSpool;
			// Every DER length is written as a single byte, so each part must stay under 128
			// bytes. The hash parameters are NULL. For a 9-byte OID and a 32-byte digest the parts
			// are 13, 15, 34 and 49 bytes, and 51 bytes in all.
			byte[] Alg = SBUtils.__Global.SBConcatArrays(new byte[] { 6, (byte)FHashOID.Length }, FHashOID, new byte[] { 5, 0 });
			byte[] AlgSeq = SBUtils.__Global.SBConcatArrays(new byte[] { 0x30, (byte)Alg.Length }, Alg);
			byte[] Oct = SBUtils.__Global.SBConcatArrays(new byte[] { 4, (byte)FSpool.Length }, FSpool);
			byte[] Body = SBUtils.__Global.SBConcatArrays(AlgSeq, Oct);
			return SBUtils.__Global.SBConcatArrays(new byte[] { 0x30, (byte)Body.Length }, Body);
		}

		// EMSA-PKCS1-v1_5: 00 01 FF..FF 00 T.
		private byte[] Pad1(byte[] T)
		{
			int K = ModLen;
			// The 11 bytes are three fixed bytes plus at least eight 0xFF bytes. EM[0] and the
			// byte before T remain zero. For K=256 and T of 51 bytes, the 0xFF bytes run from 2 to
			// 203, 204 is zero, and T starts at 205.
			if (T.Length > K - 11)
				throw new EElBuiltInCryptoProviderError("Input too long");
			byte[] EM = new byte[K];
			EM[1] = 1;
			for (int i = 2; i < K - T.Length - 1; i++)
				EM[i] = 0xFF;
			Array.Copy(T, 0, EM, K - T.Length, T.Length);
			return EM;
		}

		public override void SignInit(bool Detached)
		{
			Reset();
			// The spool collects the input, which is the digest itself; nothing is hashed here.
			FSpool = new byte[0];
		}

		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			FSpool = SBUtils.__Global.SBConcatArrays(FSpool, SBUtils.__Global.CloneArray(Buffer, Index, Size));
		}

		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (!FFinished)
			{
				BigInteger M = TElBuiltInRSACryptoKey.Int(Pad1(EncodedDigest()), 0, ModLen);
				// Padding to ModLen makes the signature exactly ModLen bytes even when its value
				// has leading zeros.
				byte[] S = TElBuiltInRSACryptoKey.Bytes(Key.PrivateOp(M), ModLen);
				WriteToOutput(S, 0, S.Length);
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

		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			// Verify, encrypt and decrypt all collect their input in the same spool.
			SignUpdate(Buffer, Index, Size);
		}

		public override int VerifyFinal()
		{
			// An empty signature, one longer than the modulus, or one not below N is reported as
			// invalid (1) without an exception.
			if (FSignature == null || FSignature.Length == 0 || FSignature.Length > ModLen)
				return 1;
			BigInteger S = TElBuiltInRSACryptoKey.Int(FSignature, 0, FSignature.Length);
			if (S >= Key.FN)
				return 1;
			byte[] EM = TElBuiltInRSACryptoKey.Bytes(Key.PublicOp(S), ModLen);
			// The expected block is rebuilt and compared whole, instead of the received padding
			// being parsed.
			return SBUtils.__Global.CompareContent(EM, Pad1(EncodedDigest())) ? 0 : 1;
		}

		public override void EncryptInit()
		{
			Reset();
			FSpool = new byte[0];
		}

		public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			SignUpdate(Buffer, Index, Size);
		}

		// EME-PKCS1-v1_5: 00 02 PS 00 M, PS random non-zero bytes.
		public override void EncryptFinal()
		{
			int K = ModLen;
			// The same bound of K - 11 applies. The padding bytes are drawn until they are
			// non-zero, so the first zero after EM[1] is the separator.
			if (FSpool.Length > K - 11)
				throw new EElBuiltInCryptoProviderError("Input too long");
			byte[] EM = new byte[K];
			EM[1] = 2;
			byte[] One = new byte[1];
			for (int i = 2; i < K - FSpool.Length - 1; i++)
			{
				do
					SBRandom.__Global.SBRndGenerate(One, 0, 1);
				while (One[0] == 0);
				EM[i] = One[0];
			}
			Array.Copy(FSpool, 0, EM, K - FSpool.Length, FSpool.Length);
			// The ciphertext is left-padded to exactly K bytes.
			byte[] C = TElBuiltInRSACryptoKey.Bytes(Key.PublicOp(TElBuiltInRSACryptoKey.Int(EM, 0, K)), K);
			WriteToOutput(C, 0, C.Length);
		}

		public override void DecryptInit()
		{
			EncryptInit();
		}

		public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			SignUpdate(Buffer, Index, Size);
		}

		public override void DecryptFinal()
		{
			int K = ModLen;
			byte[] EM = TElBuiltInRSACryptoKey.Bytes(Key.PrivateOp(TElBuiltInRSACryptoKey.Int(FSpool, 0, FSpool.Length)), K);
			// The block must start with 00 02. Sep is the first zero from index 2, or -1 if there
			// is none. A Sep below 10 means fewer than eight padding bytes; with Sep = 10 they
			// fill bytes 2 to 9.
			int Sep = (EM[0] == 0 && EM[1] == 2) ? Array.IndexOf(EM, (byte)0, 2) : -1;
			if (Sep < 10)
				throw new EElBuiltInCryptoProviderError("Decryption failed");
			// The message is the K - Sep - 1 bytes after the separator.
			WriteToOutput(EM, Sep + 1, K - Sep - 1);
		}

		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			// ModLen is returned for every operation; decryption output is shorter.
			return ModLen;
		}

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();

			public static new MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElBuiltInRSAPublicKeyCrypto); }
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg == SBConstants.__Global.SB_ALGORITHM_PK_RSA;
			}

			protected internal override string GetName()
			{
				return "RSA";
			}

			protected internal override string GetDescription()
			{
				return "RSA PKCS #1 v1.5 encryption and signatures.";
			}

			public override object @new(int Alg)
			{
				return new TElBuiltInRSAPublicKeyCrypto(Alg);
			}

			public override object @new()
			{
				return new TElBuiltInRSAPublicKeyCrypto();
			}
		}
	}
}
