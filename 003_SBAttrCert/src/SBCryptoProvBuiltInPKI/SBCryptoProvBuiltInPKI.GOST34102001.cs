/*
 * Holds a GOST elliptic-curve key pair for the built-in provider: the secret scalar FD, the public
 * point as separate coordinates FQX and FQY, and the OIDs of the curve, digest and encryption
 * parameter sets. Key material comes in through Generate, ImportPublic, ImportSecret or SetKeyProp
 * and goes out through ExportPublic, ExportSecret or GetKeyProp. Import and export reverse the
 * byte order of each value, while GetKeyProp, and SetKeyProp for single coordinates and for D, use
 * the stored order. The flags FPublicKey and FSecretKey record which halves are present, and they
 * gate both export and validation. Every path that sets a curve goes through LoadParamset, which
 * feeds the FDomainParameters used by generation and validation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBUtils;
using SBConstants;
using SBGOST341001;
using SBECCommon;
using SBCryptoProvUtils;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBCryptoProv.__Global;

namespace SBCryptoProvBuiltInPKI
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElBuiltInGOST34102001CryptoKey : TElBuiltInCryptoKey
	{
		/// <summary>
		/// Becomes true once both coordinates are present, or through EC_Q, ImportPublic or
		/// Generate. While it is false, ExportPublic writes nothing and GetIsValid skips the
		/// coordinate checks.
		/// </summary>
		internal bool FPublicKey;

		/// <summary>
		/// Set by Generate and by any SetKeyProp of EC_D; cleared by ClearSecret and Reset.
		/// </summary>
		internal bool FSecretKey;

		/// <summary>
		/// Public point coordinates in stored byte order. This is the reverse of each half that
		/// ExportPublic writes and that SetKeyProp(EC_Q) reads.
		/// </summary>
		internal byte[] FQX;

		internal byte[] FQY;

		/// <summary>
		/// Concatenation buffer that GetKeyProp(EC_Q) rebuilds from FQX and FQY on each call; the
		/// other paths only resize it.
		/// </summary>
		internal byte[] FQ;

		/// <summary>
		/// Secret scalar in stored order; ImportSecret and ExportSecret reverse it at the boundary.
		/// </summary>
		internal byte[] FD;

		internal TElECDomainParameters FDomainParameters;

		/// <summary>
		/// Curve parameter set OID; LoadParamset pushes it into FDomainParameters.
		/// </summary>
		internal byte[] FParamSet;

		internal byte[] FDigestParamSet;

		internal byte[] FEncryptionParamSet;

		internal void LoadParamset(byte[] Paramset)
		{
			// Only the six listed curve OIDs are accepted, and the accepted one is handed to
			// FDomainParameters through CurveOID. Any other value raises EElCryptoKeyError and
			// leaves CurveOID as it was. Callers assign FParamSet before calling, so a rejected
			// OID still stays in FParamSet.
			if (CompareContent(Paramset, SB_OID_EC_GOST_CP_TEST) || CompareContent(Paramset, SB_OID_EC_GOST_CP_A) || CompareContent(Paramset, SB_OID_EC_GOST_CP_B) || CompareContent(Paramset, SB_OID_EC_GOST_CP_C) || CompareContent(Paramset, SB_OID_EC_GOST_CP_XCHA) || CompareContent(Paramset, SB_OID_EC_GOST_CP_XCHB))
			{
				FDomainParameters.CurveOID = Paramset;
				return;
			}
			throw new EElCryptoKeyError(88077, "Invalid property value");
		}

		protected override bool GetIsPublic()
		{
			bool result = false;
			result = FPublicKey;
			return result;
		}

		protected override bool GetIsSecret()
		{
			bool result = false;
			result = FSecretKey;
			return result;
		}

		/// <summary>
		/// Every key reports itself as exportable, never persistent, and with no key storage.
		/// </summary>
		protected override bool GetIsExportable()
		{
			bool result = false;
			result = true;
			return result;
		}

		protected override bool GetIsPersistent()
		{
			bool result = false;
			result = false;
			return result;
		}

		protected override bool GetIsValid()
		{
			bool result = false;
			// Validation runs in stages. First the domain parameters must pass Check. Then each
			// half that the flags claim must be non-empty. Only then does ValidateKey see all of
			// FD, FQX and FQY, which may be empty for the half whose flag is false.
			result = FDomainParameters.Check();
			if (result)
			{
				if (FPublicKey)
				{
					result = result && FQX != null && FQX.Length > 0;
					result = result && FQY != null && FQY.Length > 0;
				}
				if (FSecretKey)
				{
					result = result && FD != null && FD.Length > 0;
				}
				if (result)
				{
					result = (result && SBECCommon.__Global.ValidateKey(FDomainParameters, FD, FQX, FQY));
				}
			}
			return result;
		}

		protected override int GetAlgorithm()
		{
			int result = 0;
			// Fixed algorithm code for this key type; Equals rejects any Source whose Algorithm
			// differs.
			result = 29706;
			return result;
		}

		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			TElCustomCryptoKeyStorage result = null;
			result = null;
			return result;
		}

		protected override int GetBits()
		{
			int result = 0;
			// A fixed 512 is returned whatever curve is loaded.
			result = 512;
			return result;
		}

		public TElBuiltInGOST34102001CryptoKey(TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			// The domain parameters must exist before Reset, because Reset loads the default curve
			// into them.
			FDomainParameters = new TElECDomainParameters();
			Reset();
		}

		public override void Destroy()
		{
			// FreeAndNil takes a ref object, so the field goes through a local and the nulled
			// result is written back.
			object domainParameters = FDomainParameters;
			FreeAndNil(ref domainParameters);
			FDomainParameters = (TElECDomainParameters)domainParameters;
			ReleaseArray(ref FQX);
			ReleaseArray(ref FQY);
			ReleaseArray(ref FQ);
			ReleaseArray(ref FD);
			ReleaseArray(ref FParamSet);
			ReleaseArray(ref FDigestParamSet);
			ReleaseArray(ref FEncryptionParamSet);
			base.Destroy();
		}

		public override void Reset()
		{
			TElBuiltInGOST34102001CryptoKey self = this;
			base.Reset();
			SetLength(ref FQ, 0);
			SetLength(ref FQX, 0);
			SetLength(ref FQY, 0);
			SetLength(ref FD, 0);
			// The defaults are curve parameter set A plus its digest and encryption parameter
			// sets; key material and both flags are cleared.
			FParamSet = SB_OID_EC_GOST_CP_A;
			self.LoadParamset(SB_OID_EC_GOST_CP_A);
			FDigestParamSet = SB_OID_GOST_R3411_1994_PARAM_CP;
			FEncryptionParamSet = SB_OID_GOST_28147_1989_PARAM_CP_A;
			FPublicKey = false;
			FSecretKey = false;
		}

		public override void Generate(int Bits, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			int AKeySize = 0;
			int AXSize = 0;
			int AYSize = 0;
			// Params are applied first, so a curve given there decides the domain parameters used
			// below.
			if (Params != null)
			{
				int i = 0;
				for (int last = Params.Count - 1; i <= last; i++)
				{
					SetKeyProp(Params.get_OIDs(i), Params[i]);
				}
			}
			FPublicKey = false;
			FSecretKey = false;
			// FParamSet is assigned before LoadParamset validates it, so an empty value that was
			// rejected there stays in the field and is caught here.
			if (FParamSet == null || FParamSet.Length == 0)
			{
				throw new EElBuiltInCryptoProviderError(88077, "Invalid elliptic curve domain parameters");
			}
			AKeySize = 0;
			// The first call runs with all sizes zero. Its result is ignored, and only the sizes
			// it reports through the ref parameters are kept, to size FD, FQX and FQY for the
			// second call.
			SBGOST341001.__Global.Generate(FDomainParameters.A, FDomainParameters.B, FDomainParameters.X, FDomainParameters.Y, FDomainParameters.N, FDomainParameters.P, FDomainParameters.Field, ref FD, ref AKeySize, ref FQX, ref AXSize, ref FQY, ref AYSize);
			SetLength(ref FD, AKeySize);
			SetLength(ref FQX, AXSize);
			SetLength(ref FQY, AYSize);
			// The second call fills the buffers. On failure it raises, and both flags stay false
			// because they were cleared above.
			if (!SBGOST341001.__Global.Generate(FDomainParameters.A, FDomainParameters.B, FDomainParameters.X, FDomainParameters.Y, FDomainParameters.N, FDomainParameters.P, FDomainParameters.Field, ref FD, ref AKeySize, ref FQX, ref AXSize, ref FQY, ref AYSize))
			{
				throw new EElBuiltInCryptoProviderError(88095, "Key generation failed");
			}
			// The buffers are trimmed to the lengths actually written, and FQ is emptied so that
			// GetKeyProp(EC_Q) rebuilds it.
			SetLength(ref FD, AKeySize);
			SetLength(ref FQX, AXSize);
			SetLength(ref FQY, AYSize);
			SetLength(ref FQ, 0);
			FPublicKey = true;
			FSecretKey = true;
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			byte[] array = null;
			try
			{
				// ClearPublic resets the whole key, so it runs before any curve or parameter sets
				// from Params are applied.
				ClearPublic();
				if (Params != null)
				{
					int i = 0;
					for (int last = Params.Count - 1; i <= last; i++)
					{
						SetKeyProp(Params.get_OIDs(i), Params[i]);
					}
				}
				// The slice goes in as EC_Q, so Size must be exactly 64 or SetKeyProp throws. With
				// 64 bytes, bytes 0 to 31 reversed become FQX and bytes 32 to 63 reversed become
				// FQY.
				SetLength(ref array, Size);
				SBMove(Buffer, StartIndex, array, 0, Size);
				SetKeyProp(SB_KEYPROP_EC_Q, array);
			}
			finally
			{
				ReleaseArray(ref array);
			}
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			byte[] array = null;
			try
			{
				// Unlike ImportPublic, the parameters are applied first and only the secret is
				// cleared afterwards, so an existing public point survives.
				if (Params != null)
				{
					int i = 0;
					for (int last = Params.Count - 1; i <= last; i++)
					{
						SetKeyProp(Params.get_OIDs(i), Params[i]);
					}
				}
				ClearSecret();
				SetLength(ref array, Size);
				// A Size of 0 leaves the key without a secret. Otherwise the buffer is reversed
				// into stored order before it becomes FD.
				if (Size > 0)
				{
					SBMove(Buffer, StartIndex, array, 0, Size);
					SetKeyProp(SB_KEYPROP_EC_D, ChangeByteOrder(array));
				}
			}
			finally
			{
				ReleaseArray(ref array);
			}
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			byte[] src = null;
			byte[] src2 = null;
			byte[] array = null;
			try
			{
				// With no public key, Size 0 signals that nothing was written.
				if (!FPublicKey)
				{
					Size = 0;
					return;
				}
				src = ChangeByteOrder(GetKeyProp(SB_KEYPROP_EC_QX));
				src2 = ChangeByteOrder(GetKeyProp(SB_KEYPROP_EC_QY));
				// This is a size query: when the caller's Size is too small, nothing is copied and
				// Size returns the required length. For two 32-byte coordinates, a call with Size
				// 0 gets 64 back.
				if ((src != null ? src.Length : 0) + (src2 != null ? src2.Length : 0) > Size)
				{
					Size = (src != null ? src.Length : 0) + (src2 != null ? src2.Length : 0);
					return;
				}
				// The output is reversed X followed by reversed Y, the same layout that
				// SetKeyProp(EC_Q) reads, so ExportPublic and ImportPublic round-trip.
				SetLength(ref array, (src != null ? src.Length : 0) + (src2 != null ? src2.Length : 0));
				SBMove(src, 0, array, 0, (src != null) ? src.Length : 0);
				SBMove(src2, 0, array, (src != null) ? src.Length : 0, (src2 != null) ? src2.Length : 0);
				Size = ((array != null) ? array.Length : 0);
				SBMove(array, 0, Buffer, StartIndex, Size);
			}
			finally
			{
				ReleaseArray(ref src);
				ReleaseArray(ref src2);
				ReleaseArray(ref array);
			}
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			byte[] src = null;
			try
			{
				if (!FSecretKey)
				{
					Size = 0;
					return;
				}
				src = ChangeByteOrder(GetKeyProp(SB_KEYPROP_EC_D));
				// The same size query as ExportPublic: too small a Size gets the needed length
				// back, with nothing written.
				if ((src != null ? src.Length : 0) > Size)
				{
					Size = ((src != null) ? src.Length : 0);
					return;
				}
				Size = ((src != null) ? src.Length : 0);
				SBMove(src, 0, Buffer, StartIndex, Size);
			}
			finally
			{
				ReleaseArray(ref src);
			}
		}

		public override TElCustomCryptoKey Clone(TElCPParameters Params = null)
		{
			// The new key's constructor runs Reset, so every field is overwritten here.
			// LoadParamset must run again so that the clone's own FDomainParameters match the
			// copied curve.
			TElBuiltInGOST34102001CryptoKey key = new TElBuiltInGOST34102001CryptoKey(FCryptoProvider);
			key.FD = CloneArray(FD);
			key.FQ = CloneArray(FQ);
			key.FQX = CloneArray(FQX);
			key.FQY = CloneArray(FQY);
			key.FSecretKey = FSecretKey;
			key.FPublicKey = FPublicKey;
			key.FParamSet = CloneArray(FParamSet);
			key.LoadParamset(key.FParamSet);
			key.FDigestParamSet = CloneArray(FDigestParamSet);
			key.FEncryptionParamSet = CloneArray(FEncryptionParamSet);
			TElCustomCryptoKey result = key;
			return result;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
		{
			TElBuiltInGOST34102001CryptoKey key = null;
			TElCustomCryptoKey result = Clone(Params);
			key = (result as TElBuiltInGOST34102001CryptoKey);
			// The secret is dropped from the full clone, leaving the public point, flags and
			// parameter sets of the original.
			key.ClearSecret();
			return result;
		}

		public override void ClearPublic()
		{
			Reset();
		}

		public override void ClearSecret()
		{
			// Only D and its flag change; the public point and the parameter sets stay.
			FD = EmptyArray();
			FSecretKey = false;
		}

		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			byte[] src = null;
			TElBuiltInGOST34102001CryptoKey self = this;
			bool result;
			try
			{
				result = false;
				// A different algorithm means unequal, without reading any property.
				if (self.Algorithm != Source.Algorithm)
				{
					return result;
				}
				result = true;
				// D is compared only when PublicOnly is false. Each Source value is the raw
				// GetKeyProp result, set against this key's fields as stored, and it must match in
				// both length and content.
				src = Source.GetKeyProp(SB_KEYPROP_EC_D);
				result = (result && (PublicOnly || ((FD != null ? FD.Length : 0) == (src != null ? src.Length : 0) && CompareMem(FD, 0, src, 0, (FD != null) ? FD.Length : 0))));
				src = Source.GetKeyProp(SB_KEYPROP_EC_QX);
				result = (result && (FQX != null ? FQX.Length : 0) == (src != null ? src.Length : 0) && CompareMem(FQX, 0, src, 0, (FQX != null) ? FQX.Length : 0));
				src = Source.GetKeyProp(SB_KEYPROP_EC_QY);
				result = (result && (FQY != null ? FQY.Length : 0) == (src != null ? src.Length : 0) && CompareMem(FQY, 0, src, 0, (FQY != null) ? FQY.Length : 0));
				// The parameter sets must match too, so the same point under different digest or
				// encryption sets counts as unequal.
				src = Source.GetKeyProp(SB_KEYPROP_GOST_R3410_PARAMSET);
				result = (result && CompareContent(src, FParamSet));
				src = Source.GetKeyProp(SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET);
				result = (result && CompareContent(src, FDigestParamSet));
				src = Source.GetKeyProp(SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET);
				result = (result && CompareContent(src, FEncryptionParamSet));
			}
			finally
			{
				ReleaseArray(ref src);
			}
			return result;
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			byte[] src = null;
			byte[] src2 = null;
			SetLength(ref src, 0);
			SetLength(ref src2, 0);
			byte[] result = null;
			// Unknown property IDs return Default, but known domain properties with no value
			// return null, not Default.
			if (CompareContent(PropID, SB_KEYPROP_EC_CURVE))
			{
				if (FParamSet != null && FParamSet.Length > 0)
				{
					result = CloneArray(FParamSet);
				}
				else
				{
					result = Default;
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_CURVE_INT))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.Curve);
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_FIELD))
			{
				// Only one field code maps to an OID; any other leaves the result null.
				if (FDomainParameters.Field == 24832)
				{
					result = SB_OID_FLD_CUSTOM;
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_FIELD_INT))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.Field);
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_FIELD_BITS))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.GetFieldBits());
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_SUBGROUP_BITS))
			{
				result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FDomainParameters.GetSubgroupBits());
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_QX))
			{
				result = CloneArray(FQX);
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_QY))
			{
				result = CloneArray(FQY);
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_Q))
			{
				// FQ is rebuilt as FQX then FQY in stored order, without the per-coordinate
				// reversal that ExportPublic applies.
				SetLength(ref FQ, (FQX != null ? FQX.Length : 0) + (FQY != null ? FQY.Length : 0));
				src = FQX;
				src2 = FQY;
				SBMove(src, 0, FQ, 0, (src != null) ? src.Length : 0);
				SBMove(src2, 0, FQ, (src != null) ? src.Length : 0, (src2 != null) ? src2.Length : 0);
				result = CloneArray(FQ);
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_D))
			{
				result = CloneArray(FD);
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_P))
			{
				if (FDomainParameters.P != null && FDomainParameters.P.Length > 0)
				{
					result = CloneArray(FDomainParameters.P);
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_A))
			{
				if (FDomainParameters.A != null && FDomainParameters.A.Length > 0)
				{
					result = CloneArray(FDomainParameters.A);
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_B))
			{
				if (FDomainParameters.B != null && FDomainParameters.B.Length > 0)
				{
					result = CloneArray(FDomainParameters.B);
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_N))
			{
				if (FDomainParameters.N != null && FDomainParameters.N.Length > 0)
				{
					result = CloneArray(FDomainParameters.N);
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_X))
			{
				if (FDomainParameters.X != null && FDomainParameters.X.Length > 0)
				{
					result = CloneArray(FDomainParameters.X);
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_Y))
			{
				if (FDomainParameters.Y != null && FDomainParameters.Y.Length > 0)
				{
					result = CloneArray(FDomainParameters.Y);
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_GOST_R3410_PARAMSET))
			{
				result = CloneArray(FParamSet);
			}
			else if (CompareContent(PropID, SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET))
			{
				result = CloneArray(FDigestParamSet);
			}
			else if (CompareContent(PropID, SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET))
			{
				result = CloneArray(FEncryptionParamSet);
			}
			else
			{
				result = Default;
			}
			ReleaseArray(ref src);
			ReleaseArray(ref src2);
			return result;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			TElBuiltInGOST34102001CryptoKey self = this;
			// Unknown IDs are ignored without error. The curve and GOST parameter set IDs both
			// write FParamSet.
			if (CompareContent(PropID, SB_KEYPROP_EC_CURVE))
			{
				FParamSet = CloneArray(Value);
				self.LoadParamset(FParamSet);
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_QX))
			{
				FQX = CloneArray(Value);
				// FPublicKey becomes true once both coordinates are non-empty; an empty value
				// never clears it.
				if (FQY != null && FQY.Length > 0)
				{
					FPublicKey = true;
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_QY))
			{
				FQY = CloneArray(Value);
				if (FQX != null && FQX.Length > 0)
				{
					FPublicKey = true;
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_Q))
			{
				// Only 64-byte points are accepted. Each 32-byte half is reversed into stored
				// order, and FQ keeps the value as given.
				if ((Value != null ? Value.Length : 0) != 64)
				{
					throw new EElCryptoKeyError(88077, "Invalid property value");
				}
				SetLength(ref FQ, Value.Length);
				SetLength(ref FQX, Value.Length >> 1);
				SetLength(ref FQY, Value.Length >> 1);
				SBMove(Value, 0, FQ, 0, Value.Length);
				SBMove(Value, 0, FQX, 0, (FQX != null) ? FQX.Length : 0);
				SBMove(Value, (FQX != null) ? FQX.Length : 0, FQY, 0, (FQY != null) ? FQY.Length : 0);
				FQX = ChangeByteOrder(FQX);
				FQY = ChangeByteOrder(FQY);
				FPublicKey = true;
			}
			else if (CompareContent(PropID, SB_KEYPROP_EC_D))
			{
				FD = CloneArray(Value);
				// The flag is set for any Value, unlike the coordinate branches, which check for
				// content.
				FSecretKey = true;
			}
			else if (CompareContent(PropID, SB_KEYPROP_GOST_R3410_PARAMSET))
			{
				FParamSet = CloneArray(Value);
				self.LoadParamset(FParamSet);
			}
			else if (CompareContent(PropID, SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET))
			{
				FDigestParamSet = CloneArray(Value);
			}
			else if (CompareContent(PropID, SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET))
			{
				FEncryptionParamSet = CloneArray(Value);
			}
		}

		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			// Every key of this type returns the same shared MetaClass instance.
			return TElBuiltInGOST34102001CryptoKey.MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public new class MetaClass : TElBuiltInCryptoKey.MetaClass
		{
			internal static readonly TElBuiltInGOST34102001CryptoKey.MetaClass fInstance = new TElBuiltInGOST34102001CryptoKey.MetaClass();

			public static TElBuiltInGOST34102001CryptoKey.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInGOST34102001CryptoKey);
				}
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInGOST34102001CryptoKey(CryptoProvider);
			}
		}
	}
}
