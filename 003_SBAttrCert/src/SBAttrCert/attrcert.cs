/*
 * Reads and writes two ASN.1 structures used in attribute certificates, an issuer-plus-serial pair
 * and an object digest record, by walking SBASN1Tree tags field by field. A missing child or a
 * child with the wrong tag number raises EElAttrCertificateError. Both classes follow one pattern:
 * LoadFromTag checks the child count and then each child's tag in order before copying its content
 * into a field. SaveToTag sets the outer tag to SEQUENCE (48) and appends children in that same
 * order. BIT STRING contents pass through ACWriteBitString and ACReadBitString, so callers see raw
 * bytes without the unused-bits octet.
 */
using System;



using System.Runtime.InteropServices;

using SBUtils;

namespace SBAttrCert
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// The error codes below sit directly above this value and are passed as the code argument
		/// of EElAttrCertificateError.
		/// </summary>
		public const int ERROR_FACILITY_ATTRCERT = 0x9200;
		public const int SB_ATTRCER_ERROR_WRONG_FORMAT = 0x9201;
		public const int SB_ATTRCER_ERROR_FIELD_MISSING = 0x9202;
		public const int SB_ATTRCER_ERROR_WRONG_FIELD = 0x9203;
		/// <summary>
		/// Message texts matching the three codes; the throw sites below pass the same literal
		/// text.
		/// </summary>
		internal const string SWrongAttrCertFormat = "Wrong attribute certificate format";
		internal const string SMandatoryFieldMissing = "Mandatory certificate field is missing";
		internal const string SWrongFieldValue = "Wrong certificate field value";

		// The OIDs of RFC 5755 (id-pe 1.3.6.1.5.5.7.1, id-aca 1.3.6.1.5.5.7.10) and X.509 (2.5.4.58)
		public static readonly SBConstants.TByteArrayConst SB_OID_ATTRIBUTE_CERT = (SBConstants.TByteArrayConst) ("" + (char) 85 + (char) 4 + (char) 58);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_AUDIT_IDENTITY = (SBConstants.TByteArrayConst) ("" + (char) 43 + (char) 6 + (char) 1 + (char) 5 + (char) 5 + (char) 7 + (char) 1 + (char) 4);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_PROXYING = (SBConstants.TByteArrayConst) ("" + (char) 43 + (char) 6 + (char) 1 + (char) 5 + (char) 5 + (char) 7 + (char) 1 + (char) 10);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_TARGET_INFORMATION = (SBConstants.TByteArrayConst) ("" + (char) 85 + (char) 29 + (char) 55);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_AA_CONTROLS = (SBConstants.TByteArrayConst) ("" + (char) 43 + (char) 6 + (char) 1 + (char) 5 + (char) 5 + (char) 7 + (char) 1 + (char) 6);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_AUTHENTICATION_INFO = (SBConstants.TByteArrayConst) ("" + (char) 43 + (char) 6 + (char) 1 + (char) 5 + (char) 5 + (char) 7 + (char) 10 + (char) 1);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_ACCESS_IDENTITY = (SBConstants.TByteArrayConst) ("" + (char) 43 + (char) 6 + (char) 1 + (char) 5 + (char) 5 + (char) 7 + (char) 10 + (char) 2);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_CHARGING_IDENTITY = (SBConstants.TByteArrayConst) ("" + (char) 43 + (char) 6 + (char) 1 + (char) 5 + (char) 5 + (char) 7 + (char) 10 + (char) 3);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_GROUP = (SBConstants.TByteArrayConst) ("" + (char) 43 + (char) 6 + (char) 1 + (char) 5 + (char) 5 + (char) 7 + (char) 10 + (char) 4);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_ENC_ATTRS = (SBConstants.TByteArrayConst) ("" + (char) 43 + (char) 6 + (char) 1 + (char) 5 + (char) 5 + (char) 7 + (char) 10 + (char) 6);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_AT_ROLE = (SBConstants.TByteArrayConst) ("" + (char) 85 + (char) 4 + (char) 72);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_AT_CLEARANCE = (SBConstants.TByteArrayConst) ("" + (char) 85 + (char) 1 + (char) 5 + (char) 55);
		public static readonly SBConstants.TByteArrayConst SB_OID_AC_NO_REV_AVAIL = (SBConstants.TByteArrayConst) ("" + (char) 85 + (char) 29 + (char) 56);
		
		/// <summary>
		/// Turns raw bytes into BIT STRING content by prepending a zero unused-bits octet, so
		/// {0xAB, 0xCD} becomes {0x00, 0xAB, 0xCD}.
		/// </summary>
		public static byte[] ACWriteBitString(byte[] Buf)
		{
			byte[] Result = SBUtils.__Global.SBConcatArrays((byte) (0), Buf);
			return Result;
		}
		
		/// <summary>
		/// Reverses ACWriteBitString: when the first octet is zero it is dropped, so {0x00, 0xAB}
		/// gives {0xAB}; content whose first octet is nonzero is copied whole, leading octet
		/// included.
		/// </summary>
		public static byte[] ACReadBitString(byte[] Buf)
		{
			byte[] Result;
			if (((Buf != null)?((Buf).Length):(0)) > 0 && Buf[0] == 0)
			{
				Result = SBStrUtils.__Global.SBCopy(Buf, 1, ((Buf != null)?((Buf).Length):(0)) - 1);
			}
			else
			{
				Result = SBStrUtils.__Global.SBCopy(Buf);
			}
			return Result;
		}
	}
	
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit:  __Global
	{
	}

	/// <summary>
	/// Carries the attribute-certificate error codes; every constructor only forwards its arguments
	/// to the ESecureBlackboxError constructor with the same parameter list.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElAttrCertificateError:  SBUtils.ESecureBlackboxError
	{
		public EElAttrCertificateError(string AMessage):base(AMessage)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessage):base(AErrorCode, AMessage)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, int ASupplErrorCode, string AMessage):base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage):base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessageFormat, string Param1):base(AErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessageFormat, int Param1):base(AErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessageFormat, string Param1, int Param2):base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessageFormat, int Param1, string Param2):base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessageFormat, int Param1, int Param2):base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessageFormat, string Param1, string Param2):base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3):base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4):base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1):base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1):base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2):base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2):base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElAttrCertificateError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2):base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		/// <summary>
		/// The throw sites in this unit bind to this overload, passing the text, one of the
		/// SB_ATTRCER_ERROR codes and 0.
		/// </summary>
		public EElAttrCertificateError(string Message, int Code, int Fake = 0):base(Message, Code, Fake)
		{
		}
		public EElAttrCertificateError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0):base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	/// <summary>
	/// Holds an issuer name list, a serial number and an optional issuer unique ID, mapped to a
	/// SEQUENCE of two or three children.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACIssuerSerial:  TSBDisposableBase
	{
		
		protected internal SBX509Ext.TElGeneralNames FIssuer;
		
		protected internal byte[] FSerial;
		
		protected internal byte[] FIssuerUID;
		
		public TElACIssuerSerial()
		{
			// The issuer list is created here and owned by this object, so Destroy frees it; the
			// Issuer property hands out this same instance and has no setter.
			FIssuer = new SBX509Ext.TElGeneralNames();
			// Serial starts as the bytes of a one-character string holding character 0, so
			// SaveToTag has INTEGER content to write even if Serial is never assigned.
			FSerial = SBUtils.__Global.BytesOfString("" + (char)0);
			// An empty issuer UID stands for an absent field: SaveToTag skips the optional child
			// while it stays empty.
			FIssuerUID = SBUtils.__Global.EmptyArray();
		}
		
		public override void  Destroy()
		{
			// FreeAndNil takes an object by reference, so the field goes through a local and the
			// result is stored back into FIssuer.
			object Issuer = FIssuer;
			SBUtils.__Global.FreeAndNil(ref Issuer);
			FIssuer = (SBX509Ext.TElGeneralNames)Issuer;
			SBUtils.__Global.ReleaseArrays(ref FIssuerUID, ref FSerial);
			base.Destroy();
		}
		
		public void  LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			// Issuer and serial are both required, so fewer than two children is a format error
			// before any field is read.
			if (Tag.Count < 2)
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", __Global.SB_ATTRCER_ERROR_WRONG_FORMAT, 0);
			}
			// The first child holds the issuer names and is loaded into the existing FIssuer
			// instance, not a new one.
			SBASN1Tree.TElASN1ConstrainedTag I = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(0);
			FIssuer.LoadFromTag(I, false);
			SBASN1Tree.TElASN1SimpleTag @Int = (SBASN1Tree.TElASN1SimpleTag) Tag.GetField(1);
			// Tag number 2 is the ASN.1 INTEGER; its content bytes become the serial unchanged.
			if (!@Int.CheckType(2, false))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", __Global.SB_ATTRCER_ERROR_WRONG_FORMAT, 0);
			}
			FSerial = @Int.Content;
			// The optional unique ID is read only when exactly three children are present, and it
			// must carry tag 3, BIT STRING.
			if (Tag.Count == 3)
			{
				@Int = (SBASN1Tree.TElASN1SimpleTag) Tag.GetField(2);
				if (!@Int.CheckType(3, false))
				{
					throw new EElAttrCertificateError("Wrong attribute certificate format", __Global.SB_ATTRCER_ERROR_WRONG_FORMAT, 0);
				}
				FIssuerUID = __Global.ACReadBitString(@Int.Content);
			}
		}
		
		public void  SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			// 48 (0x30) is the DER tag of a constructed SEQUENCE; children are appended in the
			// order LoadFromTag expects them.
			Tag.TagId = 48;
			SBASN1Tree.TElASN1ConstrainedTag I = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
			FIssuer.SaveToTag(I);
			SBASN1Tree.TElASN1SimpleTag @Int = (SBASN1Tree.TElASN1SimpleTag) Tag.GetField(Tag.AddField(false));
			@Int.TagId = 2;
			@Int.Content = FSerial;
			// Writing the UID only when non-empty keeps a round trip stable: a two-child input
			// loads an empty UID and is saved back with two children.
			if (((FIssuerUID != null)?((FIssuerUID).Length):(0)) > 0)
			{
				@Int = (SBASN1Tree.TElASN1SimpleTag) Tag.GetField(Tag.AddField(false));
				@Int.TagId = 3;
				@Int.Content = __Global.ACWriteBitString(FIssuerUID);
			}
		}
		
		public SBX509Ext.TElGeneralNames Issuer
		{
			get
			{
				return FIssuer;
			}
			
		}
		public byte[] Serial
		{
			get
			{
				return FSerial;
			}
			
			set
			{
				FSerial = value;
			}
			
		}
		public byte[] IssuerUID
		{
			get
			{
				return FIssuerUID;
			}
			
			set
			{
				FIssuerUID = value;
			}
			
		}
	}

	/// <summary>
	/// Describes a digested object as a three-child SEQUENCE: an enumerated kind (0 public key, 1
	/// public-key certificate), the digest algorithm and the digest value.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElACObjectDigestInfo:  TSBDisposableBase
	{
		
		protected internal TSBDigestedObjectType FDigestedObjType;
		
		protected internal SBAlgorithmIdentifier.TElAlgorithmIdentifier FDigestAlg;
		
		protected internal byte[] FObjDigest;
		
		public TElACObjectDigestInfo()
		{
			// dotUnknown and a null FDigestAlg are the starting state; SaveToTag rejects both, so
			// DigestedObjType and DigestAlg have to be set before saving.
			FDigestedObjType = TSBDigestedObjectType.dotUnknown;
			FObjDigest = SBUtils.__Global.EmptyArray();
		}
		
		public override void  Destroy()
		{
			// FDigestAlg is freed here whether it came from LoadFromTag or from the DigestAlg
			// setter, so an algorithm object assigned through the setter becomes owned by this
			// instance.
			object DigestAlg = FDigestAlg;
			SBUtils.__Global.FreeAndNil(ref DigestAlg);
			FDigestAlg = (SBAlgorithmIdentifier.TElAlgorithmIdentifier)DigestAlg;
			SBUtils.__Global.ReleaseArray(ref FObjDigest);
			base.Destroy();
		}
		
		public void  LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			if (Tag.Count < 3)
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", __Global.SB_ATTRCER_ERROR_WRONG_FORMAT, 0);
			}
			SBASN1Tree.TElASN1SimpleTag I = (SBASN1Tree.TElASN1SimpleTag) Tag.GetField(0);
			// Tag 10 is ENUMERATED; only the values 0 and 1 are accepted, and anything else is a
			// format error.
			if (!I.CheckType(10, false))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", __Global.SB_ATTRCER_ERROR_WRONG_FORMAT, 0);
			}
			int @Int = SBASN1Tree.__Global.ASN1ReadInteger(I);
			switch (@Int)
			{
				
				case 0:  FDigestedObjType = TSBDigestedObjectType.dotPublicKey;
					 break;
				
				case 1:  FDigestedObjType = TSBDigestedObjectType.dotPublicKeyCert;
					 break;
				
				default: 
					throw new EElAttrCertificateError("Wrong attribute certificate format", __Global.SB_ATTRCER_ERROR_WRONG_FORMAT, 0);
			}
			SBASN1Tree.TElASN1ConstrainedTag T = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(1);
			// CreateFromTag builds a new algorithm identifier from the second child and replaces
			// the field reference with it.
			FDigestAlg = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag(T);
			I = (SBASN1Tree.TElASN1SimpleTag) Tag.GetField(2);
			// The digest must be a BIT STRING (tag 3) and is stored without its unused-bits octet.
			if (!I.CheckType(3, false))
			{
				throw new EElAttrCertificateError("Wrong attribute certificate format", __Global.SB_ATTRCER_ERROR_WRONG_FORMAT, 0);
			}
			FObjDigest = __Global.ACReadBitString(I.Content);
		}
		
		public void  SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = 48;
			SBASN1Tree.TElASN1SimpleTag I = (SBASN1Tree.TElASN1SimpleTag) Tag.GetField(Tag.AddField(false));
			I.TagId = 10;
			// The kind is written as one content byte, 0 or 1; dotUnknown raises WRONG_FIELD after
			// the ENUMERATED child has already been added to Tag.
			if (FDigestedObjType == TSBDigestedObjectType.dotPublicKey)
			{
				I.Content = SBUtils.__Global.GetByteArrayFromByte((byte) 0);
			}
			else if (FDigestedObjType == TSBDigestedObjectType.dotPublicKeyCert)
			{
				I.Content = SBUtils.__Global.GetByteArrayFromByte((byte) 1);
			}
			else
			{
				throw new EElAttrCertificateError("Wrong certificate field value", __Global.SB_ATTRCER_ERROR_WRONG_FIELD, 0);
			}
			// A missing algorithm raises FIELD_MISSING, leaving Tag with only the ENUMERATED
			// child.
			if (FDigestAlg != null)
			{
				SBASN1Tree.TElASN1ConstrainedTag T = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
				FDigestAlg.SaveToTag(T);
			}
			else
			{
				throw new EElAttrCertificateError("Mandatory certificate field is missing", __Global.SB_ATTRCER_ERROR_FIELD_MISSING, 0);
			}
			I = (SBASN1Tree.TElASN1SimpleTag) Tag.GetField(Tag.AddField(false));
			I.TagId = 3;
			I.Content = __Global.ACWriteBitString(FObjDigest);
		}
		
		public TSBDigestedObjectType DigestedObjType
		{
			get
			{
				return FDigestedObjType;
			}
			
			set
			{
				FDigestedObjType = value;
			}
			
		}
		public SBAlgorithmIdentifier.TElAlgorithmIdentifier DigestAlg
		{
			get
			{
				return FDigestAlg;
			}
			
			set
			{
				FDigestAlg = value;
			}
			
		}
		public byte[] ObjDigest
		{
			get
			{
				return FObjDigest;
			}
			
			set
			{
				FObjDigest = value;
			}
			
		}
	}
}
