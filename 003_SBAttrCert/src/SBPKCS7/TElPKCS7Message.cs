using System;
using System.IO;
using SBUtils;
using SBConstants;
using SBX509;
using SBCRL;

namespace SBPKCS7
{
	using SBASN1Tree;
	using SBPKCS7Utils;
	using SBCustomCertStorage;
	using SBCRLStorage;
	using SBOCSPStorage;

	/// <summary>
	/// A PKCS#7 / CMS message (ContentInfo): loads a message into the object of its content type and
	/// saves that object back (RFC 2315, RFC 5652, RFC 3274, RFC 5544).
	/// </summary>
	public class TElPKCS7Message : TSBDisposableBase
	{
		/// <summary>
		/// Each content type has its own object, and only the one matching FContentType is saved.
		/// </summary>
		internal TSBPKCS7ContentType FContentType;
		internal byte[] FData;
		internal TElPKCS7SignedData FSignedData;
		internal TElPKCS7EnvelopedData FEnvelopedData;
		internal TElPKCS7SignedAndEnvelopedData FSignedAndEnvelopedData;
		internal TElPKCS7DigestedData FDigestedData;
		internal TElPKCS7EncryptedData FEncryptedData;
		internal TElPKCS7AuthenticatedData FAuthenticatedData;
		internal TElPKCS7CompressedData FCompressedData;
		internal TElPKCS7TimestampedData FTimestampedData;
		internal bool FUseUndefSize;
		internal bool FUseImplicitContent;

		public TElPKCS7Message() : base()
		{
			FContentType = TSBPKCS7ContentType.ctData;
			// A new message is data with empty content.
			FData = SBUtils.__Global.EmptyArray();
			FUseUndefSize = false;
			FUseImplicitContent = false;
			// Every content object exists from construction on, so each content property returns
			// an object whatever ContentType is.
			CreateContents();
		}

		internal void CreateContents()
		{
			FSignedData = new TElPKCS7SignedData();
			FSignedData.FOwner = this;
			FEnvelopedData = new TElPKCS7EnvelopedData();
			FEnvelopedData.FOwner = this;
			FSignedAndEnvelopedData = new TElPKCS7SignedAndEnvelopedData();
			FSignedAndEnvelopedData.FOwner = this;
			FDigestedData = new TElPKCS7DigestedData();
			FEncryptedData = new TElPKCS7EncryptedData();
			FEncryptedData.FOwner = this;
			FAuthenticatedData = new TElPKCS7AuthenticatedData();
			FCompressedData = new TElPKCS7CompressedData();
			FCompressedData.FOwner = this;
			FTimestampedData = new TElPKCS7TimestampedData();
		}

		internal void FreeContents()
		{
			object tmp;
			// FreeAndNil clears only the local tmp, so each field is set to null by hand.
			// Otherwise it would go on referring to the freed object.
			tmp = FSignedData; SBUtils.__Global.FreeAndNil(ref tmp); FSignedData = null;
			tmp = FEnvelopedData; SBUtils.__Global.FreeAndNil(ref tmp); FEnvelopedData = null;
			tmp = FSignedAndEnvelopedData; SBUtils.__Global.FreeAndNil(ref tmp); FSignedAndEnvelopedData = null;
			tmp = FDigestedData; SBUtils.__Global.FreeAndNil(ref tmp); FDigestedData = null;
			tmp = FEncryptedData; SBUtils.__Global.FreeAndNil(ref tmp); FEncryptedData = null;
			tmp = FAuthenticatedData; SBUtils.__Global.FreeAndNil(ref tmp); FAuthenticatedData = null;
			tmp = FCompressedData; SBUtils.__Global.FreeAndNil(ref tmp); FCompressedData = null;
			tmp = FTimestampedData; SBUtils.__Global.FreeAndNil(ref tmp); FTimestampedData = null;
		}

		public override void Destroy()
		{
			FreeContents();
			SBUtils.__Global.ReleaseArray(ref FData);
			base.Destroy();
		}

		/// <summary>
		/// Empties every content object, as a new message.
		/// </summary>
		public void Reset()
		{
			// The content objects are replaced, not cleared. Any reference taken earlier from
			// SignedData, EnvelopedData and the others points to a freed object afterwards.
			FreeContents();
			CreateContents();
			FData = SBUtils.__Global.EmptyArray();
			FContentType = TSBPKCS7ContentType.ctData;
		}

		#region Loading

		/// <summary>
		/// Loads a DER or BER encoded ContentInfo; returns 0 or an SB_PKCS7_ERROR_* code.
		/// </summary>
		public int LoadFromBuffer(byte[] Buffer, int Size)
		{
			TElASN1ConstrainedTag Root = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				// Root is freed in the finally block on every path, including early returns.
				if (!Root.LoadFromBuffer(Buffer, 0, Size))
					return __Global.SB_PKCS7_ERROR_INVALID_ASN_DATA;
				return LoadFromTag(Root);
			}
			finally
			{
				object tmp = Root;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
		}

		public int LoadFromBuffer(byte[] Buffer)
		{
			// A null buffer is passed on with size 0.
			return LoadFromBuffer(Buffer, Buffer != null ? Buffer.Length : 0);
		}

		public int LoadFromStream(Stream Stream, long Count = 0)
		{
			// A Count of 0 means reading from the current position to the end, which needs a
			// stream with Length and Position.
			if (Count == 0)
				Count = Stream.Length - Stream.Position;
			byte[] Buf = new byte[Count];
			int Read = 0;
			while (Read < Count)
			{
				int n = Stream.Read(Buf, Read, (int)Count - Read);
				// A stream that ends early stops the loop, and only the bytes actually read are
				// parsed.
				if (n <= 0)
					break;
				Read += n;
			}
			return LoadFromBuffer(Buf, Read);
		}

