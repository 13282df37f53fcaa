/*
 * Wraps an elliptic-curve key object (FKey), created by a crypto provider, behind properties for
 * curve domain parameters, points, private value, hash choice and point-encoding flags. Nearly
 * every property getter and setter reads or writes one named key property on FKey, turning
 * integers and booleans into buffers and back. Every such setter does nothing while FBusy is set.
 * LoadParameters and SaveParameters copy these properties to and from algorithm identifier
 * objects. The two curve-mode flags live in fields on this object instead of on FKey, so Assign
 * has to copy them by hand after cloning the key.
 */
using System;

using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCustomCertStorage;
using SBCustomCrypto;
using SBECCommon;
using SBECDSA;
using SBPublicKeyCrypto;
using SBStrUtils;
using SBTypes;
using SBUtils;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBStrUtils.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBECCommon.__Global;

namespace SBPublicKeyCrypto
{
	/* TElECKeyMaterial */
	[PopulateAsyncMethods(true)]
	public partial class TElECKeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// Set by LoadParameters and read by SaveParameters to decide which curve-mode flag to
		/// write; since it is a plain field, cloning FKey does not carry it.
		/// </summary>
		protected internal bool FSpecifiedCurve;
		protected internal bool FImplicitCurve;

		/// <summary>
		/// Bits is ignored: the provider key is asked to generate with zero and no parameters, so
		/// it has only the properties already set on FKey to work with.
		/// </summary>
		protected internal override void InternalGenerate(int Bits)
		{
			FKey.Generate(0, null, null, null);
		}

		protected override bool GetValid() { return FKey.IsValid; }
		protected override int GetBits() { return FKey.Bits; }
		/// <summary>
		/// Integer properties are stored as buffers; 0 is the fallback passed when the buffer gives
		/// no value.
		/// </summary>
		protected internal int GetFieldBits() { return GetIntegerPropFromBuffer( FKey.GetKeyProp(SB_KEYPROP_EC_FIELD_BITS, null), 0); }
		protected internal int GetHashAlgorithm()
		{
            // The hash is kept on the key as an OID and converted back to an algorithm constant
            // here.
            return GetAlgorithmByOID(FKey.GetKeyProp(SB_KEYPROP_HASH_ALGORITHM, null), false);
		}
		/// <summary>
		/// Picks a digest from the bit length of the order N; with no N, or an empty one, there is
		/// nothing to size against and the result is unknown.
		/// </summary>
		protected internal int GetRecommendedHashAlgorithm()
		{
			int ModBits;
            byte[] StubArray;
            // N is read through its property, which fetches it from FKey; the null check gives
            // ArrayHelper an array to measure.
            if ((N) != null) {
                StubArray = N;
            }
            else {
                StubArray = (new byte[0]);
            }
            if ((((new ArrayHelper(StubArray)).Length) > 0) ) {
                if ((N) != null) {
                    StubArray = N;
                }
                else {
                    StubArray = (new byte[0]);
                }
                ModBits = BufferBitCount(StubArray, 0, (new ArrayHelper(StubArray)).Length);
            } else {
                return SB_ALGORITHM_UNKNOWN;
            }
            // Thresholds compare the bit count of N, e.g. a 255-bit order gives SHA-224, exactly
            // 256 bits falls through to SHA-256, 384 gives SHA-384 and 521 gives SHA-512.
            if ((ModBits < 224) ) {
                return SB_ALGORITHM_DGST_SHA1;
            }
            else if ((ModBits < 256) ) {
                return SB_ALGORITHM_DGST_SHA224;
            }
            else if ((ModBits < 384) ) {
                return SB_ALGORITHM_DGST_SHA256;
            }
            else if ((ModBits < 512) ) {
                return SB_ALGORITHM_DGST_SHA384;
            }
            else {
                return SB_ALGORITHM_DGST_SHA512;
            }
		}

		protected internal void SetHashAlgorithm(int Value)
		{
			// While busy, the new value is dropped without an error; every setter that writes FKey
			// follows the same guard.
			if (FBusy) {
				return;
			}
			// Stored as an OID, the form GetHashAlgorithm expects to read back.
			FKey.SetKeyProp(SB_KEYPROP_HASH_ALGORITHM, GetOIDByHashAlgorithm(Value));
		}

		protected internal byte[] GetA() { return FKey.GetKeyProp(SB_KEYPROP_EC_A, null); }

