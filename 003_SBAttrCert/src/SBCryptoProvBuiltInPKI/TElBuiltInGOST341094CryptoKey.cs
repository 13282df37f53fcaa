using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// A GOST R 34.10-94 key (algorithm 29700): the group P, Q, A, the private X and the public
	/// Y = A^X mod P (SB_KEYPROP_GOST_R3410_1994_*), with the public-key, digest and encryption
	/// parameter sets. The raw public form is Y, the raw secret form X (big-endian).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInGOST341094CryptoKey : TElBuiltInCryptoKey
	{
		protected internal byte[] FP = new byte[0], FQ = new byte[0], FA = new byte[0], FX = new byte[0], FY = new byte[0];
		protected internal byte[] FParamSet = new byte[0], FDigestParamSet = new byte[0], FEncryptionParamSet = new byte[0];

		public TElBuiltInGOST341094CryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}

		private static BigInteger Int(byte[] V)
		{
			// A null array counts as empty and gives zero. Bytes are read big-endian as a
			// non-negative number.
			return TElBuiltInRSACryptoKey.Int(V, 0, (V == null) ? 0 : V.Length);
		}

		/// <summary>
		/// The key is public when Y is present and secret when X is present. Validity needs P, Q, A
		/// and at least one of them.
		/// </summary>
		protected override bool GetIsPublic() { return FY.Length > 0; }
		protected override bool GetIsSecret() { return FX.Length > 0; }
		protected override bool GetIsExportable() { return true; }
		protected override bool GetIsPersistent() { return false; }
		protected override bool GetIsValid() { return FP.Length > 0 && FQ.Length > 0 && FA.Length > 0 && (FY.Length > 0 || FX.Length > 0); }
		protected override int GetBits() { return (int)SBECMath.__Global.BitLength(Int(FP)); }
		protected override int GetAlgorithm() { return SBConstants.__Global.SB_ALGORITHM_PK_GOST_R3410_1994; }
		protected override TElCustomCryptoKeyStorage GetKeyStorage() { return null; }

		public override void Reset()
		{
			// Only X and Y are cleared. The group and the parameter sets stay, so Generate can
			// follow a Reset.
			FX = new byte[0];
			FY = new byte[0];
		}

		/// <summary>
		/// A new X below Q and its Y, in the group already set (Bits is not used).
		/// </summary>
		public override void Generate(int Bits, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			// Params are applied before the group is read, so a group supplied there is the one
			// used.
			if (Params != null)
				for (int i = 0; i < Params.Count; i++)
					SetKeyProp(Params.get_OIDs(i), Params[i]);
			BigInteger P = Int(FP), Q = Int(FQ);
			if (P.IsZero || Q.IsZero || FA.Length == 0)
				throw new EElBuiltInCryptoProviderError(88077, "Invalid key parameters");
			// Eight bytes more than Q keeps the bias of the reduction mod Q small. A zero result
			// is drawn again, so X lies in 1..Q-1.
			byte[] Buf = new byte[FQ.Length + 8];
			BigInteger X;
			do
			{
				SBRandom.__Global.SBRndGenerate(Buf, 0, Buf.Length);
				X = Int(Buf) % Q;
			} while (X.IsZero);
			FX = TElBuiltInRSACryptoKey.Bytes(X);
			FY = TElBuiltInRSACryptoKey.Bytes(BigInteger.ModPow(Int(FA), X, P));
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			// Y is taken as given; it is not checked against P, Q or A.
			FY = SBUtils.__Global.CloneArray(Buffer, StartIndex, Size);
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			FX = SBUtils.__Global.CloneArray(Buffer, StartIndex, Size);
			// Y is derived only when P and A are set; otherwise the previous Y is left as it was.
			if (FP.Length > 0 && FA.Length > 0)
				FY = TElBuiltInRSACryptoKey.Bytes(BigInteger.ModPow(Int(FA), Int(FX), Int(FP)));
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey.Export(FY, ref Buffer, StartIndex, ref Size);
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey.Export(FX, ref Buffer, StartIndex, ref Size);
		}

		public override TElCustomCryptoKey Clone(TElCPParameters Params = null)
		{
			// ClonePublic copies the group, Y and the parameter sets; only X is added here.
			TElBuiltInGOST341094CryptoKey R = (TElBuiltInGOST341094CryptoKey)ClonePublic(Params);
			R.FX = SBUtils.__Global.CloneArray(FX);
			return R;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
		{
			TElBuiltInGOST341094CryptoKey R = new TElBuiltInGOST341094CryptoKey(FCryptoProvider);
			R.FP = SBUtils.__Global.CloneArray(FP); R.FQ = SBUtils.__Global.CloneArray(FQ); R.FA = SBUtils.__Global.CloneArray(FA);
			R.FY = SBUtils.__Global.CloneArray(FY);
			R.FParamSet = SBUtils.__Global.CloneArray(FParamSet);
			R.FDigestParamSet = SBUtils.__Global.CloneArray(FDigestParamSet);
			R.FEncryptionParamSet = SBUtils.__Global.CloneArray(FEncryptionParamSet);
			return R;
		}

		public override void ClearPublic() { FY = new byte[0]; }
		public override void ClearSecret() { FX = new byte[0]; }

		/// <summary>
		/// The field is returned by reference so that SetKeyProp can assign it directly. An unknown
		/// ID throws.
		/// </summary>
		private ref byte[] Field(byte[] PropID)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P)) return ref FP;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q)) return ref FQ;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A)) return ref FA;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X)) return ref FX;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y)) return ref FY;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_PARAMSET)) return ref FParamSet;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET)) return ref FDigestParamSet;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET)) return ref FEncryptionParamSet;
			throw new EElCryptoKeyError(88077, "Invalid property value");
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			try
			{
				byte[] V = Field(PropID);
				// An empty field reads as Default, so an unset property and an empty one look the
				// same.
				return (V.Length > 0) ? SBUtils.__Global.CloneArray(V) : Default;
			}
			catch (EElCryptoKeyError)
			{
				// An unknown property gives Default here instead of the exception SetKeyProp
				// raises.
				return Default;
			}
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			Field(PropID) = SBUtils.__Global.CloneArray(Value);
		}

		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			TElBuiltInGOST341094CryptoKey S = Source as TElBuiltInGOST341094CryptoKey;
			// The parameter-set identifiers take no part in the comparison. X is compared only
			// when PublicOnly is false.
			return S != null && SBUtils.__Global.CompareContent(FP, S.FP) && SBUtils.__Global.CompareContent(FQ, S.FQ) &&
				SBUtils.__Global.CompareContent(FA, S.FA) && SBUtils.__Global.CompareContent(FY, S.FY) &&
				(PublicOnly || SBUtils.__Global.CompareContent(FX, S.FX));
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
				get { return typeof(TElBuiltInGOST341094CryptoKey); }
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInGOST341094CryptoKey(CryptoProvider);
			}
		}
	}
}
