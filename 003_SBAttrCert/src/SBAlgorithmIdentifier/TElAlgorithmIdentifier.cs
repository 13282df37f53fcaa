using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBASN1Tree;

namespace SBAlgorithmIdentifier
{
	/// <summary>
	/// An AlgorithmIdentifier (SEQUENCE { algorithm OID, parameters ANY OPTIONAL }). This class
	/// keeps the parameters as their encoding; the subclasses read and write the parameters of
	/// their algorithms. CreateFromTag and CreateByAlgorithm pick the class by the identifier.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAlgorithmIdentifier : TSBDisposableBase
	{
		protected byte[] FAlgorithmOID = new byte[0];
		/// <summary>
		/// Stays 32767 until SetOID or CreateByAlgorithm sets a code.
		/// </summary>
		protected int FAlgorithm = 32767;
		// The encoded parameters (tag and all) of an identifier this class does not read.
		protected byte[] FRawParameters = new byte[0];

		public TElAlgorithmIdentifier() : base()
		{
		}

		/// <summary>
		/// The first SaveToBuffer call, with no buffer, only gets the size; the second writes into
		/// a buffer of that size, and the copy keeps the Size bytes it reports.
		/// </summary>
		internal static byte[] TagToBuffer(TElASN1CustomTag Tag)
		{
			byte[] Buf = null;
			int Size = 0;
			Tag.SaveToBuffer(ref Buf, ref Size);
			Buf = new byte[Size];
			Tag.SaveToBuffer(ref Buf, ref Size);
			return SBUtils.__Global.CloneArray(Buf, 0, Size);
		}

		private static bool Is(byte[] OID, TByteArrayConst C)
		{
			return SBUtils.__Global.CompareContent(OID, C);
		}

		// The class that reads the parameters of the identifier OID.
		private static TElAlgorithmIdentifier CreateForOID(byte[] OID)
		{
			if (Is(OID, SBConstants.__Global.SB_OID_EC_KEY))
				return new TElECAlgorithmIdentifier();
			if (TElECDSAAlgorithmIdentifier.HashByOID(OID) >= 0 || Is(OID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED) || Is(OID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED))
				return new TElECDSAAlgorithmIdentifier();
			if (Is(OID, SBConstants.__Global.SB_OID_GOST_R3410_1994) || Is(OID, SBConstants.__Global.SB_OID_GOST_R3410_2001))
				return new TElGOST3410AlgorithmIdentifier();
			if (Is(OID, SBConstants.__Global.SB_OID_GOST_R3411_1994_WITH_GOST_R3410_1994) || Is(OID, SBConstants.__Global.SB_OID_GOST_R3411_1994_WITH_GOST_R3410_2001))
				return new TElGOST3411WithGOST3410AlgorithmIdentifier();
			if (Is(OID, SBConstants.__Global.SB_OID_DH))
				return new TElDHAlgorithmIdentifier();
			if (Is(OID, SBConstants.__Global.SB_OID_DSA))
				return new TElDSAAlgorithmIdentifier();
			// Any other OID gets the base class, which keeps its parameters as raw bytes and
			// writes them back as they were.
			return new TElAlgorithmIdentifier();
		}

		/// <summary>
		/// Reads an identifier from its SEQUENCE; EElAlgorithmIdentifierError for data of another
		/// shape.
		/// </summary>
		public static TElAlgorithmIdentifier CreateFromTag(TElASN1ConstrainedTag Tag)
		{
			// Only the SEQUENCE and its leading OID are checked here; a SEQUENCE with more than
			// two fields passes, then fails in LoadFromTag, so it throws the parameters error, not
			// this one.
			if (Tag == null || !Tag.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || Tag.Count < 1 || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
				throw new EElAlgorithmIdentifierError(__Global.SInvalidAlgorithmIdentifer);
			// The class is picked before loading, so the subclass's LoadParameters reads the
			// parameters.
			TElAlgorithmIdentifier Result = CreateForOID(((TElASN1SimpleTag)Tag.GetField(0)).Content);
			if (!Result.LoadFromTag(Tag))
				throw new EElAlgorithmIdentifierError(__Global.SInvalidAlgorithmParameters);
			return Result;
		}

		/// <summary>
		/// A new identifier for one of the library's algorithm codes (signature, digest,
		/// public-key or symmetric); EElAlgorithmIdentifierError for a code with no identifier.
		/// RSA identifiers get the NULL parameters their standards ask for.
		/// </summary>
		public static TElAlgorithmIdentifier CreateByAlgorithm(int Algorithm)
		{
			// Signature codes are tried first, then public-key, then the general table; a code
			// found in an earlier table never reaches a later one.
			byte[] OID = SBConstants.__Global.GetOIDBySigAlgorithm(Algorithm);
			if (OID == null || OID.Length == 0)
				OID = SBConstants.__Global.GetOIDByPKAlgorithm(Algorithm);
			if (OID == null || OID.Length == 0)
				OID = SBConstants.__Global.GetOIDByAlgorithm(Algorithm);
			if (OID == null || OID.Length == 0)
				throw new EElAlgorithmIdentifierError(__Global.SUnknownAlgorithmIdentifier);
			TElAlgorithmIdentifier Result = CreateForOID(OID);
			Result.SetOID(OID);
			// Set after SetOID, which derives a code from the OID, so Algorithm reports the code
			// asked for.
			Result.FAlgorithm = Algorithm;
			// Only 9-byte OIDs whose first 8 bytes match this prefix get ready-encoded parameters;
			// every other identifier starts with none.
			if (OID.Length == 9 && SBUtils.__Global.CompareMem(OID, 0, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01 }, 0, 8))
				Result.FRawParameters = new byte[] { 5, 0 };
			return Result;
		}

		protected virtual void SetOID(byte[] OID)
		{
			FAlgorithmOID = SBUtils.__Global.CloneArray(OID);
			FAlgorithm = SBConstants.__Global.GetAlgorithmByOID(OID, false);
		}

		/// <summary>
		/// Reads the parameters (null when the identifier has none); false for parameters of
		/// another shape.
		/// </summary>
		protected virtual bool LoadParameters(TElASN1CustomTag Params)
		{
			// Null clears the raw parameters, so SaveParameters then writes no parameters field at
			// all.
			FRawParameters = (Params == null) ? new byte[0] : TElAlgorithmIdentifier.TagToBuffer(Params);
			return true;
		}

		/// <summary>
		/// Adds the parameters, if any, to the identifier's SEQUENCE.
		/// </summary>
		protected virtual void SaveParameters(TElASN1ConstrainedTag Seq)
		{
			if (FRawParameters != null && FRawParameters.Length > 0)
			{
				TElASN1SimpleTag P = (TElASN1SimpleTag)Seq.GetField(Seq.AddField(false));
				// The raw bytes already hold their tag and length, so the field is written without
				// a header of its own.
				P.WriteHeader = false;
				P.Content = FRawParameters;
			}
		}

		public virtual bool LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			// Returns false instead of throwing; one or two fields are accepted.
			if (Tag == null || !Tag.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || Tag.Count < 1 || Tag.Count > 2 || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
				return false;
			// The OID is set before the parameters load because subclasses such as the ECDSA
			// identifier read FAlgorithmOID to decide which parameters to expect.
			SetOID(((TElASN1SimpleTag)Tag.GetField(0)).Content);
			return LoadParameters((Tag.Count > 1) ? Tag.GetField(1) : null);
		}

		public virtual void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			// Fields are added to Tag, so it is expected empty; WriteToBuffer always passes a new
			// one.
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			TElASN1SimpleTag O = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			O.TagId = SBASN1.__Global.SB_ASN1_OBJECT;
			O.Content = FAlgorithmOID;
			SaveParameters(Tag);
		}

