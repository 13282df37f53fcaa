using System;
using SBUtils;
using SBConstants;

namespace SBPKCS7
{
	using SBASN1Tree;
	using SBPKCS7Utils;

	/// <summary>
	/// The content types a PKCS#7 / CMS ContentInfo carries.
	/// </summary>
	public enum TSBPKCS7ContentType
	{
		/// <summary>
		/// Members take the implicit values 0 to 8 in this order, so inserting or reordering one
		/// changes any value stored or compared as an integer.
		/// </summary>
		ctData,
		ctSignedData,
		ctEnvelopedData,
		ctSignedAndEnvelopedData,
		ctDigestedData,
		ctEncryptedData,
		ctAuthenticatedData,
		ctCompressedData,
		ctTimestampedData
	}

	public class __Global
	{
		/// <summary>
		/// The error codes run consecutively from 7937 to 7948; a new code has to stay distinct
		/// from these.
		/// </summary>
		public const int SB_PKCS7_ERROR_INVALID_ASN_DATA = 7937;
		public const int SB_PKCS7_ERROR_NO_DATA = 7938;
		public const int SB_PKCS7_ERROR_INVALID_CONTENT_INFO = 7939;
		public const int SB_PKCS7_ERROR_UNKNOWN_DATA_TYPE = 7940;
		public const int SB_PKCS7_ERROR_INVALID_DATA = 7941;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_DATA = 7942;
		public const int SB_PKCS7_ERROR_INVALID_ENVELOPED_DATA = 7943;
		public const int SB_PKCS7_ERROR_INVALID_DIGESTED_DATA = 7944;
		public const int SB_PKCS7_ERROR_INVALID_ENCRYPTED_DATA = 7945;
		public const int SB_PKCS7_ERROR_INVALID_AUTHENTICATED_DATA = 7946;
		public const int SB_PKCS7_ERROR_INVALID_COMPRESSED_DATA = 7947;
		public const int SB_PKCS7_ERROR_INVALID_TIMESTAMPED_DATA = 7948;

