using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// A Diffie-Hellman key of the built-in provider (algorithm 29703): P, G, the private X and the
	/// peer's public value, read and written as the SB_KEYPROP_DH_* properties (big-endian
	/// numbers); Y here is the own public value.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInDHCryptoKey : TElBuiltInCryptoKey
	{
		/// <summary>
		/// An empty array means the value is not set; all numbers are big-endian bytes.
		/// </summary>
		internal byte[] FP = new byte[0], FG = new byte[0], FX = new byte[0], FY = new byte[0], FPeerY = new byte[0];

		public TElBuiltInDHCryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}

		/// <summary>
		/// The key counts as public once P and G are set, whether or not Y is.
		/// </summary>
		protected override bool GetIsPublic() { return FP.Length > 0 && FG.Length > 0; }
		protected override bool GetIsSecret() { return FX.Length > 0; }
		protected override bool GetIsExportable() { return true; }
		protected override bool GetIsPersistent() { return false; }
		protected override bool GetIsValid() { return FP.Length > 0 && FG.Length > 0; }
		protected override int GetBits() { return (int)SBECMath.__Global.BitLength(TElBuiltInRSACryptoKey.Int(FP, 0, FP.Length)); }
		protected override int GetAlgorithm() { return SBConstants.__Global.SB_ALGORITHM_PK_DH; }
		protected override TElCustomCryptoKeyStorage GetKeyStorage() { return null; }

		/// <summary>
		/// Reset keeps P, G and the peer value, so Generate can run again in the same group.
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
			GeneratePair(FP, FG, out FX, out FY);
		}

		// A random X in 2..P-2 and Y = G^X mod P; the ElGamal key makes its pair here too.
		internal static void GeneratePair(byte[] FP, byte[] FG, out byte[] FX, out byte[] FY)
		{
			if (FP.Length == 0 || FG.Length == 0)
				throw new EElBuiltInCryptoProviderError(88077, "Invalid key parameters");
			BigInteger P = TElBuiltInRSACryptoKey.Int(FP, 0, FP.Length);
			// Eight extra random bytes keep the reduction mod P - 3 close to uniform.
			byte[] Rnd = new byte[FP.Length + 8];
			SBRandom.__Global.SBRndGenerate(Rnd, 0, Rnd.Length);
			// r mod (P - 3) is 0..P-4, so X is 2..P-2; for example, P = 23 gives X in 2..21. P
			// must exceed 3, since P = 3 divides by zero.
			BigInteger X = TElBuiltInRSACryptoKey.Int(Rnd, 0, Rnd.Length) % (P - 3) + 2;
			FX = TElBuiltInRSACryptoKey.Bytes(X);
			FY = TElBuiltInRSACryptoKey.Bytes(BigInteger.ModPow(TElBuiltInRSACryptoKey.Int(FG, 0, FG.Length), X, P));
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			// This sets the own public value Y; the peer's value is set only through
			// SB_KEYPROP_DH_PEER_Y.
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
			// Clone copies the public part first, then adds its own copy of X.
			TElBuiltInDHCryptoKey R = (TElBuiltInDHCryptoKey)ClonePublic(Params);
			R.FX = SBUtils.__Global.CloneArray(FX);
			return R;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
		{
			TElBuiltInDHCryptoKey R = new TElBuiltInDHCryptoKey(FCryptoProvider);
			R.FP = SBUtils.__Global.CloneArray(FP); R.FG = SBUtils.__Global.CloneArray(FG); R.FY = SBUtils.__Global.CloneArray(FY); R.FPeerY = SBUtils.__Global.CloneArray(FPeerY);
			return R;
		}

		public override void ClearPublic() { FY = new byte[0]; }
		public override void ClearSecret() { FX = new byte[0]; }

		/// <summary>
		/// The ref return lets Get and Set share one lookup. Y is not reachable as a property; an
		/// unknown ID throws.
		/// </summary>
		private ref byte[] Field(byte[] PropID)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_P)) return ref FP;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_G)) return ref FG;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_X)) return ref FX;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y)) return ref FPeerY;
			throw new EElCryptoKeyError(88077, "Invalid property value");
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			try
			{
				byte[] V = Field(PropID);
				// An empty (unset) value reads as Default, the same as an unknown ID.
				return (V.Length > 0) ? SBUtils.__Global.CloneArray(V) : Default;
			}
			catch (EElCryptoKeyError)
			{
				return Default;
			}
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			// SetKeyProp stores a copy, so later changes to Value do not reach the key. An unknown
			// ID throws here, unlike GetKeyProp.
			Field(PropID) = SBUtils.__Global.CloneArray(Value);
		}

		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			TElBuiltInDHCryptoKey S = Source as TElBuiltInDHCryptoKey;
			// The peer value takes no part in equality.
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
			public override Type ActualType { get { return typeof(TElBuiltInDHCryptoKey); } }
			public override object @new(TElCustomCryptoProvider CryptoProvider) { return new TElBuiltInDHCryptoKey(CryptoProvider); }
		}
	}
}