		/// <summary>
		/// The DER form of the whole identifier.
		/// </summary>
		public byte[] WriteToBuffer()
		{
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			SaveToTag(Tag);
			return TElAlgorithmIdentifier.TagToBuffer(Tag);
		}

		/// <summary>
		/// Takes over Source's identifier and parameters (read back from its encoding).
		/// </summary>
		public virtual void Assign(TElAlgorithmIdentifier Source)
		{
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			// Assign copies through the encoding: it must read back as exactly one element, and
			// this instance's LoadParameters must accept what Source's SaveParameters writes, or
			// the parameters error is thrown.
			if (!Tag.LoadFromBuffer(Source.WriteToBuffer()) || Tag.Count != 1 || !LoadFromTag(Tag.GetField(0) as TElASN1ConstrainedTag))
				throw new EElAlgorithmIdentifierError(__Global.SInvalidAlgorithmParameters);
			// Copied after LoadFromTag, whose SetOID would derive the code from the OID and lose
			// one set by CreateByAlgorithm.
			FAlgorithm = Source.FAlgorithm;
		}

		/// <summary>
		/// True when both identifiers encode alike (identifier and parameters).
		/// </summary>
		public virtual bool Equals(TElAlgorithmIdentifier Other)
		{
			// This overloads Equals rather than overriding object.Equals, so GetHashCode and
			// Equals(object) are unchanged; only encodings are compared, not Algorithm codes.
			return (Other != null) && SBUtils.__Global.CompareContent(WriteToBuffer(), Other.WriteToBuffer());
		}

