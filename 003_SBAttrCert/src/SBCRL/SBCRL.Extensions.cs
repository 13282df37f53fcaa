using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBX509Ext;

namespace SBCRL
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElCRLError : ESecureBlackboxError
	{
		public EElCRLError(string AMessage) : base(AMessage)
		{
		}

		public EElCRLError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}

	/// <summary>
	/// Bits of TElCRLExtensions.Included.
	/// </summary>
	[Flags]
	public enum TCRLIncludedExtension
	{
		ieAuthorityKeyIdentifier = 1,
		ieIssuerAlternativeName = 2,
		ieCRLNumber = 4,
		ieDeltaCRLIndicator = 8,
		ieIssuingDistributionPoint = 16
	}

	/// <summary>
	/// Bits of TElCRLEntryExtensions.Included.
	/// </summary>
	[Flags]
	public enum TElCrlEntryExtensions
	{
		ceCRLReason = 1,
		ceHoldInstructionCode = 2,
		ceInvalidityDate = 4,
		ceCertificateIssuer = 8
	}

	/// <summary>
	/// CRLReason (RFC 5280 5.3.1); crRemoveFromCRL is its value 8.
	/// </summary>
	public enum TSBRevocationReason
	{
		crUnspecified,
		crKeyCompromise,
		crCACompromise,
		crAffiliationChanged,
		crSuperseded,
		crCessationOfOperation,
		crCertificateHold,
		crRemoveFromCRL,
		crPrivilegeWithdrawn,
		crAACompromise
	}

	internal static class CRLExt
	{
		/// <summary>
		/// DER content octets only, without tag and length: 0x55 0x1D is 2.5.29 (id-ce) and the
		/// last byte is the arc, e.g. 0x14 = 20 for cRLNumber. They are compared against the raw
		/// content of the OBJECT IDENTIFIER tag.
		/// </summary>
		internal static readonly byte[] OID_CRL_NUMBER = { 0x55, 0x1D, 0x14 };
		internal static readonly byte[] OID_REASON_CODE = { 0x55, 0x1D, 0x15 };
		internal static readonly byte[] OID_HOLD_INSTRUCTION = { 0x55, 0x1D, 0x17 };
		internal static readonly byte[] OID_INVALIDITY_DATE = { 0x55, 0x1D, 0x18 };
		internal static readonly byte[] OID_DELTA_CRL_INDICATOR = { 0x55, 0x1D, 0x1B };
		internal static readonly byte[] OID_ISSUING_DISTRIBUTION_POINT = { 0x55, 0x1D, 0x1C };
		internal static readonly byte[] OID_CERTIFICATE_ISSUER = { 0x55, 0x1D, 0x1D };

		/// <summary>
		/// Walks a SEQUENCE OF Extension (or the [0] tag that wraps one) and hands each OID,
		/// critical flag and value on; 0, or 8705 on a malformed list.
		/// </summary>
		internal static int Walk(TElASN1ConstrainedTag Tag, Action<byte[], bool, byte[]> Take)
		{
			// When an explicit [0] wrapper holds exactly one SEQUENCE, descend into it. Otherwise
			// Tag itself is taken as the list.
			if (Tag.TagId == 0xA0 && Tag.Count == 1 && Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				Tag = (TElASN1ConstrainedTag)Tag.GetField(0);
			for (int I = 0; I < Tag.Count; I++)
			{
				if (!Tag.GetField(I).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return 8705;
				TElASN1ConstrainedTag Ext = (TElASN1ConstrainedTag)Tag.GetField(I);
				// Returns on the first malformed entry. Extensions already passed to Take stay
				// applied.
				if (Ext.Count < 2 || !Ext.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
					return 8705;
				int J = 1;
				bool Critical = false;
				// critical is BOOLEAN DEFAULT FALSE, so when it is absent the extension is not
				// critical.
				if (Ext.GetField(J).CheckType(SBASN1.__Global.SB_ASN1_BOOLEAN, false))
				{
					Critical = SBASN1Tree.__Global.ASN1ReadBoolean((TElASN1SimpleTag)Ext.GetField(J));
					J++;
				}
				// Guards against an OID and BOOLEAN with nothing after them. Any fields after the
				// OCTET STRING are ignored.
				if (J >= Ext.Count || !Ext.GetField(J).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
					return 8705;
				Take(((TElASN1SimpleTag)Ext.GetField(0)).Content, Critical, ((TElASN1SimpleTag)Ext.GetField(J)).Content);
			}
			return 0;
		}
	}

	/// <summary>
	/// CRLNumber and DeltaCRLIndicator: one INTEGER, kept as its content bytes.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLNumberCRLExtension : TElCustomExtension
	{
		protected internal byte[] FNumber = new byte[0];
		protected internal bool FDelta;

		public TElCRLNumberCRLExtension(bool Delta) : base()
		{
			FDelta = Delta;
		}

		protected internal override byte[] GetOID()
		{
			// The OID follows the constructor flag: cRLNumber (20), or deltaCRLIndicator (27) when
			// Delta is true.
			return FDelta ? CRLExt.OID_DELTA_CRL_INDICATOR : CRLExt.OID_CRL_NUMBER;
		}

		/// <summary>
		/// The OID is fixed by the type, so assignments are ignored.
		/// </summary>
		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			// The value must be exactly one INTEGER. Its content bytes are kept as they are,
			// leading zero included, so 0x00 0x80 stays two bytes.
			if (Tag.LoadFromBuffer(Value) && Tag.Count == 1 && Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
				FNumber = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
			else
				RaiseInvalidExtensionError();
			Tag.Free();
		}

		protected internal override byte[] GetValue()
		{
			return SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_INTEGER, FNumber);
		}

		public byte[] Number
		{
			get { return FNumber; }
			set { FNumber = SBUtils.__Global.CloneArray(value); }
		}
	}

	/// <summary>
	/// IssuingDistributionPoint (RFC 5280 5.2.5).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElIssuingDistributionPointCRLExtension : TElCustomExtension
	{
		protected internal TElGeneralNames FDistributionPoint = new TElGeneralNames();
		protected internal bool FOnlyContainsUserCerts;
		protected internal bool FOnlyContainsCACerts;
		protected internal int FReasonFlags;
		protected internal bool FReasonFlagsIncluded;
		protected internal bool FIndirectCRL;
		protected internal bool FOnlyContainsAttributeCerts;

		protected internal override void Clear()
		{
			base.Clear();
			FDistributionPoint.Clear();
			// SetValue only sets the fields it finds, so every flag must start at its default
			// here.
			FOnlyContainsUserCerts = FOnlyContainsCACerts = FIndirectCRL = FOnlyContainsAttributeCerts = FReasonFlagsIncluded = false;
			FReasonFlags = 0;
		}

		protected internal override byte[] GetOID()
		{
			return CRLExt.OID_ISSUING_DISTRIBUTION_POINT;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (!Tag.LoadFromBuffer(Value) || Tag.Count != 1 || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				{
					RaiseInvalidExtensionError();
					return;
				}
				TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag.GetField(0);
				for (int I = 0; I < Seq.Count; I++)
				{
					TElASN1CustomTag F = Seq.GetField(I);
					switch (F.TagId)
					{
						// distributionPoint [0] wrapping fullName [0]. Only fullName is loaded;
						// nameRelativeToCRLIssuer [1] is skipped.
						case 0xA0:
							{
								TElASN1ConstrainedTag DP = (TElASN1ConstrainedTag)F;
								if (DP.Count > 0 && DP.GetField(0).CheckType(0xA0, true))
									FDistributionPoint.LoadFromTag((TElASN1ConstrainedTag)DP.GetField(0), true);
								break;
							}
						// [1] to [5] are implicit tags on primitive values. Tags not listed here
						// are ignored.
						case 0x81:
							FOnlyContainsUserCerts = SBASN1Tree.__Global.ASN1ReadBoolean((TElASN1SimpleTag)F);
							break;
						case 0x82:
							FOnlyContainsCACerts = SBASN1Tree.__Global.ASN1ReadBoolean((TElASN1SimpleTag)F);
							break;
						case 0x83:
							FReasonFlags = TElDistributionPoint.ReadReasons(((TElASN1SimpleTag)F).Content);
							FReasonFlagsIncluded = true;
							break;
						case 0x84:
							FIndirectCRL = SBASN1Tree.__Global.ASN1ReadBoolean((TElASN1SimpleTag)F);
							break;
						case 0x85:
							FOnlyContainsAttributeCerts = SBASN1Tree.__Global.ASN1ReadBoolean((TElASN1SimpleTag)F);
							break;
					}
				}
			}
			finally
			{
				Tag.Free();
			}
		}

		protected internal override byte[] GetValue()
		{
			TElByteArrayList List = new TElByteArrayList();
			if (FDistributionPoint.Count > 0)
			{
				TElASN1ConstrainedTag Names = TElASN1ConstrainedTag.CreateInstance();
				FDistributionPoint.SaveToTag(Names);
				// The names are retagged as fullName [0] and then wrapped in distributionPoint
				// [0].
				Names.TagId = 0xA0;
				List.Add(SBASN1.__Global.WritePrimitive(0xA0, SBX509Ext.__Global.TagToBytes(Names)));
				Names.Free();
			}
			// DER TRUE. False flags are omitted because each is DEFAULT FALSE.
			byte[] True = new byte[] { 0xFF };
			if (FOnlyContainsUserCerts) List.Add(SBASN1.__Global.WritePrimitive(0x81, True));
			if (FOnlyContainsCACerts) List.Add(SBASN1.__Global.WritePrimitive(0x82, True));
			// An onlySomeReasons field that was read with no bits set is still written back, so it
			// survives a load and save.
			if (FReasonFlagsIncluded || FReasonFlags != 0) List.Add(SBASN1.__Global.WritePrimitive(0x83, TElDistributionPoint.WriteReasons(FReasonFlags)));
			if (FIndirectCRL) List.Add(SBASN1.__Global.WritePrimitive(0x84, True));
			if (FOnlyContainsAttributeCerts) List.Add(SBASN1.__Global.WritePrimitive(0x85, True));
			// Entries are added in the ASN.1 field order [0] to [5]; keep that order.
			return SBASN1.__Global.WriteListSequence(List);
		}

		public TElGeneralNames DistributionPoint { get { return FDistributionPoint; } }
		public bool OnlyContainsUserCerts { get { return FOnlyContainsUserCerts; } set { FOnlyContainsUserCerts = value; } }
		public bool OnlyContainsCACerts { get { return FOnlyContainsCACerts; } set { FOnlyContainsCACerts = value; } }
		public bool OnlyContainsAttributeCerts { get { return FOnlyContainsAttributeCerts; } set { FOnlyContainsAttributeCerts = value; } }
		public bool IndirectCRL { get { return FIndirectCRL; } set { FIndirectCRL = value; } }
		public int ReasonFlags { get { return FReasonFlags; } set { FReasonFlags = value; } }
	}

	/// <summary>
	/// The extensions of a CRL (tbsCertList's [0] crlExtensions).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLExtensions : TSBDisposableBase
	{
		protected internal int FIncluded;
		protected internal TElAuthorityKeyIdentifierExtension FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierExtension();
		protected internal TElAlternativeNameExtension FIssuerAlternativeName = new TElAlternativeNameExtension(true);
		protected internal TElCRLNumberCRLExtension FCRLNumber = new TElCRLNumberCRLExtension(false);
		protected internal TElCRLNumberCRLExtension FDeltaCRLIndicator = new TElCRLNumberCRLExtension(true);
		protected internal TElIssuingDistributionPointCRLExtension FIssuingDistributionPoint = new TElIssuingDistributionPointCRLExtension();
		protected internal ArrayList FOthers = new ArrayList();

		private TElCustomExtension[] Known()
		{
			// The index in this array is the bit position in FIncluded, matching
			// TCRLIncludedExtension (AKI = 1 up to IDP = 16). Reordering it changes the meaning of
			// Included.
			return new TElCustomExtension[] { FAuthorityKeyIdentifier, FIssuerAlternativeName, FCRLNumber, FDeltaCRLIndicator, FIssuingDistributionPoint };
		}

		/// <summary>
		/// Reads the extensions; 0, or 8705 when the list is malformed.
		/// </summary>
		public int LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			// Reset so that bits and others from an earlier load do not carry over.
			FIncluded = 0;
			FOthers.Clear();
			TElCustomExtension[] K = Known();
			return CRLExt.Walk(Tag, (OID, Critical, Value) =>
			{
				for (int N = 0; N < K.Length; N++)
				{
					if (SBUtils.__Global.CompareContent(K[N].OID, OID))
					{
						// Cleared first because SetValue may leave fields unset. A repeated OID
						// overwrites the earlier one.
						K[N].Clear();
						K[N].Critical = Critical;
						K[N].Value = Value;
						FIncluded |= 1 << N;
						return;
					}
				}
				// Any OID not in Known() is kept as is and written back by SaveToTag.
				TElCustomExtension Other = new TElCustomExtension();
				Other.Critical = Critical;
				Other.Value = Value;
				Other.OID = OID;
				FOthers.Add(Other);
			});
		}

		/// <summary>
		/// Writes the included extensions and the others into Tag as a SEQUENCE OF Extension.
		/// </summary>
		public void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			// Known extensions are written first in Known() order, then the others in load order,
			// so the output order can differ from the input order.
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			TElCustomExtension[] K = Known();
			for (int N = 0; N < K.Length; N++)
				if ((FIncluded & (1 << N)) != 0)
					K[N].SaveToTag((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
			for (int I = 0; I < FOthers.Count; I++)
				((TElCustomExtension)FOthers[I]).SaveToTag((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
		}

		public int Included { get { return FIncluded; } set { FIncluded = value; } }
		public int OtherCount { get { return FOthers.Count; } }
		public TElCustomExtension get_OtherExtensions(int Index) { return (TElCustomExtension)FOthers[Index]; }
		public TElAuthorityKeyIdentifierExtension AuthorityKeyIdentifier { get { return FAuthorityKeyIdentifier; } }
		public TElAlternativeNameExtension IssuerAlternativeName { get { return FIssuerAlternativeName; } }
		public TElCRLNumberCRLExtension CRLNumber { get { return FCRLNumber; } }
		public TElCRLNumberCRLExtension DeltaCRLIndicator { get { return FDeltaCRLIndicator; } }
		public TElIssuingDistributionPointCRLExtension IssuingDistributionPoint { get { return FIssuingDistributionPoint; } }
	}

	/// <summary>
	/// reasonCode (RFC 5280 5.3.1): an ENUMERATED.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElReasonCodeCRLExtension : TElCustomExtension
	{
		protected internal int FCode;

		protected internal override byte[] GetOID()
		{
			return CRLExt.OID_REASON_CODE;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
			// 0x0A is ENUMERATED.
			if (Tag.LoadFromBuffer(Value) && Tag.Count == 1 && Tag.GetField(0).CheckType(0x0A, false))
				FCode = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Tag.GetField(0));
			else
				RaiseInvalidExtensionError();
			Tag.Free();
		}

		protected internal override byte[] GetValue()
		{
			// The code is written as a single content byte. The RFC codes 0 to 10 fit.
			return SBASN1.__Global.WritePrimitive(0x0A, new byte[] { (byte)FCode });
		}

		/// <summary>
		/// True for removeFromCRL (8), an entry of a delta CRL that undoes a hold.
		/// </summary>
		public bool RemoveFromCRL
		{
			get { return FCode == 8; }
			// Setting false stores unspecified (0), whatever code was held before.
			set { FCode = value ? 8 : 0; }
		}

		/// <summary>
		/// The reason; removeFromCRL (8) and the codes after the unused 7 map one lower.
		/// </summary>
		public TSBRevocationReason Reason
		{
			// The enum has no slot for the unused code 7, so codes from 8 up shift one lower. For
			// example, 9 (privilegeWithdrawn) reads as crPrivilegeWithdrawn (8), and
			// crRemoveFromCRL (7) is stored as 8.
			get { return (TSBRevocationReason)((FCode >= 8) ? FCode - 1 : FCode); }
			set { FCode = ((int)value >= 7) ? (int)value + 1 : (int)value; }
		}
	}

	/// <summary>
	/// The extensions of one revoked certificate entry.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLEntryExtensions : TSBDisposableBase
	{
		protected internal int FIncluded;
		protected internal TElReasonCodeCRLExtension FReasonCode = new TElReasonCodeCRLExtension();
		protected internal DateTime FInvalidityDate;
		protected internal TElGeneralNames FCertificateIssuer = new TElGeneralNames();
		protected internal ArrayList FOthers = new ArrayList();

		public int LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			// Only Included tells whether the invalidity date was present in this load, because
			// FInvalidityDate keeps its earlier value.
			FIncluded = 0;
			FOthers.Clear();
			return CRLExt.Walk(Tag, (OID, Critical, Value) =>
			{
				// holdInstructionCode is not matched here. It lands in FOthers, so
				// ceHoldInstructionCode is never set on load.
				if (SBUtils.__Global.CompareContent(OID, CRLExt.OID_REASON_CODE))
				{
					FReasonCode.Critical = Critical;
					FReasonCode.Value = Value;
					FIncluded |= (int)TElCrlEntryExtensions.ceCRLReason;
				}
				else if (SBUtils.__Global.CompareContent(OID, CRLExt.OID_INVALIDITY_DATE))
				{
					TElASN1ConstrainedTag T = TElASN1ConstrainedTag.CreateInstance();
					// A value other than a single GeneralizedTime is dropped. It is neither
					// flagged nor kept in FOthers.
					if (T.LoadFromBuffer(Value) && T.Count == 1 && T.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_GENERALIZEDTIME, false))
					{
						FInvalidityDate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)T.GetField(0)).Content));
						FIncluded |= (int)TElCrlEntryExtensions.ceInvalidityDate;
					}
					T.Free();
				}
				else if (SBUtils.__Global.CompareContent(OID, CRLExt.OID_CERTIFICATE_ISSUER))
				{
					TElASN1ConstrainedTag T = TElASN1ConstrainedTag.CreateInstance();
					// certificateIssuer must be one constructed tag, the GeneralNames SEQUENCE.
					if (T.LoadFromBuffer(Value) && T.Count == 1 && T.GetField(0).IsConstrained)
					{
						FCertificateIssuer.LoadFromTag((TElASN1ConstrainedTag)T.GetField(0), false);
						FIncluded |= (int)TElCrlEntryExtensions.ceCertificateIssuer;
					}
					T.Free();
				}
				else
				{
					TElCustomExtension Other = new TElCustomExtension();
					Other.Critical = Critical;
					Other.Value = Value;
					Other.OID = OID;
					FOthers.Add(Other);
				}
			});
		}

		public void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			// Entries are written in this order: reason, invalidity date, then others in load
			// order.
			if ((FIncluded & (int)TElCrlEntryExtensions.ceCRLReason) != 0)
				FReasonCode.SaveToTag((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
			if ((FIncluded & (int)TElCrlEntryExtensions.ceInvalidityDate) != 0)
			{
				TElCustomExtension E = new TElCustomExtension();
				E.Value = SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_GENERALIZEDTIME, SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(FInvalidityDate)));
				E.OID = CRLExt.OID_INVALIDITY_DATE;
				E.SaveToTag((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
			}
			for (int I = 0; I < FOthers.Count; I++)
				((TElCustomExtension)FOthers[I]).SaveToTag((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
		}

		public int Included { get { return FIncluded; } set { FIncluded = value; } }
		public int OtherCount { get { return FOthers.Count; } }
		public TElReasonCodeCRLExtension ReasonCode { get { return FReasonCode; } }
		public DateTime InvalidityDate { get { return FInvalidityDate; } set { FInvalidityDate = value; } }
		public TElGeneralNames CertificateIssuer { get { return FCertificateIssuer; } }
	}

	/// <summary>
	/// One revoked certificate: its serial number, the revocation date and entry extensions.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElRevocationItem : TSBDisposableBase
	{
		protected internal byte[] FSerialNumber = new byte[0];
		protected internal DateTime FRevocationDate;
		protected internal TElCRLEntryExtensions FExtensions = new TElCRLEntryExtensions();

		public byte[] SerialNumber
		{
			get { return FSerialNumber; }
			set { FSerialNumber = SBUtils.__Global.CloneArray(value); }
		}

		public DateTime RevocationDate
		{
			get { return FRevocationDate; }
			set { FRevocationDate = value; }
		}

		public TElCRLEntryExtensions Extensions
		{
			get { return FExtensions; }
		}
	}
}