		internal int LoadFromTag(TElASN1ConstrainedTag Root)
		{
			// Reset runs before any checks, so a failed load never leaves the previous message
			// behind. Fields read before the error stay filled in.
			Reset();
			// Only field 0 of the parsed root is used. Anything after it is ignored.
			if (Root.Count < 1 || !Root.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				return __Global.SB_PKCS7_ERROR_INVALID_CONTENT_INFO;
			TElASN1ConstrainedTag Info = (TElASN1ConstrainedTag)Root.GetField(0);
			if (Info.Count < 1 || !Info.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
				return __Global.SB_PKCS7_ERROR_INVALID_CONTENT_INFO;
			byte[] OID = ((TElASN1SimpleTag)Info.GetField(0)).Content;
			// The content field is optional in ContentInfo. Its absence gets its own error code.
			if (Info.Count < 2)
				return __Global.SB_PKCS7_ERROR_NO_DATA;
			if (!Info.GetField(1).CheckType(0xA0, true) || ((TElASN1ConstrainedTag)Info.GetField(1)).Count < 1)
				return __Global.SB_PKCS7_ERROR_INVALID_CONTENT_INFO;
			TElASN1CustomTag Content = ((TElASN1ConstrainedTag)Info.GetField(1)).GetField(0);
			try
			{
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_DATA))
				{
					// The data content may be a primitive or a constructed OCTET STRING.
					if (!Content.CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, Content.IsConstrained))
						return __Global.SB_PKCS7_ERROR_INVALID_DATA;
					FContentType = TSBPKCS7ContentType.ctData;
					FData = __Global.ReadOctets(Content);
					return 0;
				}
				// Every content type other than data must be a SEQUENCE.
				if (!Content.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return __Global.SB_PKCS7_ERROR_INVALID_CONTENT_INFO;
				TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Content;
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_SIGNED_DATA))
				{
					// The content type is set before parsing, so after an error ContentType still
					// names the type that failed.
					FContentType = TSBPKCS7ContentType.ctSignedData;
					return ProcessSignedData(Seq);
				}
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_ENVELOPED_DATA))
				{
					FContentType = TSBPKCS7ContentType.ctEnvelopedData;
					return ProcessEnvelopedData(Seq);
				}
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA))
				{
					FContentType = TSBPKCS7ContentType.ctSignedAndEnvelopedData;
					return ProcessSignedAndEnvelopedData(Seq);
				}
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_DIGESTED_DATA))
				{
					FContentType = TSBPKCS7ContentType.ctDigestedData;
					return ProcessDigestedData(Seq);
				}
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_ENCRYPTED_DATA))
				{
					FContentType = TSBPKCS7ContentType.ctEncryptedData;
					return ProcessEncryptedData(Seq);
				}
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_AUTHENTICATED_DATA))
				{
					FContentType = TSBPKCS7ContentType.ctAuthenticatedData;
					return ProcessAuthenticatedData(Seq);
				}
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_COMPRESSED_DATA))
				{
					FContentType = TSBPKCS7ContentType.ctCompressedData;
					return ProcessCompressedData(Seq);
				}
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_TIMESTAMPED_DATA))
				{
					FContentType = TSBPKCS7ContentType.ctTimestampedData;
					return ProcessTimestampedData(Seq);
				}
				return __Global.SB_PKCS7_ERROR_UNKNOWN_DATA_TYPE;
			}
			catch (EElPKCS7Error E)
			{
				// A zero error code is mapped to INVALID_ASN_DATA so a failed parse can never
				// return 0, which means success. Exception types not caught here reach the caller.
				return E.ErrorCode != 0 ? E.ErrorCode : __Global.SB_PKCS7_ERROR_INVALID_ASN_DATA;
			}
			catch (InvalidCastException)
			{
				// This is thrown when a tag is cast to the constrained or simple kind but the data
				// holds the other kind.
				return __Global.SB_PKCS7_ERROR_INVALID_ASN_DATA;
			}
			catch (ArgumentOutOfRangeException)
			{
				// This is thrown when a field index runs past Count. Many optional-field probes in
				// the Process* methods rely on it instead of checking bounds.
				return __Global.SB_PKCS7_ERROR_INVALID_ASN_DATA;
			}
		}

		/// <summary>
		/// This throws EElPKCS7Error carrying ErrorCode. LoadFromTag turns that back into a return
		/// value.
		/// </summary>
		internal static void Check(bool Condition, int ErrorCode)
		{
			if (!Condition)
				throw new EElPKCS7Error(ErrorCode, "Invalid PKCS#7 data");
		}

		/// <summary>
		/// EncapsulatedContentInfo: the content type and the content (absent for detached content).
		/// </summary>
		internal static void ReadEncapsulatedContent(TElASN1CustomTag Tag, int ErrorCode, out byte[] ContentType, out byte[] Content)
		{
			Check(Tag.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true), ErrorCode);
			TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag;
			Check(Seq.Count >= 1 && Seq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false), ErrorCode);
			ContentType = ((TElASN1SimpleTag)Seq.GetField(0)).Content;
			// Null means no [0] field, which is detached content. An empty array means [0] was
			// present with no chunks. Callers add a content part only for non-null.
			Content = null;
			if (Seq.Count > 1)
			{
				Check(Seq.GetField(1).CheckType(0xA0, true), ErrorCode);
				TElASN1ConstrainedTag Explicit = (TElASN1ConstrainedTag)Seq.GetField(1);
				Content = SBUtils.__Global.EmptyArray();
				// BER chunks are joined in order. Example: [0] holding OCTET STRINGs of 3 and 5
				// bytes gives 8 bytes of content.
				for (int i = 0; i <= Explicit.Count - 1; i++)
					Content = SBUtils.__Global.SBConcatArrays(Content, __Global.ReadOctets(Explicit.GetField(i)));
			}
		}

		internal static void ReadCertificates(TElASN1ConstrainedTag Tag, TElCustomCertStorage Storage)
		{
			for (int i = 0; i <= Tag.Count - 1; i++)
			{
				// only plain certificates (the other CertificateChoices are left out)
				if (!Tag.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					continue;
				TElX509Certificate Cert = new TElX509Certificate();
				byte[] Encoded = SBPKCS7Utils.__Global.EncodeTag(Tag.GetField(i));
				// Each certificate is encoded again on its own so it can be loaded from a buffer.
				Cert.LoadFromBuffer(Encoded, Encoded.Length);
				Storage.Add(Cert, false);
			}
		}

		internal static void ReadCRLs(TElASN1ConstrainedTag Tag, TElCustomCRLStorage Storage)
		{
			for (int i = 0; i <= Tag.Count - 1; i++)
			{
				// Entries that are not a SEQUENCE are skipped, including the [1] other-revocation
				// entries that SaveCRLs writes. Those never come back into Storage on load.
				if (!Tag.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					continue;
				TElCertificateRevocationList Crl = new TElCertificateRevocationList();
				Crl.LoadFromBuffer(SBPKCS7Utils.__Global.EncodeTag(Tag.GetField(i)));
				Storage.Add(Crl);
			}
		}

		internal static void ReadEncryptedContentInfo(TElASN1CustomTag Tag, TElPKCS7EncryptedContent Content, int ErrorCode)
		{
			byte[] OID, Params;
			Check(Tag.CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true), ErrorCode);
			TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)Tag;
			Check(Seq.Count >= 2 && Seq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false), ErrorCode);
			Content.ContentType = ((TElASN1SimpleTag)Seq.GetField(0)).Content;
			Check(__Global.ReadAlgorithm(Seq.GetField(1), out OID, out Params), ErrorCode);
			Content.ContentEncryptionAlgorithm = OID;
			Content.ContentEncryptionAlgorithmParams = Params;
			Content.ClearContentParts();
			if (Seq.Count > 2)
			{
				TElASN1CustomTag Enc = Seq.GetField(2);
				// encryptedContent must be context class with tag number 0. Both primitive 0x80
				// and constructed 0xA0 are accepted, and the form found is recorded so that saving
				// writes it back the same way.
				Check((Enc.TagId & 0x1F) == 0 && (Enc.TagId & 0xC0) == 0x80, ErrorCode);
				Content.UseImplicitContentEncoding = !Enc.IsConstrained;
				Content.EncryptedContent = __Global.ReadOctets(Enc);
			}
		}

		internal static void ReadRecipients(TElASN1CustomTag Tag, System.Collections.ArrayList List, int ErrorCode)
		{
			byte[] OID, Params;
			Check(Tag.CheckType(0x31, true), ErrorCode);
			TElASN1ConstrainedTag Set = (TElASN1ConstrainedTag)Tag;
			for (int i = 0; i <= Set.Count - 1; i++)
			{
				// key transport recipients (KeyTransRecipientInfo); the other kinds are tagged and left out
				if (!Set.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					continue;
				TElASN1ConstrainedTag Ri = (TElASN1ConstrainedTag)Set.GetField(i);
				// A key-transport recipient has exactly four fields: version, rid,
				// keyEncryptionAlgorithm and encryptedKey.
				Check(Ri.Count == 4, ErrorCode);
				TElPKCS7Recipient Recipient = new TElPKCS7Recipient();
				// The recipient is added to the list before its fields are read, so a failure
				// leaves a partly filled entry in the list.
				List.Add(Recipient);
				Recipient.FVersion = __Global.ReadInteger(Ri.GetField(0));
				Check(Recipient.FIssuer.LoadFromTag(Ri.GetField(1)), ErrorCode);
				Check(__Global.ReadAlgorithm(Ri.GetField(2), out OID, out Params), ErrorCode);
				Recipient.KeyEncryptionAlgorithm = OID;
				Recipient.KeyEncryptionAlgorithmParams = Params;
				Check(Ri.GetField(3).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false), ErrorCode);
				Recipient.EncryptedKey = ((TElASN1SimpleTag)Ri.GetField(3)).Content;
			}
		}

		internal static void ReadSigners(TElASN1CustomTag Tag, System.Collections.ArrayList List, int ErrorCode)
		{
			Check(Tag.CheckType(0x31, true), ErrorCode);
			TElASN1ConstrainedTag Set = (TElASN1ConstrainedTag)Tag;
			for (int i = 0; i <= Set.Count - 1; i++)
			{
				// Unlike certificates and recipients, a signer entry that is not a SEQUENCE fails
				// the whole load.
				Check(Set.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true), ErrorCode);
				TElPKCS7Signer Signer = new TElPKCS7Signer();
				// As with recipients, the signer is already in the list if ProcessSignerInfo
				// fails.
				List.Add(Signer);
				__Global.ProcessSignerInfo((TElASN1ConstrainedTag)Set.GetField(i), Signer);
			}
		}

		internal int ProcessSignedData(TElASN1ConstrainedTag Seq)
		{
			const int E = __Global.SB_PKCS7_ERROR_INVALID_SIGNED_DATA;
			byte[] CT, Content;
			Check(Seq.Count >= 4, E);
			FSignedData.FVersion = __Global.ReadInteger(Seq.GetField(0));
			// The digestAlgorithms set is checked only for its type and never read. On save it is
			// rebuilt from the signers' digest algorithms.
			Check(Seq.GetField(1).CheckType(0x31, true), E);
			ReadEncapsulatedContent(Seq.GetField(2), E, out CT, out Content);
			FSignedData.FContentType = CT;
			FSignedData.ClearContentParts();
			if (Content != null)
				FSignedData.AddContentPart(Content);
			int i = 3;
			// Fields from index 3 up to the one before last are the optional [0] certificates and
			// [1] CRLs, in any order. Other tags are skipped. The last field is always taken as
			// signerInfos.
			while (i < Seq.Count - 1)
			{
				TElASN1CustomTag Field = Seq.GetField(i);
				if (Field.CheckType(0xA0, true))
				{
					ReadCertificates((TElASN1ConstrainedTag)Field, FSignedData.FCertStorage);
					// The certificate set is kept exactly as it was encoded, alongside the parsed
					// storage.
					FSignedData.FEncodedCertificates = SBPKCS7Utils.__Global.EncodeTag(Field);
				}
				else if (Field.CheckType(0xA1, true))
				{
					ReadCRLs((TElASN1ConstrainedTag)Field, FSignedData.FCRLStorage);
					FSignedData.FEncodedCRLs = SBPKCS7Utils.__Global.EncodeTag(Field);
				}
				i++;
			}
			ReadSigners(Seq.GetField(Seq.Count - 1), FSignedData.FSignerList, E);
			return 0;
		}

		internal int ProcessEnvelopedData(TElASN1ConstrainedTag Seq)
		{
			const int E = __Global.SB_PKCS7_ERROR_INVALID_ENVELOPED_DATA;
			Check(Seq.Count >= 3, E);
			int i = 0;
			FEnvelopedData.FVersion = __Global.ReadInteger(Seq.GetField(i++));
			// Version 0 marks the PKCS#7 layout; any other version marks the CMS layout.
			FEnvelopedData.FCMSFormat = FEnvelopedData.FVersion != 0;
			// The optional originatorInfo [0] moves the index on only when it is present.
			if (Seq.GetField(i).CheckType(0xA0, true))
			{
				ReadOriginatorInfo((TElASN1ConstrainedTag)Seq.GetField(i++), FEnvelopedData.FOriginatorCertificates, FEnvelopedData.FOriginatorCRLs);
			}
			// recipientInfos and encryptedContentInfo must both follow.
			Check(i + 1 < Seq.Count, E);
			ReadRecipients(Seq.GetField(i++), FEnvelopedData.FRecipientList, E);
			ReadEncryptedContentInfo(Seq.GetField(i++), FEnvelopedData.FEncryptedContent, E);
			FEnvelopedData.FContentEncryptionAlgorithm = SBConstants.__Global.GetAlgorithmByOID(FEnvelopedData.FEncryptedContent.ContentEncryptionAlgorithm);
			// The optional unprotectedAttrs [1] field comes last.
			if (i < Seq.Count && Seq.GetField(i).CheckType(0xA1, true))
				FEnvelopedData.FUnprotectedAttributes.LoadFromTag((TElASN1ConstrainedTag)Seq.GetField(i));
			return 0;
		}

		internal static void ReadOriginatorInfo(TElASN1ConstrainedTag Tag, TElCustomCertStorage Certs, TElCustomCRLStorage CRLs)
		{
			for (int j = 0; j <= Tag.Count - 1; j++)
			{
				if (Tag.GetField(j).CheckType(0xA0, true))
					ReadCertificates((TElASN1ConstrainedTag)Tag.GetField(j), Certs);
				else if (Tag.GetField(j).CheckType(0xA1, true) && CRLs != null)
					ReadCRLs((TElASN1ConstrainedTag)Tag.GetField(j), CRLs);
			}
		}

		internal int ProcessSignedAndEnvelopedData(TElASN1ConstrainedTag Seq)
		{
			// This content type reports its errors with the SignedData error code. Its minimum
			// fields are version, recipientInfos, digestAlgorithms, encryptedContentInfo and
			// signerInfos.
			const int E = __Global.SB_PKCS7_ERROR_INVALID_SIGNED_DATA;
			Check(Seq.Count >= 5, E);
			FSignedAndEnvelopedData.FVersion = __Global.ReadInteger(Seq.GetField(0));
			ReadRecipients(Seq.GetField(1), FSignedAndEnvelopedData.FRecipientList, E);
			Check(Seq.GetField(2).CheckType(0x31, true), E);
			ReadEncryptedContentInfo(Seq.GetField(3), FSignedAndEnvelopedData.FEncryptedContent, E);
			for (int i = 4; i < Seq.Count - 1; i++)
			{
				TElASN1CustomTag Field = Seq.GetField(i);
				if (Field.CheckType(0xA0, true))
				{
					ReadCertificates((TElASN1ConstrainedTag)Field, FSignedAndEnvelopedData.FCertStorage);
					FSignedAndEnvelopedData.FEncodedCertificates = SBPKCS7Utils.__Global.EncodeTag(Field);
				}
				else if (Field.CheckType(0xA1, true))
				{
					ReadCRLs((TElASN1ConstrainedTag)Field, FSignedAndEnvelopedData.FCRLStorage);
					FSignedAndEnvelopedData.FEncodedCRLs = SBPKCS7Utils.__Global.EncodeTag(Field);
				}
			}
			ReadSigners(Seq.GetField(Seq.Count - 1), FSignedAndEnvelopedData.FSignerList, E);
			return 0;
		}

		internal int ProcessDigestedData(TElASN1ConstrainedTag Seq)
		{
			const int E = __Global.SB_PKCS7_ERROR_INVALID_DIGESTED_DATA;
			byte[] OID, Params, CT, Content;
			// DigestedData takes exactly four fields: version, digestAlgorithm, encapContentInfo
			// and digest.
			Check(Seq.Count == 4, E);
			FDigestedData.FVersion = __Global.ReadInteger(Seq.GetField(0));
			Check(__Global.ReadAlgorithm(Seq.GetField(1), out OID, out Params), E);
			FDigestedData.DigestAlgorithm = OID;
			FDigestedData.DigestAlgorithmParams = Params;
			ReadEncapsulatedContent(Seq.GetField(2), E, out CT, out Content);
			// The inner content type is dropped here, so saving always writes it as data. Absent
			// content is stored as empty.
			FDigestedData.Content = Content != null ? Content : SBUtils.__Global.EmptyArray();
			Check(Seq.GetField(3).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false), E);
			FDigestedData.Digest = ((TElASN1SimpleTag)Seq.GetField(3)).Content;
			return 0;
		}

		internal int ProcessEncryptedData(TElASN1ConstrainedTag Seq)
		{
			const int E = __Global.SB_PKCS7_ERROR_INVALID_ENCRYPTED_DATA;
			// Only version and encryptedContentInfo are read. Any later field is ignored.
			Check(Seq.Count >= 2, E);
			FEncryptedData.FVersion = __Global.ReadInteger(Seq.GetField(0));
			ReadEncryptedContentInfo(Seq.GetField(1), FEncryptedData.FEncryptedContent, E);
			return 0;
		}

		internal int ProcessAuthenticatedData(TElASN1ConstrainedTag Seq)
		{
			const int E = __Global.SB_PKCS7_ERROR_INVALID_AUTHENTICATED_DATA;
			byte[] OID, Params, CT, Content;
			// The minimum is five fields: version, recipientInfos, macAlgorithm, encapContentInfo
			// and mac. The optional [0], [1] and [2] fields move i on past these.
			Check(Seq.Count >= 5, E);
			int i = 0;
			FAuthenticatedData.FVersion = __Global.ReadInteger(Seq.GetField(i++));
			if (Seq.GetField(i).CheckType(0xA0, true))
				ReadOriginatorInfo((TElASN1ConstrainedTag)Seq.GetField(i++), FAuthenticatedData.FOriginatorCerts, null);
			ReadRecipients(Seq.GetField(i++), FAuthenticatedData.FRecipientList, E);
			Check(__Global.ReadAlgorithm(Seq.GetField(i++), out OID, out Params), E);
			FAuthenticatedData.SetMacAlgorithm(OID);
			FAuthenticatedData.SetMacAlgorithmParams(Params);
			// The optional digestAlgorithm field is [1].
			if (Seq.GetField(i).CheckType(0xA1, true))
			{
				Check(__Global.ReadAlgorithm(Seq.GetField(i++), out OID, out Params), E);
				FAuthenticatedData.SetDigestAlgorithm(OID);
				FAuthenticatedData.SetDigestAlgorithmParams(Params);
			}
			ReadEncapsulatedContent(Seq.GetField(i++), E, out CT, out Content);
			FAuthenticatedData.SetContentType(CT);
			FAuthenticatedData.ClearContentParts();
			if (Content != null)
				FAuthenticatedData.AddContentPart(Content);
			Check(i < Seq.Count, E);
			// The optional authAttrs field is [2] IMPLICIT, which holds a SET of attributes.
			if (Seq.GetField(i).CheckType(0xA2, true))
			{
				FAuthenticatedData.FAuthenticatedAttributes.LoadFromTag((TElASN1ConstrainedTag)Seq.GetField(i));
				// what was MACed is the same set under the SET tag (RFC 5652, 9.2)
				FAuthenticatedData.FAuthenticatedAttributesPlain = SBPKCS7Utils.__Global.EncodeTag(Seq.GetField(i));
				// Only the single tag byte changes, from [2] to SET; the length and content bytes
				// stay as they are. Example: A2 0C ... becomes 31 0C ..., which is the encoding
				// the MAC covers.
				FAuthenticatedData.FAuthenticatedAttributesPlain[0] = 0x31;
				i++;
			}
			Check(i < Seq.Count && Seq.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false), E);
			FAuthenticatedData.SetMac(((TElASN1SimpleTag)Seq.GetField(i++)).Content);
			// The optional unauthAttrs field is [3].
			if (i < Seq.Count && Seq.GetField(i).CheckType(0xA3, true))
				FAuthenticatedData.FUnauthenticatedAttributes.LoadFromTag((TElASN1ConstrainedTag)Seq.GetField(i));
			return 0;
		}

		internal int ProcessCompressedData(TElASN1ConstrainedTag Seq)
		{
			const int E = __Global.SB_PKCS7_ERROR_INVALID_COMPRESSED_DATA;
			byte[] OID, Params, CT, Content;
			// CompressedData takes exactly three fields, and only the zlib algorithm is accepted.
			// Any other algorithm fails with INVALID_COMPRESSED_DATA.
			Check(Seq.Count == 3, E);
			FCompressedData.FVersion = __Global.ReadInteger(Seq.GetField(0));
			Check(__Global.ReadAlgorithm(Seq.GetField(1), out OID, out Params), E);
			Check(SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS7_COMPRESSION_ZLIB), E);
			ReadEncapsulatedContent(Seq.GetField(2), E, out CT, out Content);
			FCompressedData.SetContentType(CT);
			FCompressedData.ClearContentParts();
			if (Content != null)
				FCompressedData.AddContentPart(Content);
			return 0;
		}

		internal int ProcessTimestampedData(TElASN1ConstrainedTag Seq)
		{
			const int E = __Global.SB_PKCS7_ERROR_INVALID_TIMESTAMPED_DATA;
			Check(Seq.Count >= 2, E);
			int i = 0;
			// The version must be 1. After it come an optional dataUri, optional metaData,
			// optional content, and then the temporalEvidence field, which is required.
			Check(__Global.ReadInteger(Seq.GetField(i++)) == 1, E);
			if (Seq.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_IA5STRING, false))
				FTimestampedData.SetDataURI(((TElASN1SimpleTag)Seq.GetField(i++)).Content);
			if (Seq.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
			{
				TElASN1ConstrainedTag Meta = (TElASN1ConstrainedTag)Seq.GetField(i++);
				// metaData starts with the hashProtected BOOLEAN. fileName (UTF8String, 0x0C) and
				// mediaType (IA5String) are optional and may appear in either order.
				Check(Meta.Count >= 1 && Meta.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_BOOLEAN, false), E);
				FTimestampedData.FMetaDataAvailable = true;
				FTimestampedData.FHashProtected = SBASN1Tree.__Global.ASN1ReadBoolean((TElASN1SimpleTag)Meta.GetField(0));
				for (int j = 1; j <= Meta.Count - 1; j++)
				{
					if (Meta.GetField(j).CheckType(0x0C, false))
						FTimestampedData.SetFileName(((TElASN1SimpleTag)Meta.GetField(j)).Content);
					else if (Meta.GetField(j).CheckType(SBASN1.__Global.SB_ASN1_IA5STRING, false))
						FTimestampedData.SetMediaType(((TElASN1SimpleTag)Meta.GetField(j)).Content);
				}
			}
			Check(i < Seq.Count, E);
			// An OCTET STRING is taken as content only when it is not the last field, because the
			// last field must be the evidence.
			if (Seq.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, Seq.GetField(i).IsConstrained) && i < Seq.Count - 1)
				FTimestampedData.AddContentPart(__Global.ReadOctets(Seq.GetField(i++)));
			// temporalEvidence: tstEvidence [0], a sequence of TimeStampAndCRL
			Check(Seq.GetField(i).CheckType(0xA0, true), E);
			TElASN1ConstrainedTag Evidence = (TElASN1ConstrainedTag)Seq.GetField(i);
			for (int j = 0; j <= Evidence.Count - 1; j++)
			{
				Check(Evidence.GetField(j).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true), E);
				TElASN1ConstrainedTag Ts = (TElASN1ConstrainedTag)Evidence.GetField(j);
				Check(Ts.Count >= 1, E);
				TElPKCS7TimestampAndCRL Item = FTimestampedData[FTimestampedData.AddTimestamp()];
				Item.SetEncodedTimestamp(SBPKCS7Utils.__Global.EncodeTag(Ts.GetField(0)));
				if (Ts.Count > 1)
					Item.SetEncodedCRL(SBPKCS7Utils.__Global.EncodeTag(Ts.GetField(1)));
				// The whole TimeStampAndCRL encoding is kept alongside its parts.
				Item.SetEncodedValue(SBPKCS7Utils.__Global.EncodeTag(Ts));
			}
			return 0;
		}

		#endregion

		#region Saving

		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			// The whole message is encoded again on every call, including a call that only asks
			// for the size.
			byte[] Encoded = Save();
			// If Size is too small, Size is set to the length needed, false is returned and Buffer
			// is left untouched. Example: Size 100 with a 150-byte encoding gives Size 150 and
			// false.
			if (Size < Encoded.Length)
			{
				Size = Encoded.Length;
				return false;
			}
			// Buffer is grown when it is shorter than the encoding, even if the Size passed in was
			// large enough.
			if (Buffer == null || Buffer.Length < Encoded.Length)
				SBUtils.__Global.SetLength(ref Buffer, Encoded.Length);
			SBUtils.__Global.SBMove(Encoded, 0, Buffer, 0, Encoded.Length);
			Size = Encoded.Length;
			return true;
		}

		public void SaveToStream(Stream Stream)
		{
			TElASN1ConstrainedTag Info = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				SaveContentInfo(Info);
				Info.SaveToStream(Stream);
			}
			finally
			{
				object tmp = Info;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
		}

		internal byte[] Save()
		{
			TElASN1ConstrainedTag Info = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				SaveContentInfo(Info);
				return SBPKCS7Utils.__Global.EncodeTag(Info);
			}
			finally
			{
				object tmp = Info;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
		}

		/// <summary>
		/// Writes ContentInfo { contentType, [0] EXPLICIT content } for the current content type.
		/// </summary>
		internal void SaveContentInfo(TElASN1ConstrainedTag Info)
		{
			Info.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			Info.UndefSize = FUseUndefSize;
			// Each Save* method builds its structure as the first child of this scratch tag. Only
			// field 0 is encoded and copied under [0], and the wrapper itself is never written.
			TElASN1ConstrainedTag Wrapper = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				byte[] OID;
				switch (FContentType)
				{
					case TSBPKCS7ContentType.ctData:
						OID = __Global.SB_OID_PKCS7_DATA;
						__Global.AddSimple(Wrapper, SBASN1.__Global.SB_ASN1_OCTETSTRING, FData);
						break;
					case TSBPKCS7ContentType.ctSignedData:
						OID = __Global.SB_OID_PKCS7_SIGNED_DATA;
						SaveSignedData(Wrapper);
						break;
					case TSBPKCS7ContentType.ctEnvelopedData:
						OID = __Global.SB_OID_PKCS7_ENVELOPED_DATA;
						SaveEnvelopedData(Wrapper);
						break;
					case TSBPKCS7ContentType.ctSignedAndEnvelopedData:
						OID = __Global.SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
						SaveSignedAndEnvelopedData(Wrapper);
						break;
					case TSBPKCS7ContentType.ctDigestedData:
						OID = __Global.SB_OID_PKCS7_DIGESTED_DATA;
						SaveDigestedData(Wrapper);
						break;
					case TSBPKCS7ContentType.ctEncryptedData:
						OID = __Global.SB_OID_PKCS7_ENCRYPTED_DATA;
						SaveEncryptedData(Wrapper);
						break;
					case TSBPKCS7ContentType.ctAuthenticatedData:
						OID = __Global.SB_OID_PKCS7_AUTHENTICATED_DATA;
						SaveAuthenticatedData(Wrapper);
						break;
					case TSBPKCS7ContentType.ctCompressedData:
						OID = __Global.SB_OID_PKCS7_COMPRESSED_DATA;
						SaveCompressedData(Wrapper);
						break;
					// This branch covers ctTimestampedData and any other value of the enum.
					default:
						OID = __Global.SB_OID_PKCS7_TIMESTAMPED_DATA;
						SaveTimestampedData(Wrapper);
						break;
				}
				__Global.AddSimple(Info, SBASN1.__Global.SB_ASN1_OBJECT, OID);
				TElASN1ConstrainedTag Explicit = __Global.AddConstrained(Info, 0xA0);
				Explicit.UndefSize = FUseUndefSize;
				__Global.AddEncoded(Explicit, SBPKCS7Utils.__Global.EncodeTag(Wrapper.GetField(0)));
			}
			finally
			{
				object tmp = Wrapper;
				SBUtils.__Global.FreeAndNil(ref tmp);
			}
		}

		/// <summary>
		/// EncapsulatedContentInfo with the content as an OCTET STRING under [0] (left out when empty).
		/// </summary>
		internal void SaveEncapsulatedContent(TElASN1ConstrainedTag Parent, byte[] ContentType, byte[] Content)
		{
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Parent, SBASN1.__Global.SB_ASN1_SEQUENCE);
			// A missing or empty content type is written as the data OID.
			__Global.AddSimple(Seq, SBASN1.__Global.SB_ASN1_OBJECT, (ContentType != null && ContentType.Length > 0) ? ContentType : (byte[])__Global.SB_OID_PKCS7_DATA);
			// Empty content is left out entirely, so it reloads as detached content with no
			// content part.
			if (Content != null && Content.Length > 0)
			{
				// In implicit mode the raw bytes go under a primitive [0]. Otherwise they go in an
				// OCTET STRING inside [0] EXPLICIT.
				if (FUseImplicitContent)
					__Global.AddSimple(Seq, 0x80, Content);
				else
					__Global.AddSimple(__Global.AddConstrained(Seq, 0xA0), SBASN1.__Global.SB_ASN1_OCTETSTRING, Content);
			}
		}

		internal void SaveCertificates(TElCustomCertStorage Storage, TElASN1ConstrainedTag Tag)
		{
			// This overwrites the caller's tag with SET. Callers that need a different tag set it
			// again afterwards.
			Tag.TagId = 0x31;
			for (int i = 0; i <= Storage.Count - 1; i++)
				__Global.AddEncoded(Tag, Storage[i].CertificateBinary);
		}

		/// <summary>
		/// The CRLs of Storage as a set (the caller puts its own tag on it), then each loaded OCSP
		/// response as an other revocation info [1] of format id-ri-ocsp-response (RFC 5940).
		/// </summary>
		internal void SaveCRLs(TElCustomCRLStorage Storage, TElOCSPResponseStorage OCSPStorage, TElASN1ConstrainedTag Tag)
		{
			byte[] Buf;
			Tag.TagId = 0x31;
			for (int i = 0; i <= Storage.Count - 1; i++)
			{
				Storage[i].SaveToBuffer(out Buf);
				__Global.AddEncoded(Tag, Buf);
			}
			for (int i = 0; OCSPStorage != null && i <= OCSPStorage.Count - 1; i++)
			{
				// Responses holding no data are skipped.
				if (OCSPStorage[i].FData.Length == 0)
					continue;
				TElASN1ConstrainedTag Other = __Global.AddConstrained(Tag, 0xA1);
				__Global.AddSimple(Other, SBASN1.__Global.SB_ASN1_OBJECT, new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x10, 0x02 });
				__Global.AddEncoded(Other, OCSPStorage[i].FData);
			}
		}

		internal static void SaveDigestAlgorithms(TElASN1ConstrainedTag Parent, System.Collections.ArrayList Signers)
		{
			TElASN1ConstrainedTag Set = __Global.AddConstrained(Parent, 0x31);
			// Duplicate digest OIDs are removed, keeping first-seen order and the parameters of
			// the first signer with that OID. Example: signers using A, B and A give the set A, B.
			System.Collections.Generic.List<byte[]> Seen = new System.Collections.Generic.List<byte[]>();
			foreach (TElPKCS7Signer Signer in Signers)
			{
				if (Seen.Exists(o => SBUtils.__Global.CompareContent(o, Signer.FDigestAlgorithm)))
					continue;
				Seen.Add(Signer.FDigestAlgorithm);
				__Global.AddAlgorithm(Set, Signer.FDigestAlgorithm, Signer.FDigestAlgorithmParams);
			}
		}

		internal static void SaveSigners(TElASN1ConstrainedTag Parent, System.Collections.ArrayList Signers)
		{
			TElASN1ConstrainedTag Set = __Global.AddConstrained(Parent, 0x31);
			foreach (TElPKCS7Signer Signer in Signers)
				__Global.SaveSignerInfo(__Global.AddConstrained(Set, SBASN1.__Global.SB_ASN1_SEQUENCE), Signer);
		}

		internal static void SaveRecipients(TElASN1ConstrainedTag Parent, System.Collections.ArrayList Recipients)
		{
			TElASN1ConstrainedTag Set = __Global.AddConstrained(Parent, 0x31);
			foreach (TElPKCS7Recipient Recipient in Recipients)
			{
				TElASN1ConstrainedTag Ri = __Global.AddConstrained(Set, SBASN1.__Global.SB_ASN1_SEQUENCE);
				__Global.AddInteger(Ri, Recipient.FVersion);
				Recipient.FIssuer.SaveToTag(Ri);
				__Global.AddAlgorithm(Ri, Recipient.FKeyEncryptionAlgorithm, Recipient.FKeyEncryptionAlgorithmParams);
				__Global.AddSimple(Ri, SBASN1.__Global.SB_ASN1_OCTETSTRING, Recipient.FEncryptedKey);
			}
		}

		internal void SaveEncryptedContentInfo(TElASN1ConstrainedTag Parent, TElPKCS7EncryptedContent Content)
		{
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Parent, SBASN1.__Global.SB_ASN1_SEQUENCE);
			Seq.UndefSize = FUseUndefSize;
			__Global.AddSimple(Seq, SBASN1.__Global.SB_ASN1_OBJECT, (Content.ContentType != null && Content.ContentType.Length > 0) ? Content.ContentType : (byte[])__Global.SB_OID_PKCS7_DATA);
			__Global.AddAlgorithm(Seq, Content.ContentEncryptionAlgorithm, Content.ContentEncryptionAlgorithmParams);
			byte[] Encrypted = Content.EncryptedContent;
			if (Encrypted != null && Encrypted.Length > 0)
			{
				if (Content.UseImplicitContentEncoding)
					__Global.AddSimple(Seq, 0x80, Encrypted);
				else
				{
					TElASN1ConstrainedTag Chunks = __Global.AddConstrained(Seq, 0xA0);
					Chunks.UndefSize = FUseUndefSize;
					__Global.AddSimple(Chunks, SBASN1.__Global.SB_ASN1_OCTETSTRING, Encrypted);
				}
			}
		}

		internal void SaveOriginatorInfo(TElASN1ConstrainedTag Parent, TElCustomCertStorage Certs, TElCustomCRLStorage CRLs)
		{
			// originatorInfo is left out entirely when there are neither certificates nor CRLs.
			if ((Certs == null || Certs.Count == 0) && (CRLs == null || CRLs.Count == 0))
				return;
			TElASN1ConstrainedTag Info = __Global.AddConstrained(Parent, 0xA0);
			if (Certs != null && Certs.Count > 0)
			{
				TElASN1ConstrainedTag T = __Global.AddConstrained(Info, 0xA0);
				SaveCertificates(Certs, T);
				// This has to come after SaveCertificates, because that method sets the tag to
				// SET.
				T.TagId = 0xA0;
			}
			if (CRLs != null && CRLs.Count > 0)
			{
				TElASN1ConstrainedTag T = __Global.AddConstrained(Info, 0xA1);
				SaveCRLs(CRLs, null, T);
				// This has to come after SaveCRLs for the same reason.
				T.TagId = 0xA1;
			}
		}

		internal void SaveSignedData(TElASN1ConstrainedTag Tag)
		{
			TElPKCS7SignedData D = FSignedData;
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Tag, SBASN1.__Global.SB_ASN1_SEQUENCE);
			Seq.UndefSize = FUseUndefSize;
			__Global.AddInteger(Seq, D.FVersion);
			SaveDigestAlgorithms(Seq, D.FSignerList);
			SaveEncapsulatedContent(Seq, D.FContentType, D.Content);
			// The encoded certificate and CRL sets are filled in before they are read below.
			D.SerializeCertsAndCRLs();
			if (D.FEncodedCertificates != null && D.FEncodedCertificates.Length > 0)
				__Global.AddEncoded(Seq, D.FEncodedCertificates);
			if (D.FEncodedCRLs != null && D.FEncodedCRLs.Length > 0)
				__Global.AddEncoded(Seq, D.FEncodedCRLs);
			SaveSigners(Seq, D.FSignerList);
		}

		internal void SaveEnvelopedData(TElASN1ConstrainedTag Tag)
		{
			TElPKCS7EnvelopedData D = FEnvelopedData;
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Tag, SBASN1.__Global.SB_ASN1_SEQUENCE);
			Seq.UndefSize = FUseUndefSize;
			__Global.AddInteger(Seq, D.FVersion);
			SaveOriginatorInfo(Seq, D.FOriginatorCertificates, D.FOriginatorCRLs);
			SaveRecipients(Seq, D.FRecipientList);
			SaveEncryptedContentInfo(Seq, D.FEncryptedContent);
			if (D.FUnprotectedAttributes.Count > 0)
				SBPKCS7Utils.__Global.SaveAttributes(__Global.AddConstrained(Seq, 0xA1), D.FUnprotectedAttributes, 0xA1);
		}

		internal void SaveSignedAndEnvelopedData(TElASN1ConstrainedTag Tag)
		{
			TElPKCS7SignedAndEnvelopedData D = FSignedAndEnvelopedData;
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Tag, SBASN1.__Global.SB_ASN1_SEQUENCE);
			__Global.AddInteger(Seq, D.FVersion);
			SaveRecipients(Seq, D.FRecipientList);
			SaveDigestAlgorithms(Seq, D.FSignerList);
			SaveEncryptedContentInfo(Seq, D.FEncryptedContent);
			D.SerializeCertsAndCRLs();
			if (D.FEncodedCertificates != null && D.FEncodedCertificates.Length > 0)
				__Global.AddEncoded(Seq, D.FEncodedCertificates);
			if (D.FEncodedCRLs != null && D.FEncodedCRLs.Length > 0)
				__Global.AddEncoded(Seq, D.FEncodedCRLs);
			SaveSigners(Seq, D.FSignerList);
		}

		internal void SaveDigestedData(TElASN1ConstrainedTag Tag)
		{
			TElPKCS7DigestedData D = FDigestedData;
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Tag, SBASN1.__Global.SB_ASN1_SEQUENCE);
			__Global.AddInteger(Seq, D.FVersion);
			__Global.AddAlgorithm(Seq, D.FDigestAlgorithm, D.FDigestAlgorithmParams);
			// A null content type makes SaveEncapsulatedContent write the data OID.
			SaveEncapsulatedContent(Seq, null, D.FContent);
			__Global.AddSimple(Seq, SBASN1.__Global.SB_ASN1_OCTETSTRING, D.FDigest);
		}

		internal void SaveEncryptedData(TElASN1ConstrainedTag Tag)
		{
			TElPKCS7EncryptedData D = FEncryptedData;
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Tag, SBASN1.__Global.SB_ASN1_SEQUENCE);
			Seq.UndefSize = FUseUndefSize;
			__Global.AddInteger(Seq, D.FVersion);
			SaveEncryptedContentInfo(Seq, D.FEncryptedContent);
		}

		internal void SaveAuthenticatedData(TElASN1ConstrainedTag Tag)
		{
			TElPKCS7AuthenticatedData D = FAuthenticatedData;
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Tag, SBASN1.__Global.SB_ASN1_SEQUENCE);
			__Global.AddInteger(Seq, D.FVersion);
			SaveOriginatorInfo(Seq, D.FOriginatorCerts, null);
			SaveRecipients(Seq, D.FRecipientList);
			__Global.AddAlgorithm(Seq, D.FMacAlgorithm, D.FMacAlgorithmParams);
			if (D.FDigestAlgorithm != null && D.FDigestAlgorithm.Length > 0)
				__Global.AddAlgorithm(Seq, D.FDigestAlgorithm, D.FDigestAlgorithmParams, 0xA1);
			SaveEncapsulatedContent(Seq, D.FContentType, D.Content);
			if (D.FAuthenticatedAttributes.Count > 0)
			{
				byte[] Plain = D.AuthenticatedAttributesPlain;
				// This turns the SET encoding back into the [2] IMPLICIT tag. It works only
				// because both tags take one byte, so the length field that follows stays valid.
				Plain[0] = 0xA2;
				__Global.AddEncoded(Seq, Plain);
			}
			__Global.AddSimple(Seq, SBASN1.__Global.SB_ASN1_OCTETSTRING, D.FMac);
			if (D.FUnauthenticatedAttributes.Count > 0)
				SBPKCS7Utils.__Global.SaveAttributes(__Global.AddConstrained(Seq, 0xA3), D.FUnauthenticatedAttributes, 0xA3);
		}

		internal void SaveCompressedData(TElASN1ConstrainedTag Tag)
		{
			TElPKCS7CompressedData D = FCompressedData;
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Tag, SBASN1.__Global.SB_ASN1_SEQUENCE);
			__Global.AddInteger(Seq, D.FVersion);
			// The algorithm is always zlib, with no parameters.
			__Global.AddAlgorithm(Seq, __Global.SB_OID_PKCS7_COMPRESSION_ZLIB, null);
			SaveEncapsulatedContent(Seq, D.FContentType, D.CompressedContent);
		}

		internal void SaveTimestampedData(TElASN1ConstrainedTag Tag)
		{
			TElPKCS7TimestampedData D = FTimestampedData;
			TElASN1ConstrainedTag Seq = __Global.AddConstrained(Tag, SBASN1.__Global.SB_ASN1_SEQUENCE);
			// The version is always written as 1.
			__Global.AddInteger(Seq, 1);
			if (D.DataURI != null && D.DataURI.Length > 0)
				__Global.AddSimple(Seq, SBASN1.__Global.SB_ASN1_IA5STRING, D.DataURI);
			if (D.MetaDataAvailable)
				__Global.AddEncoded(Seq, D.WriteMetadata());
			byte[] Content = D.Content;
			if (Content != null && Content.Length > 0)
				__Global.AddSimple(Seq, SBASN1.__Global.SB_ASN1_OCTETSTRING, Content);
			// The evidence [0] field is written even when there are no timestamps.
			TElASN1ConstrainedTag Evidence = __Global.AddConstrained(Seq, 0xA0);
			for (int i = 0; i <= D.TimestampCount - 1; i++)
				__Global.AddEncoded(Evidence, D.WriteTimestampAndCRL(D[i]));
		}

		#endregion

		public TSBPKCS7ContentType ContentType
		{
			get { return FContentType; }
			// Changing the type only selects which content object is saved. Nothing is reset.
			set { FContentType = value; }
		}

		public byte[] Data
		{
			get { return FData; }
			// The setter stores a copy of the value; the getter returns the stored array itself.
			set { FData = SBUtils.__Global.CloneArray(value); }
		}

		public TElPKCS7SignedData SignedData { get { return FSignedData; } }
		public TElPKCS7EnvelopedData EnvelopedData { get { return FEnvelopedData; } }
		public TElPKCS7SignedAndEnvelopedData SignedAndEnvelopedData { get { return FSignedAndEnvelopedData; } }
		public TElPKCS7DigestedData DigestedData { get { return FDigestedData; } }
		public TElPKCS7EncryptedData EncryptedData { get { return FEncryptedData; } }
		public TElPKCS7AuthenticatedData AuthenticatedData { get { return FAuthenticatedData; } }
		public TElPKCS7CompressedData CompressedData { get { return FCompressedData; } }
		public TElPKCS7TimestampedData TimestampedData { get { return FTimestampedData; } }

		public bool UseUndefSize
		{
			get { return FUseUndefSize; }
			set { FUseUndefSize = value; }
		}

		public bool UseImplicitContent
		{
			get { return FUseImplicitContent; }
			set { FUseImplicitContent = value; }
		}
	}
}