		/// <summary>
		/// Each OID is held as DER content octets without tag or length. AddAlgorithm writes them
		/// as the content of an OBJECT field, and ReadAlgorithm returns them in the same form.
		/// </summary>
		public static readonly TByteArrayConst SB_OID_PKCS7_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x01 });
		public static readonly TByteArrayConst SB_OID_PKCS7_SIGNED_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x02 });
		public static readonly TByteArrayConst SB_OID_PKCS7_ENVELOPED_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x03 });
		public static readonly TByteArrayConst SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x04 });
		public static readonly TByteArrayConst SB_OID_PKCS7_DIGESTED_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x05 });
		public static readonly TByteArrayConst SB_OID_PKCS7_ENCRYPTED_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x06 });
		public static readonly TByteArrayConst SB_OID_PKCS7_AUTHENTICATED_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x10, 0x01, 0x02 });
		public static readonly TByteArrayConst SB_OID_PKCS7_COMPRESSED_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x10, 0x01, 0x09 });
		public static readonly TByteArrayConst SB_OID_PKCS7_TIMESTAMPED_DATA = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x10, 0x01, 0x1F });
		public static readonly TByteArrayConst SB_OID_PKCS7_COMPRESSION_ZLIB = new TByteArrayConst(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x10, 0x03, 0x08 });

		/// <summary>
		/// Adds a primitive field with the given tag and content to Parent.
		/// </summary>
		internal static TElASN1SimpleTag AddSimple(TElASN1ConstrainedTag Parent, byte TagId, byte[] Content)
		{
			// AddField(false) adds a primitive field, which is why the cast to the simple tag type
			// holds.
			TElASN1SimpleTag Tag = (TElASN1SimpleTag)Parent.GetField(Parent.AddField(false));
			Tag.TagId = TagId;
			// Null content becomes an empty array, so the field is written with zero length.
			Tag.Content = Content != null ? Content : SBUtils.__Global.EmptyArray();
			return Tag;
		}

		internal static TElASN1ConstrainedTag AddConstrained(TElASN1ConstrainedTag Parent, byte TagId)
		{
			TElASN1ConstrainedTag Tag = (TElASN1ConstrainedTag)Parent.GetField(Parent.AddField(true));
			Tag.TagId = TagId;
			return Tag;
		}

		/// <summary>
		/// Adds a field that is written exactly as the encoding Encoded (a value kept whole).
		/// </summary>
		internal static void AddEncoded(TElASN1ConstrainedTag Parent, byte[] Encoded)
		{
			TElASN1SimpleTag Tag = (TElASN1SimpleTag)Parent.GetField(Parent.AddField(false));
			// With no header written, the content goes out as it stands, so Encoded must already
			// be a complete tag, length and value.
			Tag.WriteHeader = false;
			Tag.Content = Encoded;
		}

		internal static void AddInteger(TElASN1ConstrainedTag Parent, int Value)
		{
			TElASN1SimpleTag Tag = (TElASN1SimpleTag)Parent.GetField(Parent.AddField(false));
			SBASN1Tree.__Global.ASN1WriteInteger(Tag, Value);
		}

		/// <summary>
		/// AlgorithmIdentifier: the OID and, when given, the parameters' encoding.
		/// </summary>
		internal static void AddAlgorithm(TElASN1ConstrainedTag Parent, byte[] OID, byte[] Params, byte TagId = SBASN1.__Global.SB_ASN1_SEQUENCE)
		{
			TElASN1ConstrainedTag Seq = AddConstrained(Parent, TagId);
			AddSimple(Seq, SBASN1.__Global.SB_ASN1_OBJECT, OID);
			// Null or empty Params leave out the parameters field entirely. A caller that needs an
			// explicit NULL passes its encoding, as SaveSignerInfo does.
			if (Params != null && Params.Length > 0)
				AddEncoded(Seq, Params);
		}

		/// <summary>
		/// On failure OID is null and Params empty. Params is also empty when the sequence holds
		/// only the OID, and fields after the second are ignored.
		/// </summary>
		internal static bool ReadAlgorithm(TElASN1CustomTag Tag, out byte[] OID, out byte[] Params)
		{
			OID = null;
			Params = SBUtils.__Global.EmptyArray();
			if (!Tag.IsConstrained)
				return false;
			TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag;
			if (Seq.Count < 1 || !Seq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
				return false;
			OID = ((TElASN1SimpleTag)Seq.GetField(0)).Content;
			if (Seq.Count > 1)
				Params = SBPKCS7Utils.__Global.EncodeTag(Seq.GetField(1));
			return true;
		}

		/// <summary>
		/// The bytes of an OCTET STRING, primitive or constructed (chunks, as BER streaming writes).
		/// </summary>
		internal static byte[] ReadOctets(TElASN1CustomTag Tag)
		{
			// A constructed string is flattened recursively, with its chunks joined in order. A
			// constructed string with no chunks gives an empty array.
			if (!Tag.IsConstrained)
				return ((TElASN1SimpleTag)Tag).Content;
			byte[] Result = SBUtils.__Global.EmptyArray();
			TElASN1ConstrainedTag C = (TElASN1ConstrainedTag)Tag;
			for (int i = 0; i <= C.Count - 1; i++)
				Result = SBUtils.__Global.SBConcatArrays(Result, ReadOctets(C.GetField(i)));
			return Result;
		}

		internal static int ReadInteger(TElASN1CustomTag Tag)
		{
			// Only a primitive INTEGER is accepted.
			if (!Tag.CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
				throw new EElPKCS7Error(SB_PKCS7_ERROR_INVALID_ASN_DATA, "Invalid ASN.1 data");
			return SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Tag);
		}

		/// <summary>
		/// Writes Signer as a SignerInfo sequence into Tag.
		/// </summary>
		internal static void SaveSignerInfo(TElASN1ConstrainedTag Tag, TElPKCS7Signer Signer)
		{
			// Cleared first so the tag can be reused. Fields follow SignerInfo order: version,
			// signer identifier, digest algorithm, optional [0] attributes, signature algorithm,
			// signature, optional [1] attributes.
			Tag.Clear();
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			AddInteger(Tag, Signer.FVersion);
			Signer.FIssuer.SaveToTag(Tag);
			AddAlgorithm(Tag, Signer.FDigestAlgorithm, Signer.FDigestAlgorithmParams);
			if (Signer.FAuthenticatedAttributes.Count > 0)
			{
				byte[] Plain = Signer.AuthenticatedAttributesPlain;
				// the signed attributes are the DER set that was signed, with the [0] tag in place of SET
				Plain[0] = 0xA0;
				AddEncoded(Tag, Plain);
			}
			byte[] Params = Signer.FDigestEncryptionAlgorithmParams;
			// NULL parameters are written only when none are held and the flag is set; held
			// parameters always win.
			if ((Params == null || Params.Length == 0) && Signer.FWriteNullInDigestEncryptionAlgID)
				Params = new byte[] { 0x05, 0x00 };
			AddAlgorithm(Tag, Signer.FDigestEncryptionAlgorithm, Params);
			AddSimple(Tag, SBASN1.__Global.SB_ASN1_OCTETSTRING, Signer.FEncryptedDigest);
			if (Signer.FUnauthenticatedAttributes.Count > 0)
				SBPKCS7Utils.__Global.SaveAttributes(AddConstrained(Tag, 0xA1), Signer.FUnauthenticatedAttributes, 0xA1);
		}

		/// <summary>
		/// Reads a SignerInfo sequence into Signer; the signer keeps the encoding it was read from.
		/// </summary>
		internal static void ProcessSignerInfo(TElASN1ConstrainedTag Tag, TElPKCS7Signer Signer)
		{
			int i = 0;
			byte[] OID, Params;
			// Five fields is the minimum: version, signer identifier, two algorithms and the
			// signature. After index 2 the positions shift by one when [0] is present.
			if (!Tag.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || Tag.Count < 5)
				throw new EElPKCS7Error(SB_PKCS7_ERROR_INVALID_SIGNED_DATA, "Invalid signer info");
			Signer.FVersion = ReadInteger(Tag.GetField(i++));
			if (!Signer.FIssuer.LoadFromTag(Tag.GetField(i++)))
				throw new EElPKCS7Error(SB_PKCS7_ERROR_INVALID_SIGNED_DATA, "Invalid signer identifier");
			if (!ReadAlgorithm(Tag.GetField(i++), out OID, out Params))
				throw new EElPKCS7Error(SB_PKCS7_ERROR_INVALID_SIGNED_DATA, "Invalid digest algorithm");
			Signer.FDigestAlgorithm = OID;
			Signer.FDigestAlgorithmParams = Params;
			Signer.FAuthenticatedAttributes.Clear();
			Signer.FAuthenticatedAttributesPlain = SBUtils.__Global.EmptyArray();
			if (Tag.GetField(i).CheckType(0xA0, true))
			{
				Signer.FAuthenticatedAttributes.LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(i));
				// what was signed is the same set under the SET tag (RFC 5652, 5.4)
				Signer.FAuthenticatedAttributesPlain = SBPKCS7Utils.__Global.EncodeTag(Tag.GetField(i));
				Signer.FAuthenticatedAttributesPlain[0] = 0x31;
				i++;
			}
			if (!ReadAlgorithm(Tag.GetField(i++), out OID, out Params))
				throw new EElPKCS7Error(SB_PKCS7_ERROR_INVALID_SIGNED_DATA, "Invalid signature algorithm");
			Signer.FDigestEncryptionAlgorithm = OID;
			Signer.FDigestEncryptionAlgorithmParams = Params;
			// True exactly when the identifier that was read carried a parameters field.
			Signer.FWriteNullInDigestEncryptionAlgID = Params.Length > 0;
			// With [0] present the signature sits at index 5, which Count >= 5 does not guarantee.
			if (i >= Tag.Count || !Tag.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
				throw new EElPKCS7Error(SB_PKCS7_ERROR_INVALID_SIGNED_DATA, "Invalid signature value");
			Signer.FEncryptedDigest = ((TElASN1SimpleTag)Tag.GetField(i++)).Content;
			Signer.FUnauthenticatedAttributes.Clear();
			// Fields after the signature other than [1] are ignored.
			if (i < Tag.Count && Tag.GetField(i).CheckType(0xA1, true))
				Signer.FUnauthenticatedAttributes.LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(i));
			// Set only after every check above has passed.
			Signer.FEncodedValue = SBPKCS7Utils.__Global.EncodeTag(Tag);
		}
	}
}
