using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBX509;

namespace SBX509Ext
{
	public partial class __Global
	{
		/// <summary>
		/// Returns the DER content bytes (no tag or length) of the id-ce arc 2.5.29.N. 0x55 is
		/// 2*40+5. N must be below 128 to fit in one byte; for example, CE(19) gives 55 1D 13,
		/// which is 2.5.29.19.
		/// </summary>
		private static TByteArrayConst CE(byte N)
		{
			return new TByteArrayConst(new byte[] { 0x55, 0x1D, N });
		}

		/// <summary>
		/// Appends Tail to the content bytes of 1.3.6.1.5.5.7, where 0x2B is 1*40+3. Each tail byte
		/// is one arc below 128, so PKIX(0x03, 0x01) is 1.3.6.1.5.5.7.3.1.
		/// </summary>
		private static TByteArrayConst PKIX(params byte[] Tail)
		{
			return new TByteArrayConst(SBUtils.__Global.SBConcatArrays(new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07 }, Tail));
		}

		/// <summary>
		/// The bytes 86 48 are the base-128 form of 840. N is one arc below 128.
		/// </summary>
		private static TByteArrayConst Netscape(byte N)
		{
			return new TByteArrayConst(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, N });
		}

		// id-ce (2.5.29) extensions of RFC 5280
		public static readonly TByteArrayConst SB_CERT_OID_SUBJECT_DIRECTORY_ATTRIBUTES = CE(9);
		public static readonly TByteArrayConst SB_CERT_OID_SUBJECT_KEY_IDENTIFIER = CE(14);
		public static readonly TByteArrayConst SB_CERT_OID_KEY_USAGE = CE(15);
		public static readonly TByteArrayConst SB_CERT_OID_PRIVATE_KEY_USAGE_PERIOD = CE(16);
		public static readonly TByteArrayConst SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME = CE(17);
		public static readonly TByteArrayConst SB_CERT_OID_ISSUER_ALTERNATIVE_NAME = CE(18);
		public static readonly TByteArrayConst SB_CERT_OID_BASIC_CONSTRAINTS = CE(19);
		public static readonly TByteArrayConst SB_CERT_OID_NAME_CONSTRAINTS = CE(30);
		public static readonly TByteArrayConst SB_CERT_OID_CRL_DISTRIBUTION_POINTS = CE(31);
		public static readonly TByteArrayConst SB_CERT_OID_CERTIFICATE_POLICIES = CE(32);
		public static readonly TByteArrayConst SB_CERT_OID_POLICY_MAPPINGS = CE(33);
		public static readonly TByteArrayConst SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER = CE(35);
		public static readonly TByteArrayConst SB_CERT_OID_POLICY_CONSTRAINTS = CE(36);
		public static readonly TByteArrayConst SB_CERT_OID_EXTENDED_KEY_USAGE = CE(37);
		// PKIX (1.3.6.1.5.5.7)
		public static readonly TByteArrayConst SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS = PKIX(0x01, 0x01);
		public static readonly TByteArrayConst SB_CERT_OID_OCSP_NO_CHECK = PKIX(0x30, 0x01, 0x05);
		public static readonly TByteArrayConst SB_OID_ACCESS_METHOD_OCSP = PKIX(0x30, 0x01);
		public static readonly TByteArrayConst SB_OID_ACCESS_METHOD_CAISSUER = PKIX(0x30, 0x02);
		public static readonly TByteArrayConst SB_OID_SERVER_AUTHENTICATION = PKIX(0x03, 0x01);
		public static readonly TByteArrayConst SB_OID_CLIENT_AUTHENTICATION = PKIX(0x03, 0x02);
		public static readonly TByteArrayConst SB_OID_CODE_SIGNING = PKIX(0x03, 0x03);
		public static readonly TByteArrayConst SB_OID_EMAIL_PROTECTION = PKIX(0x03, 0x04);
		public static readonly TByteArrayConst SB_OID_TIME_STAMPING = PKIX(0x03, 0x08);
		public static readonly TByteArrayConst SB_OID_OCSP_SIGNING = PKIX(0x03, 0x09);
		// Netscape (2.16.840.1.113730.1)
		public static readonly TByteArrayConst SB_CERT_OID_NETSCAPE_CERT_TYPE = Netscape(1);
		public static readonly TByteArrayConst SB_CERT_OID_NETSCAPE_BASE_URL = Netscape(2);
		public static readonly TByteArrayConst SB_CERT_OID_NETSCAPE_REVOKE_URL = Netscape(3);
		public static readonly TByteArrayConst SB_CERT_OID_NETSCAPE_CA_REVOKE_URL = Netscape(4);
		public static readonly TByteArrayConst SB_CERT_OID_NETSCAPE_RENEWAL_URL = Netscape(7);
		public static readonly TByteArrayConst SB_CERT_OID_NETSCAPE_CA_POLICY = Netscape(8);
		public static readonly TByteArrayConst SB_CERT_OID_NETSCAPE_SERVER_NAME = Netscape(12);
		public static readonly TByteArrayConst SB_CERT_OID_NETSCAPE_COMMENT = Netscape(13);

		/// <summary>
		/// Parses Value as a single DER element into a fresh tag; null when it does not parse.
		/// </summary>
		internal static TElASN1ConstrainedTag ParseValue(byte[] Value)
		{
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			// The tag is created before the checks, so every rejected path frees it. Null or empty
			// input is never parsed. Count == 1 rejects data trailing the first element. The
			// caller owns a returned tag and must free it.
			if (Value != null && Value.Length > 0 && Tag.LoadFromBuffer(Value) && Tag.Count == 1)
				return Tag;
			Tag.Free();
			return null;
		}
	}

	/// <summary>
	/// Subject and issuer alternative names (RFC 5280 4.2.1.6, 4.2.1.7): GeneralNames.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAlternativeNameExtension : TElCustomExtension
	{
		protected internal TElGeneralNames FContent;
		protected internal bool FIssuerAltName;

		public TElAlternativeNameExtension(bool IssuerAltName) : base()
		{
			FIssuerAltName = IssuerAltName;
			FContent = new TElGeneralNames();
		}

		public TElAlternativeNameExtension() : this(false)
		{
		}

		public override void Destroy()
		{
			FContent.Free();
			base.Destroy();
		}

		protected internal override void Clear()
		{
			base.Clear();
			FContent.Clear();
		}

		protected internal override byte[] GetOID()
		{
			// SetOID ignores its argument, so the OID is switched only through IssuerAltName.
			// TElCertificateExtensions uses that OID to tell subject from issuer names.
			return FIssuerAltName ? SBX509Ext.__Global.SB_CERT_OID_ISSUER_ALTERNATIVE_NAME : SBX509Ext.__Global.SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = SBX509Ext.__Global.ParseValue(Value);
			if (Tag == null || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				RaiseInvalidExtensionError();
			else
				FContent.LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(0), false);
			// Tag is null when parsing failed, and non-null on both other paths.
			if (Tag != null)
				Tag.Free();
		}

		protected internal override byte[] GetValue()
		{
			// The finally block frees the tag only after TagToBytes has built the returned bytes.
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				FContent.SaveToTag(Tag);
				return SBX509Ext.__Global.TagToBytes(Tag);
			}
			finally
			{
				Tag.Free();
			}
		}

		public TElGeneralNames Content
		{
			get { return FContent; }
		}

		public bool IssuerAltName
		{
			get { return FIssuerAltName; }
			set { FIssuerAltName = value; }
		}
	}

	/// <summary>
	/// BasicConstraints (RFC 5280 4.2.1.9): cA and pathLenConstraint (-1 when absent).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBasicConstraintsExtension : TElCustomExtension
	{
		protected internal bool FCA;
		/// <summary>
		/// -1 marks pathLenConstraint as absent, and GetValue leaves it out.
		/// </summary>
		protected internal int FPathLenConstraint = -1;

		protected internal override void Clear()
		{
			base.Clear();
			FCA = false;
			FPathLenConstraint = -1;
		}

		protected internal override byte[] GetOID()
		{
			return SBX509Ext.__Global.SB_CERT_OID_BASIC_CONSTRAINTS;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = SBX509Ext.__Global.ParseValue(Value);
			if (Tag == null || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				RaiseInvalidExtensionError();
			else
			{
				TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag.GetField(0);
				int I = 0;
				// cA is DEFAULT FALSE and may be missing, so the integer is looked for at index 0
				// or 1. Fields of other types are ignored.
				if (I < Seq.Count && Seq.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_BOOLEAN, false))
				{
					FCA = SBASN1Tree.__Global.ASN1ReadBoolean((TElASN1SimpleTag)Seq.GetField(I));
					I++;
				}
				if (I < Seq.Count && Seq.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
					FPathLenConstraint = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Seq.GetField(I));
			}
			if (Tag != null)
				Tag.Free();
		}

		protected internal override byte[] GetValue()
		{
			TElByteArrayList List = new TElByteArrayList();
			// DER leaves out a DEFAULT FALSE value, so cA is written only when true, as 0xFF. With
			// neither field, the value is an empty SEQUENCE.
			if (FCA)
				List.Add(SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_BOOLEAN, new byte[] { 0xFF }));
			// A limit of 0 is written, which keeps 0 distinct from absent.
			if (FPathLenConstraint >= 0)
				List.Add(SBASN1.__Global.WriteInteger(FPathLenConstraint));
			return SBASN1.__Global.WriteListSequence(List);
		}

		public bool CA
		{
			get { return FCA; }
			set { FCA = value; }
		}

		public int PathLenConstraint
		{
			get { return FPathLenConstraint; }
			set { FPathLenConstraint = value; }
		}
	}

	/// <summary>
	/// ExtendedKeyUsage (RFC 5280 4.2.1.12): the known purposes as flags, others as OIDs.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElExtendedKeyUsageExtension : TElCustomExtension
	{
		protected internal bool FServerAuthentication;
		protected internal bool FClientAuthentication;
		protected internal bool FCodeSigning;
		protected internal bool FEmailProtection;
		protected internal bool FTimeStamping;
		protected internal bool FOCSPSigning;
		/// <summary>
		/// Holds OID content bytes with no tag or length, the same form as the constants. GetValue
		/// adds the OID header.
		/// </summary>
		protected internal TElByteArrayList FCustomUsages = new TElByteArrayList();

		protected internal override void Clear()
		{
			base.Clear();
			FServerAuthentication = FClientAuthentication = FCodeSigning = FEmailProtection = FTimeStamping = FOCSPSigning = false;
			FCustomUsages.Clear();
		}

		protected internal override byte[] GetOID()
		{
			return SBX509Ext.__Global.SB_CERT_OID_EXTENDED_KEY_USAGE;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = SBX509Ext.__Global.ParseValue(Value);
			if (Tag == null || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				RaiseInvalidExtensionError();
			else
			{
				TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag.GetField(0);
				for (int I = 0; I < Seq.Count; I++)
				{
					// Non-OID entries are skipped. A known purpose listed twice becomes one flag,
					// while a custom one listed twice is kept twice.
					if (!Seq.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
						continue;
					// Content is the OID body, so it compares byte for byte with the constants
					// built by PKIX.
					byte[] OID = ((TElASN1SimpleTag)Seq.GetField(I)).Content;
					if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_OID_SERVER_AUTHENTICATION))
						FServerAuthentication = true;
					else if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_OID_CLIENT_AUTHENTICATION))
						FClientAuthentication = true;
					else if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_OID_CODE_SIGNING))
						FCodeSigning = true;
					else if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_OID_EMAIL_PROTECTION))
						FEmailProtection = true;
					else if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_OID_TIME_STAMPING))
						FTimeStamping = true;
					else if (SBUtils.__Global.CompareContent(OID, SBX509Ext.__Global.SB_OID_OCSP_SIGNING))
						FOCSPSigning = true;
					else
						FCustomUsages.Add(OID);
				}
			}
			if (Tag != null)
				Tag.Free();
		}

		protected internal override byte[] GetValue()
		{
			TElByteArrayList List = new TElByteArrayList();
			// Known purposes are written in this fixed order before the custom ones, so the input
			// order is not kept.
			if (FServerAuthentication) List.Add(SBASN1.__Global.WriteOID(SBX509Ext.__Global.SB_OID_SERVER_AUTHENTICATION));
			if (FClientAuthentication) List.Add(SBASN1.__Global.WriteOID(SBX509Ext.__Global.SB_OID_CLIENT_AUTHENTICATION));
			if (FCodeSigning) List.Add(SBASN1.__Global.WriteOID(SBX509Ext.__Global.SB_OID_CODE_SIGNING));
			if (FEmailProtection) List.Add(SBASN1.__Global.WriteOID(SBX509Ext.__Global.SB_OID_EMAIL_PROTECTION));
			if (FTimeStamping) List.Add(SBASN1.__Global.WriteOID(SBX509Ext.__Global.SB_OID_TIME_STAMPING));
			if (FOCSPSigning) List.Add(SBASN1.__Global.WriteOID(SBX509Ext.__Global.SB_OID_OCSP_SIGNING));
			for (int I = 0; I < FCustomUsages.Count; I++)
				List.Add(SBASN1.__Global.WriteOID(FCustomUsages[I]));
			return SBASN1.__Global.WriteListSequence(List);
		}

		/// <summary>
		/// Not checked against the known purposes, so an OID added here alongside its flag is
		/// written twice.
		/// </summary>
		public int AddCustomUsage(byte[] UsageOID)
		{
			return FCustomUsages.Add(UsageOID);
		}

		public int CustomUsageCount
		{
			get { return FCustomUsages.Count; }
		}

		public byte[] get_CustomUsages(int Index)
		{
			return FCustomUsages[Index];
		}

		/// <summary>
		/// The purposes listed, known and custom.
		/// </summary>
		public int TotalUsageCount
		{
			get
			{
				// Equals the number of OIDs that GetValue writes.
				int Result = FCustomUsages.Count;
				foreach (bool B in new bool[] { FServerAuthentication, FClientAuthentication, FCodeSigning, FEmailProtection, FTimeStamping, FOCSPSigning })
					if (B)
						Result++;
				return Result;
			}
		}

		public bool ServerAuthentication { get { return FServerAuthentication; } set { FServerAuthentication = value; } }
		public bool ClientAuthentication { get { return FClientAuthentication; } set { FClientAuthentication = value; } }
		public bool CodeSigning { get { return FCodeSigning; } set { FCodeSigning = value; } }
		public bool EmailProtection { get { return FEmailProtection; } set { FEmailProtection = value; } }
		public bool TimeStamping { get { return FTimeStamping; } set { FTimeStamping = value; } }
		public bool OCSPSigning { get { return FOCSPSigning; } set { FOCSPSigning = value; } }
	}

	/// <summary>
	/// ReasonFlags bits (RFC 5280 4.2.1.13) of a distribution point.
	/// </summary>
	[Flags]
	public enum TSBCRLReasonFlag
	{
		/// <summary>
		/// Each value is 1 &lt;&lt; n for BIT STRING bit n, as read by ReadReasons; bit 0 maps to
		/// rfUnspecified.
		/// </summary>
		rfUnspecified = 1,
		rfKeyCompromise = 2,
		rfCACompromise = 4,
		rfAffiliationChanged = 8,
		rfSuperseded = 16,
		rfCessationOfOperation = 32,
		rfCertificateHold = 64,
		rfObsolete1 = 128,
		rfRemoveFromCRL = 256,
		rfPrivilegeWithdrawn = 512,
		rfAACompromise = 1024
	}

	/// <summary>
	/// Which parts of a distribution point are present.
	/// </summary>
	[Flags]
	public enum TSBDistcPointIncludedFlags
	{
		dpipFULLNAME = 1,
		dpipREASONFLAGS = 2,
		dpipCRLISSUER = 4,
		dpipRELATIVENAME = 8
	}

	/// <summary>
	/// One DistributionPoint: a full name ([0] [0] GeneralNames), reasons ([1] BIT STRING) and
	/// the CRL issuer ([2] GeneralNames).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDistributionPoint : TSBDisposableBase
	{
		protected internal TElGeneralNames FName = new TElGeneralNames();
		protected internal TElGeneralNames FCRLIssuer = new TElGeneralNames();
		protected internal int FReasonFlags;
		/// <summary>
		/// TSBDistcPointIncludedFlags bits, stored in a byte.
		/// </summary>
		protected internal byte FIncluded;

		public override void Destroy()
		{
			FName.Free();
			FCRLIssuer.Free();
			base.Destroy();
		}

		public void Assign(TElDistributionPoint Source)
		{
			FName.Assign(Source.FName);
			FCRLIssuer.Assign(Source.FCRLIssuer);
			FReasonFlags = Source.FReasonFlags;
			FIncluded = Source.FIncluded;
		}

		/// <summary>
		/// Bits is BIT STRING content. The unused-bits byte is skipped, and at most two data bytes
		/// (flag bits 0 to 15) are read. For example, content 05 60 has bits 1 and 2 set and gives
		/// 6 (rfKeyCompromise | rfCACompromise). Null or one-byte input gives 0.
		/// </summary>
		internal static int ReadReasons(byte[] Bits)
		{
			int Result = 0;
			// the first byte counts the unused bits; bit 0 is the top bit of the next byte
			for (int I = 0; Bits != null && I + 1 < Bits.Length && I < 2; I++)
				for (int B = 0; B < 8; B++)
					if ((Bits[I + 1] & (0x80 >> B)) != 0)
						Result |= 1 << (I * 8 + B);
			return Result;
		}

		/// <summary>
		/// Only flag bits 0 to 10 (up to rfAACompromise) are written. The leading byte counts the
		/// unused trailing bits, so the string ends at the highest set bit. For example, 6 gives 05
		/// 60, and 1024 gives 05 00 20 (Last 10, two data bytes, 16-1-10 = 5 unused).
		/// </summary>
		internal static byte[] WriteReasons(int Flags)
		{
			int Last = -1;
			for (int B = 0; B < 11; B++)
				if ((Flags & (1 << B)) != 0)
					Last = B;
			int Bytes = Last / 8 + 1;
			byte[] Result = new byte[Bytes + 1];
			Result[0] = (byte)(Bytes * 8 - 1 - Last);
			for (int B = 0; B <= Last; B++)
				if ((Flags & (1 << B)) != 0)
					Result[1 + B / 8] |= (byte)(0x80 >> (B % 8));
			return Result;
		}

		public bool LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			FName.Clear();
			FCRLIssuer.Clear();
			FIncluded = 0;
			FReasonFlags = 0;
			for (int I = 0; I < Tag.Count; I++)
			{
				TElASN1CustomTag Field = Tag.GetField(I);
				// 0xA0 is [0] distributionPoint, 0x81 is the primitive [1] reasons, and 0xA2 is
				// [2] cRLIssuer. Other fields are skipped, so this always returns true after
				// resetting all state.
				if (Field.CheckType(0xA0, true))
				{
					TElASN1ConstrainedTag DPName = (TElASN1ConstrainedTag)Field;
					if (DPName.Count > 0 && DPName.GetField(0).CheckType(0xA0, true))
					{
						FName.LoadFromTag((TElASN1ConstrainedTag)DPName.GetField(0), true);
						FIncluded |= (byte)TSBDistcPointIncludedFlags.dpipFULLNAME;
					}
					else if (DPName.Count > 0 && DPName.GetField(0).CheckType(0xA1, true))
						FIncluded |= (byte)TSBDistcPointIncludedFlags.dpipRELATIVENAME;
				}
				else if (Field.CheckType(0x81, false))
				{
					FReasonFlags = ReadReasons(((TElASN1SimpleTag)Field).Content);
					FIncluded |= (byte)TSBDistcPointIncludedFlags.dpipREASONFLAGS;
				}
				else if (Field.CheckType(0xA2, true))
				{
					FCRLIssuer.LoadFromTag((TElASN1ConstrainedTag)Field, true);
					FIncluded |= (byte)TSBDistcPointIncludedFlags.dpipCRLISSUER;
				}
			}
			return true;
		}

		public void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			// Parts are written from their content: the name and the issuer only when non-empty,
			// whatever Included says.
			if (FName.Count > 0)
			{
				TElASN1ConstrainedTag DPName = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				DPName.TagId = 0xA0;
				TElASN1ConstrainedTag Full = (TElASN1ConstrainedTag)DPName.GetField(DPName.AddField(true));
				FName.SaveToTag(Full);
				// Set after SaveToTag so the implicit [0] replaces the tag that SaveToTag gave the
				// GeneralNames.
				Full.TagId = 0xA0;
			}
			// Written when the flag is set or any reason bit is set.
			if ((FIncluded & (byte)TSBDistcPointIncludedFlags.dpipREASONFLAGS) != 0 || FReasonFlags != 0)
			{
				TElASN1SimpleTag Reasons = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				Reasons.TagId = 0x81;
				Reasons.Content = WriteReasons(FReasonFlags);
			}
			if (FCRLIssuer.Count > 0)
			{
				TElASN1ConstrainedTag Issuer = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				FCRLIssuer.SaveToTag(Issuer);
				// Set after SaveToTag, as with the full name, so [2] tags the GeneralNames
				// implicitly.
				Issuer.TagId = 0xA2;
			}
		}

		public TElGeneralNames Name
		{
			get { return FName; }
		}

		public TElGeneralNames CRLIssuer
		{
			get { return FCRLIssuer; }
		}

		/// <summary>
		/// TSBCRLReasonFlag bits.
		/// </summary>
		public int ReasonFlags
		{
			get { return FReasonFlags; }
			set { FReasonFlags = value; }
		}

		public byte Included
		{
			get { return FIncluded; }
			set { FIncluded = value; }
		}
	}

	/// <summary>
	/// CRLDistributionPoints (RFC 5280 4.2.1.13): a SEQUENCE OF DistributionPoint.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLDistributionPointsExtension : TElCustomExtension
	{
		protected internal ArrayList FPoints = new ArrayList();

		protected internal override void Clear()
		{
			base.Clear();
			for (int I = 0; I < FPoints.Count; I++)
				((TElDistributionPoint)FPoints[I]).Free();
			FPoints.Clear();
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		protected internal override byte[] GetOID()
		{
			return SBX509Ext.__Global.SB_CERT_OID_CRL_DISTRIBUTION_POINTS;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = SBX509Ext.__Global.ParseValue(Value);
			if (Tag == null || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				RaiseInvalidExtensionError();
			else
			{
				TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag.GetField(0);
				for (int I = 0; I < Seq.Count; I++)
					if (Seq.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
						((TElDistributionPoint)FPoints[Add()]).LoadFromTag((TElASN1ConstrainedTag)Seq.GetField(I));
			}
			if (Tag != null)
				Tag.Free();
		}

		protected internal override byte[] GetValue()
		{
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
				for (int I = 0; I < FPoints.Count; I++)
					((TElDistributionPoint)FPoints[I]).SaveToTag((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
				return SBX509Ext.__Global.TagToBytes(Tag);
			}
			finally
			{
				Tag.Free();
			}
		}

		public int Add()
		{
			// The extension owns its points. Remove, Clear and Destroy free them, so a reference
			// taken from the indexer becomes invalid afterwards.
			return FPoints.Add(new TElDistributionPoint());
		}

		public void Remove(int Index)
		{
			((TElDistributionPoint)FPoints[Index]).Free();
			FPoints.RemoveAt(Index);
		}

		public int Count
		{
			get { return FPoints.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("DistributionPoints")]
		public TElDistributionPoint this[int Index]
		{
			get { return (TElDistributionPoint)FPoints[Index]; }
		}
	}

	/// <summary>
	/// AccessDescription: an access method OID (OCSP, caIssuers ...) and its location.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAccessDescription : TSBDisposableBase
	{
		protected internal byte[] FAccessMethod = new byte[0];
		protected internal TElGeneralName FAccessLocation = new TElGeneralName();

		public override void Destroy()
		{
			FAccessLocation.Free();
			base.Destroy();
		}

		public byte[] AccessMethod
		{
			get { return FAccessMethod; }
			set { FAccessMethod = SBUtils.__Global.CloneArray(value); }
		}

		public TElGeneralName AccessLocation
		{
			get { return FAccessLocation; }
		}
	}

	/// <summary>
	/// AuthorityInfoAccess (RFC 5280 4.2.2.1): a SEQUENCE OF AccessDescription.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAuthorityInformationAccessExtension : TElCustomExtension
	{
		protected internal ArrayList FList = new ArrayList();

		protected internal override void Clear()
		{
			base.Clear();
			for (int I = 0; I < FList.Count; I++)
				((TElAccessDescription)FList[I]).Free();
			FList.Clear();
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		protected internal override byte[] GetOID()
		{
			return SBX509Ext.__Global.SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = SBX509Ext.__Global.ParseValue(Value);
			if (Tag == null || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				RaiseInvalidExtensionError();
			else
			{
				TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag.GetField(0);
				for (int I = 0; I < Seq.Count; I++)
				{
					if (!Seq.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
						continue;
					TElASN1ConstrainedTag Desc = (TElASN1ConstrainedTag)Seq.GetField(I);
					// Only a two-field entry that starts with an OID is kept. Anything else is
					// dropped silently.
					if (Desc.Count != 2 || !Desc.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
						continue;
					TElAccessDescription Item = this[Add()];
					Item.AccessMethod = ((TElASN1SimpleTag)Desc.GetField(0)).Content;
					Item.AccessLocation.LoadFromTag(Desc.GetField(1));
				}
			}
			if (Tag != null)
				Tag.Free();
		}

		protected internal override byte[] GetValue()
		{
			TElByteArrayList List = new TElByteArrayList();
			for (int I = 0; I < FList.Count; I++)
			{
				TElASN1SimpleTag Loc = TElASN1SimpleTag.CreateInstance();
				this[I].AccessLocation.SaveToTag(Loc);
				// Each entry is SEQUENCE { accessMethod OID, accessLocation GeneralName }.
				List.Add(SBASN1.__Global.WriteArraySequence(new byte[][] { SBASN1.__Global.WriteOID(this[I].AccessMethod), SBX509Ext.__Global.TagToBytes(Loc) }));
				Loc.Free();
			}
			return SBASN1.__Global.WriteListSequence(List);
		}

		public int Add()
		{
			return FList.Add(new TElAccessDescription());
		}

		public void Remove(int Index)
		{
			((TElAccessDescription)FList[Index]).Free();
			FList.RemoveAt(Index);
		}

		public int Count
		{
			get { return FList.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("AccessDescriptions")]
		public TElAccessDescription this[int Index]
		{
			get { return (TElAccessDescription)FList[Index]; }
		}
	}

	/// <summary>
	/// The extensions of a certificate: the known ones by property (Included tells which are
	/// present, as TSBExtensionIncludedFlags bits), the others in OtherExtensions.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCertificateExtensions : TSBDisposableBase
	{
		protected internal int FIncluded;
		protected internal TElAuthorityKeyIdentifierExtension FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierExtension();
		protected internal TElSubjectKeyIdentifierExtension FSubjectKeyIdentifier = new TElSubjectKeyIdentifierExtension();
		protected internal TElKeyUsageExtension FKeyUsage = new TElKeyUsageExtension();
		protected internal TElPrivateKeyUsagePeriodExtension FPrivateKeyUsagePeriod = new TElPrivateKeyUsagePeriodExtension();
		protected internal TElAlternativeNameExtension FSubjectAlternativeName = new TElAlternativeNameExtension(false);
		protected internal TElAlternativeNameExtension FIssuerAlternativeName = new TElAlternativeNameExtension(true);
		protected internal TElBasicConstraintsExtension FBasicConstraints = new TElBasicConstraintsExtension();
		protected internal TElExtendedKeyUsageExtension FExtendedKeyUsage = new TElExtendedKeyUsageExtension();
		protected internal TElCRLDistributionPointsExtension FCRLDistributionPoints = new TElCRLDistributionPointsExtension();
		protected internal TElAuthorityInformationAccessExtension FAuthorityInformationAccess = new TElAuthorityInformationAccessExtension();
		protected internal TElNetscapeCertTypeExtension FNetscapeCertType = new TElNetscapeCertTypeExtension();
		protected internal TElOCSPNoCheckExtension FOCSPNoCheck = new TElOCSPNoCheckExtension();
		protected internal TElNameConstraintsExtension FNameConstraints = new TElNameConstraintsExtension();
		protected internal ArrayList FOtherList = new ArrayList();

		private TElCustomExtension[] Known()
		{
			return new TElCustomExtension[] { FAuthorityKeyIdentifier, FSubjectKeyIdentifier, FKeyUsage, FPrivateKeyUsagePeriod, FSubjectAlternativeName, FIssuerAlternativeName, FBasicConstraints, FExtendedKeyUsage, FCRLDistributionPoints, FAuthorityInformationAccess, FNetscapeCertType, FOCSPNoCheck, FNameConstraints };
		}

		/// <summary>
		/// Must line up index by index with Known(). LoadFromTag sets KnownFlags[N] for Known()[N],
		/// and SaveToTag tests the same pair, so a reorder in only one of them marks and writes the
		/// wrong extension.
		/// </summary>
		private static readonly TSBExtensionIncludedFlags[] KnownFlags = new TSBExtensionIncludedFlags[] {
			TSBExtensionIncludedFlags.eiAuthorityKeyIdentifier, TSBExtensionIncludedFlags.eiSubjectKeyIdentifier, TSBExtensionIncludedFlags.eiKeyUsage,
			TSBExtensionIncludedFlags.eiPrivateKeyUsagePeriod, TSBExtensionIncludedFlags.eiSubjectAlternativeName, TSBExtensionIncludedFlags.eiIssuerAlternativeName,
			TSBExtensionIncludedFlags.eiBasicConstraints, TSBExtensionIncludedFlags.eiExtKeyUsage, TSBExtensionIncludedFlags.eiCRLDistributionPoints,
			TSBExtensionIncludedFlags.eiAuthorityInformationAccess, TSBExtensionIncludedFlags.eiNetscapeCertType, TSBExtensionIncludedFlags.eiOcspNoCheck, TSBExtensionIncludedFlags.eiNameConstraints };

		public override void Destroy()
		{
			// ClearExtensions frees only the others, so the known objects are freed here.
			ClearExtensions();
			foreach (TElCustomExtension E in Known())
				E.Free();
			base.Destroy();
		}

		public void ClearExtensions()
		{
			// Only resets Included and frees the others. The known extension objects keep their
			// content, hidden from SaveToTag until their bit is set again.
			FIncluded = 0;
			for (int I = 0; I < FOtherList.Count; I++)
				((TElCustomExtension)FOtherList[I]).Free();
			FOtherList.Clear();
		}

		/// <summary>
		/// Reads the SEQUENCE OF Extension of a certificate ([3] EXPLICIT content). Each known
		/// extension takes its value; an unknown one is kept as it is.
		/// </summary>
		public bool LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			ClearExtensions();
			for (int I = 0; I < Tag.Count; I++)
			{
				// A malformed entry stops the load with false. Entries read before it stay loaded
				// and flagged in Included.
				if (!Tag.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return false;
				TElASN1ConstrainedTag Ext = (TElASN1ConstrainedTag)Tag.GetField(I);
				if (Ext.Count < 2 || !Ext.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
					return false;
				byte[] OID = ((TElASN1SimpleTag)Ext.GetField(0)).Content;
				bool Critical = false;
				int J = 1;
				// critical is BOOLEAN DEFAULT FALSE, so it may be absent and the value then sits
				// at index 1.
				if (Ext.GetField(J).CheckType(SBASN1.__Global.SB_ASN1_BOOLEAN, false))
				{
					Critical = SBASN1Tree.__Global.ASN1ReadBoolean((TElASN1SimpleTag)Ext.GetField(J));
					J++;
				}
				// Needed because nothing may follow the boolean.
				if (J >= Ext.Count || !Ext.GetField(J).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
					return false;
				byte[] Value = ((TElASN1SimpleTag)Ext.GetField(J)).Content;
				TElCustomExtension[] K = Known();
				int Found = -1;
				for (int N = 0; N < K.Length && Found < 0; N++)
					if (SBUtils.__Global.CompareContent(K[N].OID, OID))
						Found = N;
				TElCustomExtension Target;
				if (Found >= 0)
				{
					Target = K[Found];
					// Cleared first because some SetValue overrides only add to state:
					// ExtendedKeyUsage only sets flags to true and appends custom OIDs, and
					// CRLDistributionPoints appends points. Without this, a second load would
					// merge with what was there. A repeated OID keeps only the last value.
					K[Found].Clear();
					FIncluded |= (int)KnownFlags[Found];
				}
				else
				{
					Target = new TElCustomExtension();
					FOtherList.Add(Target);
				}
				Target.Critical = Critical;
				// Setting the value clears the extension, OID included, so the OID comes after it.
				Target.Value = Value;
				// Known types ignore SetOID and take their OID from the class, so only an unknown
				// extension needs it.
				if (Found < 0)
					Target.OID = OID;
			}
			return true;
		}

		/// <summary>
		/// Writes the included extensions, then the others, as a SEQUENCE OF Extension.
		/// </summary>
		public void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			TElCustomExtension[] K = Known();
			// The output order is Known() order, then the others. It is not the order the entries
			// were read in.
			for (int N = 0; N < K.Length; N++)
				if ((FIncluded & (int)KnownFlags[N]) != 0)
					K[N].SaveToTag((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
			for (int I = 0; I < FOtherList.Count; I++)
				((TElCustomExtension)FOtherList[I]).SaveToTag((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
		}

		/// <summary>
		/// The list takes ownership: ClearExtensions and Destroy free what is added here. The OID
		/// is not compared with the known ones or with earlier entries.
		/// </summary>
		public int AddOtherExtension(TElCustomExtension Extension)
		{
			return FOtherList.Add(Extension);
		}

		/// <summary>
		/// TSBExtensionIncludedFlags bits. Setting one makes SaveToTag write that extension's
		/// current content.
		/// </summary>
		public int Included
		{
			get { return FIncluded; }
			set { FIncluded = value; }
		}

		public int OtherCount
		{
			get { return FOtherList.Count; }
		}

		public TElCustomExtension get_OtherExtensions(int Index)
		{
			return (TElCustomExtension)FOtherList[Index];
		}

		public TElAuthorityKeyIdentifierExtension AuthorityKeyIdentifier { get { return FAuthorityKeyIdentifier; } }
		public TElSubjectKeyIdentifierExtension SubjectKeyIdentifier { get { return FSubjectKeyIdentifier; } }
		public TElKeyUsageExtension KeyUsage { get { return FKeyUsage; } }
		public TElPrivateKeyUsagePeriodExtension PrivateKeyUsagePeriod { get { return FPrivateKeyUsagePeriod; } }
		public TElAlternativeNameExtension SubjectAlternativeName { get { return FSubjectAlternativeName; } }
		public TElAlternativeNameExtension IssuerAlternativeName { get { return FIssuerAlternativeName; } }
		public TElBasicConstraintsExtension BasicConstraints { get { return FBasicConstraints; } }
		public TElExtendedKeyUsageExtension ExtendedKeyUsage { get { return FExtendedKeyUsage; } }
		public TElCRLDistributionPointsExtension CRLDistributionPoints { get { return FCRLDistributionPoints; } }
		public TElAuthorityInformationAccessExtension AuthorityInformationAccess { get { return FAuthorityInformationAccess; } }
		public TElNetscapeCertTypeExtension NetscapeCertType { get { return FNetscapeCertType; } }
		public TElOCSPNoCheckExtension OCSPNoCheck { get { return FOCSPNoCheck; } }
		public TElNameConstraintsExtension NameConstraints { get { return FNameConstraints; } }
	}
}