		public int Algorithm
		{
			get { return FAlgorithm; }
		}

		public byte[] AlgorithmOID
		{
			get { return FAlgorithmOID; }
		}
	}

	/// <summary>
	/// The EC public-key identifier: a named curve (Curve), the implicit curve (ImplicitCurve,
	/// NULL parameters) or a specified curve (SpecifiedCurve, the curve's parameters written out).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElECAlgorithmIdentifier : TElAlgorithmIdentifier
	{
		private static readonly byte[] OIDPrimeField = { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x01, 0x01 };
		private static readonly byte[] OIDCharTwoField = { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x01, 0x02 };
		private static readonly byte[] OIDTpBasis = { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x01, 0x02, 0x03, 0x02 };
		private static readonly byte[] OIDPpBasis = { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x01, 0x02, 0x03, 0x03 };

		protected byte[] FCurve = new byte[0], FP = new byte[0], FA = new byte[0], FB = new byte[0], FBase = new byte[0];
		protected byte[] FX = new byte[0], FY = new byte[0], FN = new byte[0], FSeed = new byte[0];
		/// <summary>
		/// FFieldType starts as 24577, the value LoadParameters gives a prime field, and the
		/// cofactor starts at 1.
		/// </summary>
		protected int FM, FK1, FK2, FK3, FH = 1, FFieldType = 24577, FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
		protected bool FImplicitCurve, FSpecifiedCurve, FCompressPoints, FHybridPoints;

		public TElECAlgorithmIdentifier() : base()
		{
			SetOID(SBConstants.__Global.SB_OID_EC_KEY);
		}

		private static TElASN1SimpleTag AddSimple(TElASN1ConstrainedTag Parent, byte TagId, byte[] Content)
		{
			TElASN1SimpleTag T = (TElASN1SimpleTag)Parent.GetField(Parent.AddField(false));
			T.TagId = TagId;
			if (TagId == SBASN1.__Global.SB_ASN1_INTEGER)
				__Global.WriteASN1TagData(T, Content);
			else
				T.Content = Content;
			return T;
		}

		private static TElASN1ConstrainedTag AddSeq(TElASN1ConstrainedTag Parent)
		{
			TElASN1ConstrainedTag T = (TElASN1ConstrainedTag)Parent.GetField(Parent.AddField(true));
			T.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			return T;
		}

		private static byte[] IntBytes(int V)
		{
			// Big-endian with leading zero bytes dropped: 283 gives {0x01, 0x1B}.
			return SBUtils.__Global.TrimLeadingZeros(new byte[] { (byte)(V >> 24), (byte)(V >> 16), (byte)(V >> 8), (byte)V });
		}

		/// <summary>
		/// Big-endian; null or empty gives 0. Only the last four bytes survive the shifts, and four
		/// bytes with the first above 0x7F give a negative result.
		/// </summary>
		private static int ToInt(byte[] V)
		{
			int R = 0;
			for (int i = 0; V != null && i < V.Length; i++)
				R = (R << 8) | V[i];
			return R;
		}

		/// <summary>
		/// Base, when set, is written as given; otherwise the point is a leading 4 then X and Y,
		/// each left-padded with zeros to the longer length. X of 31 bytes and Y of 32 give 65
		/// bytes, with X starting at offset 2.
		/// </summary>
		private byte[] EncodedBase()
		{
			if (FBase != null && FBase.Length > 0)
				return FBase;
			int Len = Math.Max(FX.Length, FY.Length);
			byte[] R = new byte[1 + 2 * Len];
			R[0] = 4;
			Array.Copy(FX, 0, R, 1 + Len - FX.Length, FX.Length);
			Array.Copy(FY, 0, R, 1 + 2 * Len - FY.Length, FY.Length);
			return R;
		}

		protected override bool LoadParameters(TElASN1CustomTag Params)
		{
			// Both flags are reset so an instance loaded twice keeps no earlier form; the other
			// fields keep their old values unless the specified branch overwrites them.
			FImplicitCurve = FSpecifiedCurve = false;
			// No parameters and a tag-5 element both mean the implicit curve.
			if (Params == null || Params.CheckType(5, false))
			{
				FImplicitCurve = true;
				return true;
			}
			if (Params.CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
			{
				FCurve = ((TElASN1SimpleTag)Params).Content;
				return true;
			}
			if (!Params.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				return false;
			TElASN1ConstrainedTag Spec = (TElASN1ConstrainedTag)Params;
			// Field 0 (version) is not checked; fields 1 to 4 must be present, and field 5
			// (cofactor) is optional.
			if (Spec.Count < 5 || !Spec.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || !Spec.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || !Spec.GetField(3).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false) || !Spec.GetField(4).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
				return false;
			// Set before the remaining checks: a false return below leaves this flag set together
			// with whatever fields were read by then.
			FSpecifiedCurve = true;
			TElASN1ConstrainedTag Field = (TElASN1ConstrainedTag)Spec.GetField(1);
			if (Field.Count != 2 || !Field.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
				return false;
			byte[] FieldOID = ((TElASN1SimpleTag)Field.GetField(0)).Content;
			if (SBUtils.__Global.CompareContent(FieldOID, OIDPrimeField) && Field.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
			{
				FFieldType = 24577;
				FP = __Global.ReadASN1TagData((TElASN1SimpleTag)Field.GetField(1));
			}
			else if (SBUtils.__Global.CompareContent(FieldOID, OIDCharTwoField) && Field.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
			{
				FFieldType = 24578;
				TElASN1ConstrainedTag Ch = (TElASN1ConstrainedTag)Field.GetField(1);
				if (Ch.Count != 3 || !Ch.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false) || !Ch.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
					return false;
				FM = ToInt(__Global.ReadASN1TagData((TElASN1SimpleTag)Ch.GetField(0)));
				byte[] Basis = ((TElASN1SimpleTag)Ch.GetField(1)).Content;
				if (SBUtils.__Global.CompareContent(Basis, OIDTpBasis) && Ch.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
				{
					FK1 = ToInt(__Global.ReadASN1TagData((TElASN1SimpleTag)Ch.GetField(2)));
					// K2 and K3 are zeroed because SaveParameters writes the trinomial basis
					// exactly when both are 0.
					FK2 = FK3 = 0;
				}
				else if (SBUtils.__Global.CompareContent(Basis, OIDPpBasis) && Ch.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) && ((TElASN1ConstrainedTag)Ch.GetField(2)).Count == 3)
				{
					TElASN1ConstrainedTag Ks = (TElASN1ConstrainedTag)Ch.GetField(2);
					FK1 = ToInt(__Global.ReadASN1TagData((TElASN1SimpleTag)Ks.GetField(0)));
					FK2 = ToInt(__Global.ReadASN1TagData((TElASN1SimpleTag)Ks.GetField(1)));
					FK3 = ToInt(__Global.ReadASN1TagData((TElASN1SimpleTag)Ks.GetField(2)));
				}
				else
					return false;
			}
			else
				return false;
			TElASN1ConstrainedTag Curve = (TElASN1ConstrainedTag)Spec.GetField(2);
			if (Curve.Count < 2 || !Curve.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false) || !Curve.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
				return false;
			FA = ((TElASN1SimpleTag)Curve.GetField(0)).Content;
			FB = ((TElASN1SimpleTag)Curve.GetField(1)).Content;
			FSeed = new byte[0];
			if (Curve.Count > 2 && Curve.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_BIT_STRING, false))
			{
				byte[] Bits = ((TElASN1SimpleTag)Curve.GetField(2)).Content;
				// The first byte of the BIT STRING content is its unused-bit count and is dropped;
				// SaveParameters writes a 0 there.
				FSeed = (Bits.Length > 0) ? SBUtils.__Global.CloneArray(Bits, 1, Bits.Length - 1) : Bits;
			}
			FBase = ((TElASN1SimpleTag)Spec.GetField(3)).Content;
			FCompressPoints = FBase.Length > 0 && (FBase[0] == 2 || FBase[0] == 3);
			FHybridPoints = FBase.Length > 0 && (FBase[0] == 6 || FBase[0] == 7);
			FX = FY = new byte[0];
			// X and Y are split out only from a base that is not compressed and has an even length
			// after its first byte: 65 bytes give two 32-byte halves. Otherwise both stay empty.
			if (FBase.Length > 1 && !FCompressPoints && (FBase.Length - 1) % 2 == 0)
			{
				int L = (FBase.Length - 1) / 2;
				FX = SBUtils.__Global.CloneArray(FBase, 1, L);
				FY = SBUtils.__Global.CloneArray(FBase, 1 + L, L);
			}
			FN = __Global.ReadASN1TagData((TElASN1SimpleTag)Spec.GetField(4));
			// A missing cofactor reads as 1.
			FH = (Spec.Count > 5 && Spec.GetField(5).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false)) ? ToInt(__Global.ReadASN1TagData((TElASN1SimpleTag)Spec.GetField(5))) : 1;
			return true;
		}

		protected override void SaveParameters(TElASN1ConstrainedTag Seq)
		{
			if (FImplicitCurve)
			{
				AddSimple(Seq, 5, new byte[0]);
				return;
			}
			if (!FSpecifiedCurve)
			{
				AddSimple(Seq, SBASN1.__Global.SB_ASN1_OBJECT, FCurve);
				return;
			}
			TElASN1ConstrainedTag Spec = AddSeq(Seq);
			// The version is always written as 1; the version read in is not kept.
			AddSimple(Spec, SBASN1.__Global.SB_ASN1_INTEGER, new byte[] { 1 });
			TElASN1ConstrainedTag Field = AddSeq(Spec);
			// Any field type other than 24578 is written as a prime field.
			if (FFieldType == 24578)
			{
				AddSimple(Field, SBASN1.__Global.SB_ASN1_OBJECT, OIDCharTwoField);
				TElASN1ConstrainedTag Ch = AddSeq(Field);
				AddSimple(Ch, SBASN1.__Global.SB_ASN1_INTEGER, IntBytes(FM));
				if (FK2 == 0 && FK3 == 0)
				{
					AddSimple(Ch, SBASN1.__Global.SB_ASN1_OBJECT, OIDTpBasis);
					AddSimple(Ch, SBASN1.__Global.SB_ASN1_INTEGER, IntBytes(FK1));
				}
				else
				{
					AddSimple(Ch, SBASN1.__Global.SB_ASN1_OBJECT, OIDPpBasis);
					TElASN1ConstrainedTag Ks = AddSeq(Ch);
					AddSimple(Ks, SBASN1.__Global.SB_ASN1_INTEGER, IntBytes(FK1));
					AddSimple(Ks, SBASN1.__Global.SB_ASN1_INTEGER, IntBytes(FK2));
					AddSimple(Ks, SBASN1.__Global.SB_ASN1_INTEGER, IntBytes(FK3));
				}
			}
			else
			{
				AddSimple(Field, SBASN1.__Global.SB_ASN1_OBJECT, OIDPrimeField);
				AddSimple(Field, SBASN1.__Global.SB_ASN1_INTEGER, FP);
			}
			TElASN1ConstrainedTag Curve = AddSeq(Spec);
			AddSimple(Curve, SBASN1.__Global.SB_ASN1_OCTETSTRING, FA);
			AddSimple(Curve, SBASN1.__Global.SB_ASN1_OCTETSTRING, FB);
			if (FSeed != null && FSeed.Length > 0)
				AddSimple(Curve, SBASN1.__Global.SB_ASN1_BIT_STRING, SBUtils.__Global.SBConcatArrays(new byte[] { 0 }, FSeed));
			// While Base is set, X and Y do not affect what is written.
			AddSimple(Spec, SBASN1.__Global.SB_ASN1_OCTETSTRING, EncodedBase());
			AddSimple(Spec, SBASN1.__Global.SB_ASN1_INTEGER, FN);
			// A cofactor of 0 or less is left out; since reading gives 1 when it is absent, a
			// loaded curve without one gains it on saving.
			if (FH > 0)
				AddSimple(Spec, SBASN1.__Global.SB_ASN1_INTEGER, IntBytes(FH));
		}

		public byte[] Curve { get { return FCurve; } set { FCurve = SBUtils.__Global.CloneArray(value); } }
		public byte[] P { get { return FP; } set { FP = SBUtils.__Global.CloneArray(value); } }
		public byte[] A { get { return FA; } set { FA = SBUtils.__Global.CloneArray(value); } }
		public byte[] B { get { return FB; } set { FB = SBUtils.__Global.CloneArray(value); } }
		public byte[] Base { get { return FBase; } set { FBase = SBUtils.__Global.CloneArray(value); } }
		public byte[] X { get { return FX; } set { FX = SBUtils.__Global.CloneArray(value); } }
		public byte[] Y { get { return FY; } set { FY = SBUtils.__Global.CloneArray(value); } }
		public byte[] N { get { return FN; } set { FN = SBUtils.__Global.CloneArray(value); } }
		public byte[] Seed { get { return FSeed; } set { FSeed = SBUtils.__Global.CloneArray(value); } }
		public int M { get { return FM; } set { FM = value; } }
		public int K1 { get { return FK1; } set { FK1 = value; } }
		public int K2 { get { return FK2; } set { FK2 = value; } }
		public int K3 { get { return FK3; } set { FK3 = value; } }
		public int H { get { return FH; } set { FH = value; } }
		public int FieldType { get { return FFieldType; } set { FFieldType = value; } }
		public int HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }
		public bool ImplicitCurve { get { return FImplicitCurve; } set { FImplicitCurve = value; } }
		public bool SpecifiedCurve { get { return FSpecifiedCurve; } set { FSpecifiedCurve = value; } }
		public bool CompressPoints { get { return FCompressPoints; } set { FCompressPoints = value; } }
		public bool HybridPoints { get { return FHybridPoints; } set { FHybridPoints = value; } }
	}

	/// <summary>
	/// An ECDSA signature identifier; HashAlgorithm is the digest the identifier names (for
	/// ecdsa-with-Specified, the one in its parameters).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElECDSAAlgorithmIdentifier : TElAlgorithmIdentifier
	{
		protected int FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;

		public TElECDSAAlgorithmIdentifier() : base()
		{
			SetOID(SBConstants.__Global.SB_OID_ECDSA_SHA1);
		}

		// The digest an ECDSA identifier names, -1 for one that names none.
		internal static int HashByOID(byte[] OID)
		{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA1)) return SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA224)) return SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA256)) return SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA384)) return SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA512)) return SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
			return -1;
		}

		protected override void SetOID(byte[] OID)
		{
			base.SetOID(OID);
			// An OID that names no digest (ecdsa-with-Recommended or -Specified) keeps the digest
			// already set, SHA-1 by default.
			int H = HashByOID(OID);
			if (H >= 0)
				FHashAlgorithm = H;
		}

		protected override bool LoadParameters(TElASN1CustomTag Params)
		{
			// Only ecdsa-with-Specified reads its parameters; for the other ECDSA OIDs any
			// parameters present are ignored and not written back.
			if (SBUtils.__Global.CompareContent(FAlgorithmOID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED))
			{
				if (Params == null || !Params.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return false;
				// CreateFromTag throws EElAlgorithmIdentifierError on a malformed digest
				// identifier instead of returning false.
				TElAlgorithmIdentifier Hash = CreateFromTag((TElASN1ConstrainedTag)Params);
				FHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Hash.AlgorithmOID);
			}
			return true;
		}

		protected override void SaveParameters(TElASN1ConstrainedTag Seq)
		{
			if (SBUtils.__Global.CompareContent(FAlgorithmOID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED))
			{
				TElASN1ConstrainedTag Hash = (TElASN1ConstrainedTag)Seq.GetField(Seq.AddField(true));
				Hash.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
				TElASN1SimpleTag O = (TElASN1SimpleTag)Hash.GetField(Hash.AddField(false));
				O.TagId = SBASN1.__Global.SB_ASN1_OBJECT;
				O.Content = SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
			}
		}

		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}
	}

	/// <summary>
	/// A GOST R 34.10 public-key identifier: SEQUENCE { publicKeyParamSet, digestParamSet,
	/// encryptionParamSet OPTIONAL }.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGOST3410AlgorithmIdentifier : TElAlgorithmIdentifier
	{
		protected byte[] FPublicKeyParamSet = new byte[0], FDigestParamSet = new byte[0], FEncryptionParamSet = new byte[0];

		public TElGOST3410AlgorithmIdentifier() : base()
		{
			SetOID(SBConstants.__Global.SB_OID_GOST_R3410_2001);
		}

		protected override bool LoadParameters(TElASN1CustomTag Params)
		{
			FPublicKeyParamSet = FDigestParamSet = FEncryptionParamSet = new byte[0];
			// No parameters or a tag-5 element leave all three sets empty.
			if (Params == null || Params.CheckType(5, false))
				return true;
			if (!Params.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				return false;
			TElASN1ConstrainedTag S = (TElASN1ConstrainedTag)Params;
			for (int i = 0; i < S.Count; i++)
				if (!S.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
					return false;
			if (S.Count < 2 || S.Count > 3)
				return false;
			FPublicKeyParamSet = ((TElASN1SimpleTag)S.GetField(0)).Content;
			FDigestParamSet = ((TElASN1SimpleTag)S.GetField(1)).Content;
			if (S.Count > 2)
				FEncryptionParamSet = ((TElASN1SimpleTag)S.GetField(2)).Content;
			return true;
		}

		protected override void SaveParameters(TElASN1ConstrainedTag Seq)
		{
			// Without a public-key set no parameters are written, whatever the other two hold.
			if (FPublicKeyParamSet == null || FPublicKeyParamSet.Length == 0)
				return;
			TElASN1ConstrainedTag S = (TElASN1ConstrainedTag)Seq.GetField(Seq.AddField(true));
			S.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			foreach (byte[] V in new byte[][] { FPublicKeyParamSet, FDigestParamSet, FEncryptionParamSet })
			{
				if (V == null || V.Length == 0)
					continue;
				TElASN1SimpleTag O = (TElASN1SimpleTag)S.GetField(S.AddField(false));
				O.TagId = SBASN1.__Global.SB_ASN1_OBJECT;
				O.Content = V;
			}
		}

		public byte[] PublicKeyParamSet { get { return FPublicKeyParamSet; } set { FPublicKeyParamSet = SBUtils.__Global.CloneArray(value); } }
		public byte[] DigestParamSet { get { return FDigestParamSet; } set { FDigestParamSet = SBUtils.__Global.CloneArray(value); } }
		public byte[] EncryptionParamSet { get { return FEncryptionParamSet; } set { FEncryptionParamSet = SBUtils.__Global.CloneArray(value); } }
	}

	/// <summary>
	/// The GOST R 34.11-94 with GOST R 34.10 signature identifiers (no parameters).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGOST3411WithGOST3410AlgorithmIdentifier : TElAlgorithmIdentifier
	{
		public TElGOST3411WithGOST3410AlgorithmIdentifier() : base()
		{
			// The 2001 OID is the default; the 1994 one is set when an identifier is read or made
			// by algorithm code.
			SetOID(SBConstants.__Global.SB_OID_GOST_R3411_1994_WITH_GOST_R3410_2001);
		}
	}

	/// <summary>
	/// The Diffie-Hellman public-key identifier (dhpublicnumber); its domain parameters are kept
	/// as their encoding.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDHAlgorithmIdentifier : TElAlgorithmIdentifier
	{
		public TElDHAlgorithmIdentifier() : base()
		{
			SetOID(SBConstants.__Global.SB_OID_DH);
		}
	}

	/// <summary>
	/// The DSA public-key identifier: its domain parameters P, Q, G (Dss-Parms), when given.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDSAAlgorithmIdentifier : TElAlgorithmIdentifier
	{
		protected byte[] FP = new byte[0], FQ = new byte[0], FG = new byte[0];

		public TElDSAAlgorithmIdentifier() : base()
		{
			SetOID(SBConstants.__Global.SB_OID_DSA);
		}

		protected override bool LoadParameters(TElASN1CustomTag Params)
		{
			FP = FQ = FG = new byte[0];
			if (Params == null || Params.CheckType(5, false))
				return true;
			if (!Params.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				return false;
			TElASN1ConstrainedTag S = (TElASN1ConstrainedTag)Params;
			// Exactly three INTEGERs; anything else fails the load.
			if (S.Count != 3 || !S.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false) || !S.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false) || !S.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
				return false;
			FP = __Global.ReadASN1TagData((TElASN1SimpleTag)S.GetField(0));
			FQ = __Global.ReadASN1TagData((TElASN1SimpleTag)S.GetField(1));
			FG = __Global.ReadASN1TagData((TElASN1SimpleTag)S.GetField(2));
			return true;
		}

		protected override void SaveParameters(TElASN1ConstrainedTag Seq)
		{
			// With no P no parameters field is written (absent, not tag 5); Q and G are written
			// even when empty.
			if (FP.Length == 0)
				return;
			TElASN1ConstrainedTag S = (TElASN1ConstrainedTag)Seq.GetField(Seq.AddField(true));
			S.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			foreach (byte[] V in new byte[][] { FP, FQ, FG })
			{
				TElASN1SimpleTag I = (TElASN1SimpleTag)S.GetField(S.AddField(false));
				I.TagId = SBASN1.__Global.SB_ASN1_INTEGER;
				__Global.WriteASN1TagData(I, V);
			}
		}

		public byte[] P { get { return FP; } set { FP = SBUtils.__Global.CloneArray(value); } }
		public byte[] Q { get { return FQ; } set { FQ = SBUtils.__Global.CloneArray(value); } }
		public byte[] G { get { return FG; } set { FG = SBUtils.__Global.CloneArray(value); } }
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElAlgorithmIdentifierError : ESecureBlackboxError
	{
		public EElAlgorithmIdentifierError(string AMessage) : base(AMessage)
		{
		}
	}
}
