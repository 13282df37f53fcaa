using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// GOST R 34.10-2001 signatures for the built-in provider on a GOST 2001 key: the GOST
	/// R 34.11-94 digest of the data (the key's digest parameter set), read as a little-endian
	/// number as the GOST 94 class reads its digest, signed as s || r.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInGOST2001PublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		protected TElBuiltInHashFunction FHash;
		protected byte[] FSignature;

		public TElBuiltInGOST2001PublicKeyCrypto(int Alg) : base()
		{
		}

		public TElBuiltInGOST2001PublicKeyCrypto() : base()
		{
		}

		/// <summary>
		/// Signing is always supported; no encryption support is declared here.
		/// </summary>
		protected override bool GetSupportsSigning() { return true; }

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// Only a GOST 34.10-2001 key is accepted, because Key casts FKeyMaterial to that type
			// without checking.
			if (!(Material is TElBuiltInGOST34102001CryptoKey))
				throw new EElBuiltInCryptoProviderError(88070, "Bad key material");
			FKeyMaterial = Material;
		}

		private TElBuiltInGOST34102001CryptoKey Key
		{
			get { return (TElBuiltInGOST34102001CryptoKey)FKeyMaterial; }
		}

		private void StartHash()
		{
			TElCPParameters P = new TElCPParameters();
			// The digest parameter set is passed only when the key has a non-empty one; otherwise
			// the hash gets no parameter set.
			if (Key.FDigestParamSet != null && Key.FDigestParamSet.Length > 0)
				P.Add(SBCryptoProv.__Global.SB_CTXPROP_GOSTR3411_1994_PARAMSET, Key.FDigestParamSet, 0);
			FHash = new TElBuiltInHashFunction(28940, P, null);
		}

		private byte[] Digest()
		{
			// Finish's output is reversed so that Sign and Verify read the digest as a
			// little-endian number.
			return SBUtils.__Global.ChangeByteOrder(FHash.Finish());
		}

		public override void SignInit(bool Detached)
		{
			// StartHash replaces FHash, so no data from an earlier operation reaches this digest.
			Reset();
			StartHash();
		}

		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			FHash.Update(Buffer, Index, Size);
		}

		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			// Once FFinished is set, later calls only copy the stored signature and do not sign
			// again.
			if (!FFinished)
			{
				SBECCommon.TElECDomainParameters D = Key.FDomainParameters;
				byte[] E = Digest();
				byte[] Sig = null;
				int SigSize = 0;
				// This first call, with Sig null, only obtains SigSize; its result is ignored.
				SBGOST341001.__Global.Sign(E, Key.FD, D.A, D.B, D.X, D.Y, D.N, D.P, ref Sig, ref SigSize);
				Sig = new byte[SigSize];
				if (!SBGOST341001.__Global.Sign(E, Key.FD, D.A, D.B, D.X, D.Y, D.N, D.P, ref Sig, ref SigSize))
					throw new EElBuiltInCryptoProviderError("Signing failed");
				WriteToOutput(Sig, 0, SigSize);
				FFinished = true;
			}
			CopyOutput(ref Buffer, StartIndex, ref Size);
		}

		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			Reset();
			StartHash();
			// The signature is copied, so the caller may reuse its buffer before VerifyFinal.
			FSignature = SBUtils.__Global.CloneArray(Signature, Index, SigSize);
		}

		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			FHash.Update(Buffer, Index, Size);
		}

		public override int VerifyFinal()
		{
			SBECCommon.TElECDomainParameters D = Key.FDomainParameters;
			// 0 means the signature matches and 1 means it does not; a mismatch throws nothing.
			return SBGOST341001.__Global.Verify(Digest(), Key.FQX, Key.FQY, FSignature, D.A, D.B, D.X, D.Y, D.N, D.P) ? 0 : 1;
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
			public override Type ActualType { get { return typeof(TElBuiltInGOST2001PublicKeyCrypto); } }
			protected internal override bool IsAlgorithmSupported(int Alg) { return Alg == SBConstants.__Global.SB_ALGORITHM_PK_GOST_R3410_2001; }
			protected internal override string GetName() { return "GOST R 34.10-2001"; }
			protected internal override string GetDescription() { return "GOST R 34.10-2001 signatures."; }
			public override object @new(int Alg) { return new TElBuiltInGOST2001PublicKeyCrypto(Alg); }
			public override object @new() { return new TElBuiltInGOST2001PublicKeyCrypto(); }
		}
	}
}