		protected internal void SetA(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_A, Value);
		}

		protected internal byte[] GetB() { return FKey.GetKeyProp(SB_KEYPROP_EC_B, null); }

		protected internal void SetB(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_B, Value);
		}

		protected internal byte[] GetP() { return FKey.GetKeyProp(SB_KEYPROP_EC_P, null); }

		protected internal void SetP(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			// Setting P also marks the field as prime, so a field type written earlier is
			// overwritten; write P after FieldType, not before it, if a different type is wanted.
			FKey.SetKeyProp(SB_KEYPROP_EC_FIELD_TYPE_INT, GetBufferFromInteger(SB_EC_FLD_TYPE_FP)); // prime field
			FKey.SetKeyProp(SB_KEYPROP_EC_P, Value);
		}

		protected internal byte[] GetN() { return FKey.GetKeyProp(SB_KEYPROP_EC_N, null); }

		protected internal void SetN(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_N, Value);
		}

		protected internal int GetH() { return GetIntegerPropFromBuffer( FKey.GetKeyProp(SB_KEYPROP_EC_H, null), 0); }

		protected internal void SetH(int Value)
		{
			if (FBusy) {
				return;
			}
			// H is held as an integer buffer, read back through GetH with 0 as its fallback.
			FKey.SetKeyProp(SB_KEYPROP_EC_H, GetBufferFromInteger(Value));
		}

		protected internal byte[] GetX() { return FKey.GetKeyProp(SB_KEYPROP_EC_X, null); }

		protected internal void SetX(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_X, Value);
		}

		protected internal byte[] GetY() { return FKey.GetKeyProp(SB_KEYPROP_EC_Y, null); }

		protected internal void SetY(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_Y, Value);
		}

		protected internal byte[] GetQX() { return FKey.GetKeyProp(SB_KEYPROP_EC_QX, null); }

		protected internal void SetQX(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_QX, Value);
		}

		protected internal byte[] GetQY() { return FKey.GetKeyProp(SB_KEYPROP_EC_QY, null); }

		protected internal void SetQY(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_QY, Value);
		}

		protected internal byte[] GetQ() { return FKey.GetKeyProp(SB_KEYPROP_EC_Q, null); }

		protected internal void SetQ(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_Q, Value);
		}

		protected internal byte[] GetD() { return FKey.GetKeyProp(SB_KEYPROP_EC_D, null); }

		protected internal void SetD(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_D, Value);
		}

		protected internal byte[] GetBase() { return FKey.GetKeyProp(SB_KEYPROP_EC_BP, null); }

		protected internal void SetBase(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_BP, Value);
		}

		/// <summary>
		/// Curve (an integer) and CurveOID are separate key properties; neither setter here writes
		/// the other.
		/// </summary>
		protected internal int GetCurve() { return GetIntegerPropFromBuffer( FKey.GetKeyProp(SB_KEYPROP_EC_CURVE_INT, null), 0); }

		protected internal void SetCurve(int Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_CURVE_INT, GetBufferFromInteger(Value));
		}

		protected internal byte[] GetCurveOID() { return FKey.GetKeyProp(SB_KEYPROP_EC_CURVE, null); }

		protected internal void SetCurveOID(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_CURVE, Value);
		}

		protected internal byte[] GetSeed() { return FKey.GetKeyProp(SB_KEYPROP_EC_SEED, null); }

		protected internal void SetSeed(byte[] Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_SEED, Value);
		}

		/// <summary>
		/// Read-only: no setter is defined for this property.
		/// </summary>
		protected internal int GetField() { return GetIntegerPropFromBuffer( FKey.GetKeyProp(SB_KEYPROP_EC_FIELD_INT, null), 0); }

		protected internal int GetFieldType() { return GetIntegerPropFromBuffer(FKey.GetKeyProp(SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0); }
		protected internal void SetFieldType(int Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_FIELD_TYPE_INT, GetBufferFromInteger(Value));
		}

		protected internal int GetM() { return GetIntegerPropFromBuffer( FKey.GetKeyProp(SB_KEYPROP_EC_M, null), 0); }

		protected internal void SetM(int Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_M, GetBufferFromInteger(Value));
		}

		protected internal int GetK1() { return GetIntegerPropFromBuffer(FKey.GetKeyProp(SB_KEYPROP_EC_K1, null), 0); }

		protected internal void SetK1(int Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_K1, GetBufferFromInteger(Value));
		}

		protected internal int GetK2() { return GetIntegerPropFromBuffer(FKey.GetKeyProp(SB_KEYPROP_EC_K2, null), 0); }

		protected internal void SetK2(int Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_K2, GetBufferFromInteger(Value));
		}

		protected internal int GetK3() { return GetIntegerPropFromBuffer(FKey.GetKeyProp(SB_KEYPROP_EC_K3, null), 0); }

		protected internal void SetK3(int Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_K3, GetBufferFromInteger(Value));
		}

		/// <summary>
		/// Booleans are stored as buffers and read with false as the fallback, so an unset flag
		/// reads as false.
		/// </summary>
		protected internal bool GetCompressPoints() { return GetBoolFromBuffer(FKey.GetKeyProp(SB_KEYPROP_EC_COMPRESS_POINTS, null), false); }
		protected internal void SetCompressPoints(bool Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_COMPRESS_POINTS, GetBufferFromBool(Value));
		}

		protected internal bool GetHybridPoints() { return GetBoolFromBuffer(FKey.GetKeyProp(SB_KEYPROP_EC_HYBRID_POINTS, null), false); }
		protected internal void SetHybridPoints(bool Value)
		{
			if (FBusy) {
				return;
			}
			FKey.SetKeyProp(SB_KEYPROP_EC_HYBRID_POINTS, GetBufferFromBool(Value));
		}

		/// <summary>
		/// The provider key object is created immediately, so FKey is available from construction
		/// on; both curve-mode flags start cleared.
		/// </summary>
		public TElECKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			FKey = FProvider.CreateKey(29701, 0, null);
			FSpecifiedCurve = false;
			FImplicitCurve = false;
		}

		/// <summary>
		/// Same as the single-provider constructor, with the manager passed on to the base class.
		/// </summary>
		public TElECKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			FKey = FProvider.CreateKey(29701, 0, null);
			FSpecifiedCurve = false;
			FImplicitCurve = false;
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Rejects any non-EC source, releases this object's key, then stores a clone of the source
		/// key made by the source key's own provider.
		/// </summary>
		public override void Assign(TElKeyMaterial Source)
		{
			if (!(Source is TElECKeyMaterial) ) {
				throw (new EElPublicKeyCryptoError("Invalid key material type"));
			}
			FProvider.ReleaseKey(ref FKey);
			FKey = (((TElECKeyMaterial)Source).FKey).CryptoProvider.CloneKey(((TElECKeyMaterial)Source).FKey);
			// The flags are outside FKey, so the cloned key does not bring them; they are copied
			// explicitly.
			FSpecifiedCurve = ((TElECKeyMaterial)Source).SpecifiedCurve;
			FImplicitCurve = ((TElECKeyMaterial)Source).ImplicitCurve;
            // Provider and manager are taken from the source too, so later calls on FKey, such as
            // the release at the next Assign, go through the source's provider.
            FProvider = ((TElECKeyMaterial)Source).FProvider;
            FProviderManager = ((TElECKeyMaterial)Source).FProviderManager;
		}

		/// <summary>
		/// Silently skipped while busy, like the setters.
		/// </summary>
		public virtual void Generate()
		{
			if (FBusy) {
				return;
			}
			InternalGenerate(0);
		}

		/// <summary>
		/// ECDSA identifiers carry only the hash; EC identifiers carry the curve in one of three
		/// forms; GOST identifiers supply a parameter-set OID; anything else throws.
		/// </summary>
		public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if ( AlgorithmIdentifier is TElECDSAAlgorithmIdentifier ) {
				HashAlgorithm = (( AlgorithmIdentifier ) as TElECDSAAlgorithmIdentifier).HashAlgorithm;
			}
			else if ( AlgorithmIdentifier is TElECAlgorithmIdentifier ) {
				var ParamID = AlgorithmIdentifier as TElECAlgorithmIdentifier;
				// Both flags are reset first so that a previous load does not leave a stale mode
				// behind.
				ImplicitCurve = false;
				SpecifiedCurve = false;
				HashAlgorithm = ParamID.HashAlgorithm;
				// The implicit form is checked first, so if the identifier has both flags set,
				// only ImplicitCurve ends up true and no explicit parameters are copied.
				if (ParamID.ImplicitCurve) {
					ImplicitCurve = true;
				}
				else if (ParamID.SpecifiedCurve) {
					SpecifiedCurve = true;
					CompressPoints = ParamID.CompressPoints;
					HybridPoints = ParamID.HybridPoints;
					// FieldType is written before P; the P setter then writes the prime-field type
					// again, which matches the branch taken.
					FieldType = ParamID.FieldType;
					if (ParamID.FieldType == SB_EC_FLD_TYPE_FP) {
						P = ParamID.P;
					}
					else if (ParamID.FieldType == SB_EC_FLD_TYPE_F2MP) {
						M = ParamID.M;
						K1 = ParamID.K1;
						K2 = ParamID.K2;
						K3 = ParamID.K3;
					}
					else {
						// Properties already written above (hash, point flags, field type) stay
						// changed when this throws.
						throw (new EElPublicKeyCryptoError("Invalid key parameters"));
					}
					N = ParamID.N;
					H = ParamID.H;
					A = ParamID.A;
					B = ParamID.B;
					Base = ParamID.Base;
					Seed = ParamID.Seed;
				}
				else {
					// Neither flag set means a named curve, identified only by its OID.
					CurveOID = ParamID.Curve;
				}
			}
			else if (AlgorithmIdentifier.Algorithm == SB_CERT_ALGORITHM_GOST_R3410_2001) {
				CurveOID = ( AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier ).PublicKeyParamSet;
			}
			else {
				throw (new EElPublicKeyCryptoError("Invalid key parameters"));
			}
		}

		public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			// For ECDSA identifiers only the recommended-ECDSA algorithm is touched, and only its
			// hash, taken from the bit length of N; other ECDSA identifiers are left unchanged.
			if ( AlgorithmIdentifier is TElECDSAAlgorithmIdentifier ) {
				if (AlgorithmIdentifier.Algorithm == SB_CERT_ALGORITHM_RECOMMENDED_ECDSA) {
					(AlgorithmIdentifier as TElECDSAAlgorithmIdentifier).HashAlgorithm = RecommendedHashAlgorithm;
				}
			}
			else if ( AlgorithmIdentifier is TElECAlgorithmIdentifier ) {
				// Every parameter is written whatever the curve mode; the flags written at the end
				// tell the identifier which form to use.
				var ParamID = AlgorithmIdentifier as TElECAlgorithmIdentifier;
                ParamID.CompressPoints = this.CompressPoints;
                ParamID.HybridPoints = this.HybridPoints;
                ParamID.FieldType = this.FieldType;
				if (this.FieldType == SB_EC_FLD_TYPE_FP) {
					ParamID.P = this.P;
				}
				else if (this.FieldType == SB_EC_FLD_TYPE_F2MP) {
					ParamID.M = this.M;
					ParamID.K1 = this.K1;
					ParamID.K2 = this.K2;
					ParamID.K3 = this.K3;
				}
				else {
					// A field type other than prime or the M/K1/K2/K3 form throws after the point
					// flags and field type have already been written to the identifier.
					throw (new EElPublicKeyCryptoError("Invalid key parameters"));
				}
				ParamID.Curve = this.CurveOID;
				ParamID.Base = this.Base;
				ParamID.X = this.X;
				ParamID.Y = this.Y;
				ParamID.A = this.A;
				ParamID.B = this.B;
				ParamID.N = this.N;
				ParamID.H = this.H;
				ParamID.Seed = this.Seed;

				// Implicit takes precedence over specified, mirroring the order in LoadParameters.
				if (this.ImplicitCurve) {
					ParamID.ImplicitCurve = true;
					ParamID.SpecifiedCurve = false;
				}
				else if (this.SpecifiedCurve) {
					ParamID.SpecifiedCurve = true;
					ParamID.ImplicitCurve = false;
				}
				else {
					ParamID.ImplicitCurve = false;
					ParamID.SpecifiedCurve = false;
				}
				ParamID.HashAlgorithm = this.HashAlgorithm;
			}
			else {
				throw (new EElPublicKeyCryptoError("Invalid key parameters"));
			}
		}

		/// <summary>
		/// Both loaders hand the raw slice to the key object's own import.
		/// </summary>
		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
            FKey.ImportSecret(Buffer, Index, Size, null);
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportPublic(Buffer, Index, Size, null);
		}

		/// <summary>
		/// The two coordinates are copied out of the caller's buffers into new arrays of exactly
		/// the given sizes, so the key properties receive only the slices; the temporaries are
		/// released once both are stored.
		/// </summary>
		public void ImportPublicKey(byte[] QX, int QXIndex, int QXSize, byte[] QY, int QYIndex, int QYSize)
		{
			byte[] TmpQX = null;
			byte[] TmpQY = null;
			SetLength(ref TmpQX, QXSize);
			SetLength(ref TmpQY, QYSize);
			SBMove(QX, QXIndex, TmpQX, 0, QXSize);
			SBMove(QY, QYIndex, TmpQY, 0, QYSize);
			FKey.SetKeyProp(SB_KEYPROP_EC_QX, TmpQX);
			FKey.SetKeyProp(SB_KEYPROP_EC_QY, TmpQY);
			ReleaseArrays(ref TmpQX, ref TmpQY);
		}

		/// <summary>
		/// Size query pattern: if either caller buffer is too small, both sizes are set to what is
		/// needed and nothing is copied. E.g. a 32-byte QX with QXSize 0 returns QXSize 32 and
		/// leaves QX untouched; there is no return value, so callers detect this by the sizes
		/// growing.
		/// </summary>
		public void ExportPublicKey(ref byte[] QX, int QXIndex, ref int QXSize, ref byte[] QY, int QYIndex, ref int QYSize)
		{
			var TmpQX = FKey.GetKeyProp(SB_KEYPROP_EC_QX, null);
			var TmpQY = FKey.GetKeyProp(SB_KEYPROP_EC_QY, null);
			if ( ((new ArrayHelper(TmpQX)).Length) > QXSize || ((new ArrayHelper(TmpQY)).Length) > QYSize ) {
				QXSize = (new ArrayHelper(TmpQX)).Length;
				QYSize = (new ArrayHelper(TmpQY)).Length;
				return ;
			}
			else {
				QXSize = (new ArrayHelper(TmpQX)).Length;
				QYSize = (new ArrayHelper(TmpQY)).Length;
				SBMove(TmpQX, 0, QX, QXIndex, QXSize);
				SBMove(TmpQY, 0, QY, QYIndex, QYSize);
				ReleaseArrays(ref TmpQX, ref TmpQY);
			}
		}

		/// <summary>
		/// Export goes straight to the key object; Buffer and Size follow its conventions.
		/// </summary>
		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
            FKey.ExportPublic(ref Buffer, Index, ref Size, null);
        }

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
            FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		/// <summary>
		/// A fresh instance on this provider is filled through Assign, which replaces its key with
		/// a clone of this one and copies the flags, provider and manager.
		/// </summary>
		public override TElKeyMaterial Clone()
		{
			TElKeyMaterial Cloned;
			Cloned = new TElECKeyMaterial(FProvider);
			Cloned.Assign(this);
			return Cloned;
		}

		/// <summary>
		/// Returns false for a non-EC source or when only one side is public. Two secret keys
		/// compared without PublicOnly go to the key object's own comparison; otherwise the curve
		/// and then the public point QX/QY are compared.
		/// </summary>
		public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			bool result;
			byte[] LBuffer = null, RBuffer = null;
			result = false;
			if (Source is TElECKeyMaterial) {
				if ((Key.IsPublic != Source.Key.IsPublic)) {
					return result;
				}
				if (Key.IsSecret && (Source.Key.IsSecret) && (!PublicOnly) ) {
					result = Key.Equals(Source.Key, true, null);
					return result;
				}
				// Only this side's CurveOID decides the path: when it is non-empty the curves are
				// compared by OID alone, otherwise by explicit parameters.
				if (((new ArrayHelper(CurveOID)).Length) > 0) {
					result = CompareContent(CurveOID, ((TElECKeyMaterial)Source).CurveOID);
				}
				else {
					result = FieldType == ((TElECKeyMaterial)Source).FieldType;
					if (FieldType == SB_EC_FLD_TYPE_FP) {
						LBuffer = ((TElECKeyMaterial)Source).P;
						RBuffer = P;
						// Each buffer comparison first requires equal lengths, so CompareMem reads
						// no further than both arrays reach; because of &&, once result is false
						// the later comparisons are skipped.
						result = result && ((new ArrayHelper(LBuffer)).Length == (new ArrayHelper(RBuffer)).Length) && CompareMem(RBuffer, 0, LBuffer, 0, (new ArrayHelper(RBuffer)).Length);
					}
					else {
						result = result && M == ((TElECKeyMaterial)Source).M;
						result = result && K1 == ((TElECKeyMaterial)Source).K1;
						// K2 and K3 are compared only when this key's K2 is positive; with K2
						// zero, only M and K1 count.
						if (K2 > 0) {
							result = result && K2 == ((TElECKeyMaterial)Source).K2;
							result = result && K3 == ((TElECKeyMaterial)Source).K3;
						}
					}
					LBuffer = ((TElECKeyMaterial)Source).A;
					RBuffer = A;
					result = result && ((new ArrayHelper(LBuffer)).Length == (new ArrayHelper(RBuffer)).Length) && CompareMem(RBuffer, 0, LBuffer, 0, (new ArrayHelper(RBuffer)).Length);
					LBuffer = ((TElECKeyMaterial)Source).B;
					RBuffer = B;
					result = result && ((new ArrayHelper(LBuffer)).Length == (new ArrayHelper(RBuffer)).Length) && CompareMem(RBuffer, 0, LBuffer, 0, (new ArrayHelper(RBuffer)).Length);
					LBuffer = ((TElECKeyMaterial)Source).N;
					RBuffer = N;
					result = result && ((new ArrayHelper(LBuffer)).Length == (new ArrayHelper(RBuffer)).Length) && CompareMem(RBuffer, 0, LBuffer, 0, (new ArrayHelper(RBuffer)).Length);
					LBuffer = ((TElECKeyMaterial)Source).X;
					RBuffer = X;
					result = result && ((new ArrayHelper(LBuffer)).Length == (new ArrayHelper(RBuffer)).Length) && CompareMem(RBuffer, 0, LBuffer, 0, (new ArrayHelper(RBuffer)).Length);
					LBuffer = ((TElECKeyMaterial)Source).Y;
					RBuffer = Y;
					result = result && ((new ArrayHelper(LBuffer)).Length == (new ArrayHelper(RBuffer)).Length) && CompareMem(RBuffer, 0, LBuffer, 0, (new ArrayHelper(RBuffer)).Length);
					result = result && H == ((TElECKeyMaterial)Source).H;
				}
				// The public point is compared in every path that reaches here, including the
				// CurveOID path.
				LBuffer = ((TElECKeyMaterial)Source).QX;
				RBuffer = QX;
				result = result && ((new ArrayHelper(LBuffer)).Length == (new ArrayHelper(RBuffer)).Length) && CompareMem(RBuffer, 0, LBuffer, 0, (new ArrayHelper(RBuffer)).Length);
				LBuffer = ((TElECKeyMaterial)Source).QY;
				RBuffer = QY;
				result = result && ((new ArrayHelper(LBuffer)).Length == (new ArrayHelper(RBuffer)).Length) && CompareMem(RBuffer, 0, LBuffer, 0, (new ArrayHelper(RBuffer)).Length);
			}
			ReleaseArrays(ref LBuffer, ref RBuffer);
			return result;
		}

		public override void ClearSecret() { FKey.ClearSecret(); }

		public override void ClearPublic() { FKey.ClearPublic(); }

		/// <summary>
		/// Copies the three inputs out of the caller's buffers and preallocates the output at the
		/// caller's OutSize; the encoder updates OutSize, and on success that many bytes are copied
		/// into OutBuffer at OutIndex.
		/// </summary>
		public bool EncodePrivateKey(byte[] D, int DIndex, int DSize, byte[] Qx, int QxIndex, int QxSize, byte[] Qy, int QyIndex, int QySize, int Curve, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			bool result;
			byte[] TmpD = null, TmpQx = null, TmpQy = null, TmpOut = null;
			TmpD = Copy(D, DIndex, DSize);
			TmpQx = Copy(Qx, QxIndex, QxSize);
			TmpQy = Copy(Qy, QyIndex, QySize);
			SetLength(ref TmpOut, OutSize);
			if ( SBECDSA.__Global.EncodePrivateKey(TmpD, TmpQx, TmpQy, Curve, ref TmpOut, ref OutSize) ) {
				SBMove(TmpOut, 0, OutBuffer, OutIndex, OutSize);
				result = true;
			} else {
				result = false;
			}
			ReleaseArrays(ref TmpD, ref TmpQx, ref TmpQy, true);
			return result;
		}

		/// <summary>
		/// Temporary outputs are sized from the caller's DSize, QxSize and QySize; the decoder
		/// updates those sizes and Curve, and only on success are the parts copied into the
		/// caller's buffers at their indexes.
		/// </summary>
		public bool DecodePrivateKey(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] D, int DIndex, ref int DSize, ref byte[] Qx, int QxIndex, ref int QxSize, ref byte[] Qy, int QyIndex, ref int QySize, ref int Curve)
		{
			bool result;
			byte[] TmpD = null, TmpQx = null, TmpQy = null, TmpBlob = null;
			TmpBlob = Copy(Blob, BlobIndex, BlobSize);
			SetLength(ref TmpD, DSize);
			SetLength(ref TmpQx, QxSize);
			SetLength(ref TmpQy, QySize);
			if ( SBECDSA.__Global.DecodePrivateKey(TmpBlob, ref TmpD, ref DSize, ref TmpQx, ref QxSize, ref TmpQy, ref QySize, ref Curve) ) {
				SBMove(TmpD, 0, D, DIndex, DSize);
				SBMove(TmpQx, 0, Qx, QxIndex, QxSize);
				SBMove(TmpQy, 0, Qy, QyIndex, QySize);
				result = true;
			}
			else {
				result = false;
			}
			ReleaseArrays(ref TmpD, ref TmpQy, ref TmpQx, true);
			return result;
		}

		/// <summary>
		/// Public properties are thin wrappers over the Get/Set pairs above, so their setters
		/// inherit the busy guard.
		/// </summary>
		public bool CompressPoints { get { return GetCompressPoints(); } set { SetCompressPoints(value); } }

		public bool HybridPoints { get { return GetHybridPoints(); } set { SetHybridPoints(value); } }

		public int FieldType { get { return GetFieldType(); } set { SetFieldType(value); } }

		public int Field { get { return GetField(); } }

		public int FieldBits { get { return GetFieldBits(); } }

		public int M { get { return GetM(); } set { SetM(value); } }

		public int K1 { get { return GetK1(); } set { SetK1(value); } }

		public int K2 { get { return GetK2(); } set { SetK2(value); } }

		public int K3 { get { return GetK3(); } set { SetK3(value); } }

        public int HashAlgorithm { get { return GetHashAlgorithm(); } set { SetHashAlgorithm(value); } }

		public int RecommendedHashAlgorithm { get { return GetRecommendedHashAlgorithm(); } }

		public byte[] D { get { return GetD(); } set { SetD(value); } }

		public byte[] N { get { return GetN(); } set { SetN(value); } }

		public int H { get { return GetH(); } set { SetH(value); } }

		public byte[] A { get { return GetA(); } set { SetA(value); } }

		public byte[] B { get { return GetB(); } set { SetB(value); } }

		public byte[] X { get { return GetX(); } set { SetX(value); } }

		public byte[] Y { get { return GetY(); } set { SetY(value); } }

		public byte[] Q { get { return GetQ(); } set { SetQ(value); } }

		public byte[] QX { get { return GetQX(); } set { SetQX(value); } }

		public byte[] QY { get { return GetQY(); } set { SetQY(value); } }

		public byte[] Base { get { return GetBase(); } set { SetBase(value); } }

		public byte[] P { get { return GetP(); } set { SetP(value); } }

		public int Curve { get { return GetCurve(); } set { SetCurve(value); } }

		public byte[] CurveOID { get { return GetCurveOID(); } set { SetCurveOID(value); } }

		/// <summary>
		/// These two are plain field accessors: no busy guard and nothing written to FKey.
		/// </summary>
		public bool SpecifiedCurve { get { return FSpecifiedCurve; } set { FSpecifiedCurve = value; } }

		public bool ImplicitCurve { get { return FImplicitCurve; } set { FImplicitCurve = value; } }

		public byte[] Seed { get { return GetSeed(); } set { SetSeed(value); } }

		public override TElPublicKeyMaterial.MetaClass GetMetaClass() { return MetaClass.Instance; }

		new public class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			internal static readonly TElECKeyMaterial.MetaClass fInstance;

			public static TElECKeyMaterial.MetaClass Instance { get { return fInstance; } }

			public override Type ActualType { get { return typeof(TElECKeyMaterial); } }

			static MetaClass()
			{
				fInstance = new TElECKeyMaterial.MetaClass();
			}

			override public object @new(TElCustomCryptoProvider Prov) { return new TElECKeyMaterial(Prov); }

			override public object @new (TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) { return new TElECKeyMaterial(Manager, Prov); }

			override public object @new () { return new TElECKeyMaterial(); }
		}
	}
}
