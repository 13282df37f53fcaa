using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// A DSA key of the built-in provider (algorithm 29698): the domain P, Q, G with Y (and X).
	/// Its public form is the DER SEQUENCE { P, Q, G, Y }, its secret form SEQUENCE
	/// { P, Q, G, Y, X }; generation is the framework's.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInDSACryptoKey : TElBuiltInCryptoKey
	{
		/// <summary>
		/// Zero means the value is not set.
		/// </summary>
		internal BigInteger FP, FQ, FG, FY, FX;

		public TElBuiltInDSACryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}

		protected override bool GetIsPublic() { return !FY.IsZero; }
		protected override bool GetIsSecret() { return !FX.IsZero; }
		protected override bool GetIsExportable() { return true; }
		protected override bool GetIsPersistent() { return false; }
		/// <summary>
		/// Valid needs the full public part; X is not required.
		/// </summary>
		protected override bool GetIsValid() { return !FP.IsZero && !FQ.IsZero && !FG.IsZero && !FY.IsZero; }
		protected override int GetBits() { return (int)SBECMath.__Global.BitLength(FP); }
		protected override int GetAlgorithm() { return SBConstants.__Global.SB_ALGORITHM_PK_DSA; }
		protected override TElCustomCryptoKeyStorage GetKeyStorage() { return null; }

		public override void Reset()
		{
			FP = FQ = FG = FY = FX = BigInteger.Zero;
		}

		public override void Generate(int Bits, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			// Bits must be a size DSACryptoServiceProvider accepts; P, Q, G, Y and X come from its
			// exported parameters.
			using (System.Security.Cryptography.DSACryptoServiceProvider D = new System.Security.Cryptography.DSACryptoServiceProvider(Bits))
			{
				System.Security.Cryptography.DSAParameters K = D.ExportParameters(true);
				FP = TElBuiltInRSACryptoKey.Int(K.P, 0, K.P.Length);
				FQ = TElBuiltInRSACryptoKey.Int(K.Q, 0, K.Q.Length);
				FG = TElBuiltInRSACryptoKey.Int(K.G, 0, K.G.Length);
				FY = TElBuiltInRSACryptoKey.Int(K.Y, 0, K.Y.Length);
				FX = TElBuiltInRSACryptoKey.Int(K.X, 0, K.X.Length);
			}
		}

		private void Import(byte[] Buffer, int StartIndex, int Size, bool Secret)
		{
			BigInteger[] V = TElBuiltInRSACryptoKey.ReadInts(Buffer, StartIndex, Size);
			// Exactly four integers for a public key and five for a secret one are accepted;
			// ReadInts returning null also rejects the input.
			if (V == null || V.Length != (Secret ? 5 : 4))
				throw new EElBuiltInCryptoProviderError(88070, Secret ? "Invalid secret key" : "Invalid public key");
			FP = V[0]; FQ = V[1]; FG = V[2]; FY = V[3];
			// A public import clears any earlier X, so the key never mixes X from one key with Y
			// from another.
			FX = Secret ? V[4] : BigInteger.Zero;
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			Import(Buffer, StartIndex, Size, false);
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			Import(Buffer, StartIndex, Size, true);
		}

		/// <summary>
		/// The order P, Q, G, Y, X must match Import.
		/// </summary>
		private byte[] Encode(bool Secret)
		{
			byte[] Body = SBUtils.__Global.SBConcatArrays(TElBuiltInRSACryptoKey.DerInt(FP), TElBuiltInRSACryptoKey.DerInt(FQ), TElBuiltInRSACryptoKey.DerInt(FG));
			Body = SBUtils.__Global.SBConcatArrays(Body, TElBuiltInRSACryptoKey.DerInt(FY));
			if (Secret)
				Body = SBUtils.__Global.SBConcatArrays(Body, TElBuiltInRSACryptoKey.DerInt(FX));
			return SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_SEQUENCE, Body);
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey.Export(Encode(false), ref Buffer, StartIndex, ref Size);
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey.Export(Encode(true), ref Buffer, StartIndex, ref Size);
		}

		public override TElCustomCryptoKey Clone(TElCPParameters Params = null)
		{
			TElBuiltInDSACryptoKey R = (TElBuiltInDSACryptoKey)ClonePublic(Params);
			// BigInteger is an immutable value, so the copies share nothing that can change.
			R.FX = FX;
			return R;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
		{
			TElBuiltInDSACryptoKey R = new TElBuiltInDSACryptoKey(FCryptoProvider);
			R.FP = FP; R.FQ = FQ; R.FG = FG; R.FY = FY;
			return R;
		}

		/// <summary>
		/// ClearPublic clears the domain and X as well, not only Y.
		/// </summary>
		public override void ClearPublic() { Reset(); }
		public override void ClearSecret() { FX = BigInteger.Zero; }

		/// <summary>
		/// DSA exposes no key properties: reads give Default and writes throw.
		/// </summary>
		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			return Default;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			throw new EElCryptoKeyError(88077, "Invalid property value");
		}

		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			TElBuiltInDSACryptoKey S = Source as TElBuiltInDSACryptoKey;
			return S != null && S.FP == FP && S.FQ == FQ && S.FG == FG && S.FY == FY && (PublicOnly || S.FX == FX);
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
				get { return typeof(TElBuiltInDSACryptoKey); }
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInDSACryptoKey(CryptoProvider);
			}
		}
	}

	/// <summary>
	/// DSA (FIPS 186) signing and verification of a digest (the input is the hash, its leftmost
	/// bits as many as Q has); signatures in DER (SEQUENCE { r, s }).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInDSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		protected byte[] FSpool = new byte[0];
		protected byte[] FSignature;

		public TElBuiltInDSAPublicKeyCrypto(int Alg) : base()
		{
		}

		public TElBuiltInDSAPublicKeyCrypto() : base()
		{
		}

		protected override bool GetSupportsSigning() { return true; }

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if (!(Material is TElBuiltInDSACryptoKey))
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			FKeyMaterial = Material;
		}

		private TElBuiltInDSACryptoKey Key
		{
			get { return (TElBuiltInDSACryptoKey)FKeyMaterial; }
		}

		/// <summary>
		/// Only the leftmost bits of the digest, as many as Q has, are used. A 32-byte digest with
		/// a 160-bit Q is shifted right by 96 bits; a digest no longer than Q is used whole.
		/// </summary>
		private BigInteger Z()
		{
			BigInteger E = TElBuiltInRSACryptoKey.Int(FSpool, 0, FSpool.Length);
			long Excess = (long)FSpool.Length * 8 - SBECMath.__Global.BitLength(Key.FQ);
			return (Excess > 0) ? E >> (int)Excess : E;
		}

		public override void SignInit(bool Detached)
		{
			Reset();
			FSpool = new byte[0];
		}

		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			FSpool = SBUtils.__Global.SBConcatArrays(FSpool, SBUtils.__Global.CloneArray(Buffer, Index, Size));
		}

		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			// After the first call the signature stays in the output, so a later call copies it
			// again. The provider's size query followed by the real call relies on this to get one
			// signature.
			if (!FFinished)
			{
				TElBuiltInDSACryptoKey K = Key;
				if (K.FX.IsZero)
					throw new EElBuiltInCryptoProviderError(88070, "Invalid secret key");
				// The random value is 8 bytes longer than Q, to keep the reduction mod Q - 1 close
				// to uniform.
				byte[] Rnd = new byte[TElBuiltInRSACryptoKey.Bytes(K.FQ).Length + 8];
				BigInteger R, S;
				do
				{
					SBRandom.__Global.SBRndGenerate(Rnd, 0, Rnd.Length);
					// The nonce k lies in 1..Q-1.
					BigInteger Kv = TElBuiltInRSACryptoKey.Int(Rnd, 0, Rnd.Length) % (K.FQ - 1) + 1;
					R = BigInteger.ModPow(K.FG, Kv, K.FP) % K.FQ;
					// k^(Q-2) mod Q is the inverse of k, which needs Q to be prime.
					S = BigInteger.ModPow(Kv, K.FQ - 2, K.FQ) * ((Z() + K.FX * R) % K.FQ) % K.FQ;
				} while (R.IsZero || S.IsZero);
				byte[] Sig = null;
				int SigSize = 0;
				// The first call reports the DER size; the second fills a buffer of that size.
				SBDSA.__Global.EncodeSignature(TElBuiltInRSACryptoKey.Bytes(R), TElBuiltInRSACryptoKey.Bytes(S), ref Sig, ref SigSize);
				Sig = new byte[SigSize];
				SBDSA.__Global.EncodeSignature(TElBuiltInRSACryptoKey.Bytes(R), TElBuiltInRSACryptoKey.Bytes(S), ref Sig, ref SigSize);
				WriteToOutput(Sig, 0, SigSize);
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
			// Verification spools the digest in the same way as signing, so Z sees the same bytes.
			SignUpdate(Buffer, Index, Size);
		}

		public override int VerifyFinal()
		{
			TElBuiltInDSACryptoKey K = Key;
			// The r and s buffers are as long as the whole signature, which bounds each of them.
			byte[] Rb = new byte[FSignature.Length], Sb = new byte[FSignature.Length];
			int RS = Rb.Length, SS = Sb.Length;
			if (!SBDSA.__Global.DecodeSignature(FSignature, ref Rb, ref RS, ref Sb, ref SS))
				return 1;
			BigInteger R = TElBuiltInRSACryptoKey.Int(Rb, 0, RS), S = TElBuiltInRSACryptoKey.Int(Sb, 0, SS);
			// r and s must lie in 1..Q-1; anything else fails without any further math.
			if (R.IsZero || S.IsZero || R >= K.FQ || S >= K.FQ)
				return 1;
			// w = s^-1 mod Q.
			BigInteger W = BigInteger.ModPow(S, K.FQ - 2, K.FQ);
			BigInteger U1 = Z() * W % K.FQ, U2 = R * W % K.FQ;
			// v = (G^u1 · Y^u2 mod P) mod Q, which must equal r.
			BigInteger V = BigInteger.ModPow(K.FG, U1, K.FP) * BigInteger.ModPow(K.FY, U2, K.FP) % K.FP % K.FQ;
			return (V == R) ? 0 : 1;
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
				get { return typeof(TElBuiltInDSAPublicKeyCrypto); }
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg == SBConstants.__Global.SB_ALGORITHM_PK_DSA;
			}

			protected internal override string GetName() { return "DSA"; }
			protected internal override string GetDescription() { return "DSA signatures."; }

			public override object @new(int Alg) { return new TElBuiltInDSAPublicKeyCrypto(Alg); }
			public override object @new() { return new TElBuiltInDSAPublicKeyCrypto(); }
		}
	}
}
