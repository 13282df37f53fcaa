using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBASN1Tree;
using SBAlgorithmIdentifier;
using SBPublicKeyCrypto;
using SBRDN;
using SBX509;
using SBCustomCertStorage;

namespace SBOCSPClient
{
	/// <summary>
	/// The status an OCSP responder gives a certificate (RFC 6960 CertStatus).
	/// </summary>
	public enum TSBOCSPCertificateStatus
	{
		csGood,
		csRevoked,
		csUnknown
	}

	/// <summary>
	/// The result of checking an OCSP response's signature (TElOCSPResponse.Validate).
	/// </summary>
	public enum TSBOCSPStatus
	{
		osSuccess,
		osSignatureInvalid,
		osNoSignerKey,
		osNotLoaded
	}

	/// <summary>
	/// How a response names its signer (RFC 6960 ResponderID): by name, or by the SHA-1 hash of
	/// its public key.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElOCSPResponderID : TSBDisposableBase
	{
		protected internal TElRelativeDistinguishedName FName = new TElRelativeDistinguishedName();
		protected internal byte[] FSHA1KeyHash = SBUtils.__Global.EmptyArray();

		public TElRelativeDistinguishedName Name
		{
			get { return FName; }
		}

		public byte[] SHA1KeyHash
		{
			get { return FSHA1KeyHash; }
		}
	}

	/// <summary>
	/// One certificate's status in an OCSP response (RFC 6960 SingleResponse).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElOCSPSingleResponse : TSBDisposableBase
	{
		protected internal byte[] FHashAlgorithmOID = SBUtils.__Global.EmptyArray();
		protected internal byte[] FIssuerNameHash = SBUtils.__Global.EmptyArray();
		protected internal byte[] FIssuerKeyHash = SBUtils.__Global.EmptyArray();
		protected internal byte[] FSerialNumber = SBUtils.__Global.EmptyArray();
		protected internal TSBOCSPCertificateStatus FCertStatus;
		protected internal DateTime FRevocationTime;
		protected internal DateTime FThisUpdate;
		protected internal DateTime FNextUpdate;

		/// <summary>
		/// True when this entry is about Certificate as issued by the holder of IssuerName and
		/// IssuerKey: same serial number, and the issuer's name and key hash alike under the
		/// entry's hash algorithm. An empty IssuerKey (no CA certificate at hand) leaves the key
		/// hash out.
		/// </summary>
		protected internal bool Matches(TElX509Certificate Certificate, byte[] IssuerName, byte[] IssuerKey)
		{
			if (!SBX509.__Global.SerialNumberCorresponds(Certificate, FSerialNumber))
				return false;
			HashAlgorithm Hash = SBOCSPClient.__Global.CreateCertIDHash(FHashAlgorithmOID);
			if (Hash == null)
				return false;
			try
			{
				if (!SBUtils.__Global.CompareContent(Hash.ComputeHash(IssuerName), FIssuerNameHash))
					return false;
				if ((IssuerKey != null) && (IssuerKey.Length > 0) && !SBUtils.__Global.CompareContent(Hash.ComputeHash(IssuerKey), FIssuerKeyHash))
					return false;
			}
			finally
			{
				Hash.Clear();
			}
			return true;
		}

		public TSBOCSPCertificateStatus CertStatus
		{
			get { return FCertStatus; }
		}

		/// <summary>
		/// When the certificate was revoked (csRevoked only).
		/// </summary>
		public DateTime RevocationTime
		{
			get { return FRevocationTime; }
		}

		public DateTime ThisUpdate
		{
			get { return FThisUpdate; }
		}

		/// <summary>
		/// Empty (zero) when the responder gave no next update.
		/// </summary>
		public DateTime NextUpdate
		{
			get { return FNextUpdate; }
		}

		public byte[] SerialNumber
		{
			get { return FSerialNumber; }
		}
	}

	/// <summary>
	/// An OCSP response (RFC 6960): the responder's status code and, for a successful one, the
	/// basic response: responder, production time, the single responses, the signature and the
	/// certificates sent along. It keeps the encoding it was loaded from; copies (Assign) and
	/// comparisons (EqualsTo) go by that encoding.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElOCSPResponse : TSBDisposableBase
	{
		protected internal byte[] FData;
		protected internal int FResponseStatus;
		protected internal TElOCSPResponderID FResponderID;
		protected internal DateTime FProducedAt;
		protected internal ArrayList FResponses;
		protected internal TElMemoryCertStorage FCertificates;
		protected internal TElAlgorithmIdentifier FSignatureAlgorithm;
		protected internal byte[] FSignature;
		protected internal byte[] FTBS;

		/// <summary>
		/// id-pkix-ocsp-basic, 1.3.6.1.5.5.7.48.1.1.
		/// </summary>
		private static readonly byte[] OID_OCSP_BASIC = new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x30, 0x01, 0x01 };

		public TElOCSPResponse() : base()
		{
			FData = SBUtils.__Global.EmptyArray();
			FResponderID = new TElOCSPResponderID();
			FResponses = new ArrayList();
			FCertificates = new TElMemoryCertStorage();
			FSignature = SBUtils.__Global.EmptyArray();
			FTBS = SBUtils.__Global.EmptyArray();
		}

		public override void Destroy()
		{
			Clear();
			object Tmp = FCertificates;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FCertificates = (TElMemoryCertStorage)Tmp;
			Tmp = FResponderID;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FResponderID = (TElOCSPResponderID)Tmp;
			base.Destroy();
		}

		protected internal void Clear()
		{
			for (int i = 0; i <= FResponses.Count - 1; i++)
				((TElOCSPSingleResponse)FResponses[i]).Dispose();
			FResponses.Clear();
			if (FCertificates != null)
				FCertificates.Clear();
			FResponderID.FName.Clear();
			FResponderID.FSHA1KeyHash = SBUtils.__Global.EmptyArray();
			FResponseStatus = 0;
			FProducedAt = DateTime.FromOADate(0);
			if (FSignatureAlgorithm != null)
			{
				object Tmp = FSignatureAlgorithm;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FSignatureAlgorithm = null;
			}
			FSignature = SBUtils.__Global.EmptyArray();
			FTBS = SBUtils.__Global.EmptyArray();
			FData = SBUtils.__Global.EmptyArray();
		}

		/// <summary>
		/// Reads the DER OCSPResponse in Size bytes of Buffer from Offset. Returns 0 on success
		/// (a response without a successful status carries no basic response and is loaded with
		/// its status alone), else SB_OCSP_ERROR_INVALID_RESPONSE; on failure the response is left
		/// empty.
		/// </summary>
		public int Load(byte[] Buffer, int Offset, int Size)
		{
			Clear();
			if ((Buffer == null) || (Size <= 0) || (Offset < 0) || (Offset + Size > Buffer.Length))
				return SBOCSPClient.__Global.SB_OCSP_ERROR_INVALID_RESPONSE;
			byte[] Data = SBUtils.__Global.CloneArray(Buffer, Offset, Size);
			int Result;
			try
			{
				Result = ParseResponse(Data);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				Result = SBOCSPClient.__Global.SB_OCSP_ERROR_INVALID_RESPONSE;
			}
			if (Result != 0)
				Clear();
			else
				FData = Data;
			return Result;
		}

		private int ParseResponse(byte[] Data)
		{
			int Err = SBOCSPClient.__Global.SB_OCSP_ERROR_INVALID_RESPONSE;
			TElASN1ConstrainedTag Top = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if ((Top.LoadFromBufferSingle(Data) == -1) || (Top.Count != 1) || !Top.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return Err;
				TElASN1ConstrainedTag Resp = (TElASN1ConstrainedTag)Top.GetField(0);
				// responseStatus ENUMERATED
				if ((Resp.Count < 1) || !Resp.GetField(0).CheckType(0x0A, false))
					return Err;
				FResponseStatus = (int)ReadInteger(((TElASN1SimpleTag)Resp.GetField(0)).Content);
				if (Resp.Count < 2)
					return (FResponseStatus != 0) ? 0 : Err;
				// responseBytes [0] EXPLICIT SEQUENCE { responseType, response OCTET STRING }
				if (!Resp.GetField(1).CheckType(0xA0, true))
					return Err;
				TElASN1ConstrainedTag Wrapper = (TElASN1ConstrainedTag)Resp.GetField(1);
				if ((Wrapper.Count != 1) || !Wrapper.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return Err;
				TElASN1ConstrainedTag RespBytes = (TElASN1ConstrainedTag)Wrapper.GetField(0);
				if ((RespBytes.Count != 2) || !RespBytes.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false) ||
					!RespBytes.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
					return Err;
				if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)RespBytes.GetField(0)).Content, OID_OCSP_BASIC))
					return Err;
				return ParseBasicResponse(((TElASN1SimpleTag)RespBytes.GetField(1)).Content);
			}
			finally
			{
				object Tmp = Top;
				SBUtils.__Global.FreeAndNil(ref Tmp);
			}
		}

		private int ParseBasicResponse(byte[] Data)
		{
			int Err = SBOCSPClient.__Global.SB_OCSP_ERROR_INVALID_RESPONSE;
			TElASN1ConstrainedTag Top = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if ((Top.LoadFromBufferSingle(Data) == -1) || (Top.Count != 1) || !Top.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return Err;
				TElASN1ConstrainedTag Basic = (TElASN1ConstrainedTag)Top.GetField(0);
				if ((Basic.Count < 3) || !Basic.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) ||
					!Basic.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || !Basic.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_BIT_STRING, false))
					return Err;
				// The signature covers tbsResponseData exactly as it was sent.
				TElASN1CustomTag TbsTag = Basic.GetField(0);
				FTBS = SBUtils.__Global.CloneArray(Data, (int)TbsTag.TagOffset, (int)TbsTag.TagSize);
				if (ParseResponseData((TElASN1ConstrainedTag)TbsTag) != 0)
					return Err;
				FSignatureAlgorithm = TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag)Basic.GetField(1));
				byte[] Bits = ((TElASN1SimpleTag)Basic.GetField(2)).Content;
				// The bit string's first byte counts the unused bits; a signature has none.
				FSignature = ((Bits != null) && (Bits.Length > 0)) ? SBUtils.__Global.CloneArray(Bits, 1, Bits.Length - 1) : SBUtils.__Global.EmptyArray();
				// certs [0] EXPLICIT SEQUENCE OF Certificate
				if ((Basic.Count > 3) && Basic.GetField(3).CheckType(0xA0, true))
				{
					TElASN1ConstrainedTag Wrapper = (TElASN1ConstrainedTag)Basic.GetField(3);
					if ((Wrapper.Count == 1) && Wrapper.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					{
						TElASN1ConstrainedTag Certs = (TElASN1ConstrainedTag)Wrapper.GetField(0);
						for (int i = 0; i <= Certs.Count - 1; i++)
						{
							TElASN1CustomTag CertTag = Certs.GetField(i);
							TElX509Certificate Cert = new TElX509Certificate((TSBComponentBase)null);
							try
							{
								Cert.LoadFromBuffer(SBUtils.__Global.CloneArray(Data, (int)CertTag.TagOffset, (int)CertTag.TagSize));
								FCertificates.Add(Cert, false);
							}
							finally
							{
								Cert.Free();
							}
						}
					}
				}
				return 0;
			}
			finally
			{
				object Tmp = Top;
				SBUtils.__Global.FreeAndNil(ref Tmp);
			}
		}

		private int ParseResponseData(TElASN1ConstrainedTag Tbs)
		{
			int Err = SBOCSPClient.__Global.SB_OCSP_ERROR_INVALID_RESPONSE;
			int Index = 0;
			// version [0] EXPLICIT DEFAULT v1
			if ((Tbs.Count > Index) && Tbs.GetField(Index).CheckType(0xA0, true))
				Index++;
			if (Tbs.Count < Index + 3)
				return Err;
			// responderID: byName [1] Name | byKey [2] KeyHash
			TElASN1CustomTag RespID = Tbs.GetField(Index);
			if (RespID.CheckType(0xA1, true) && (((TElASN1ConstrainedTag)RespID).Count == 1))
			{
				if (!FResponderID.FName.LoadFromTag((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)RespID).GetField(0)))
					return Err;
			}
			else if (RespID.CheckType(0xA2, true) && (((TElASN1ConstrainedTag)RespID).Count == 1) &&
				((TElASN1ConstrainedTag)RespID).GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
			{
				FResponderID.FSHA1KeyHash = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)RespID).GetField(0)).Content;
			}
			else
				return Err;
			Index++;
			if (!Tbs.GetField(Index).CheckType(SBASN1.__Global.SB_ASN1_GENERALIZEDTIME, false))
				return Err;
			FProducedAt = ReadTime((TElASN1SimpleTag)Tbs.GetField(Index));
			Index++;
			if (!Tbs.GetField(Index).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				return Err;
			TElASN1ConstrainedTag Responses = (TElASN1ConstrainedTag)Tbs.GetField(Index);
			for (int i = 0; i <= Responses.Count - 1; i++)
			{
				if (!Responses.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return Err;
				TElOCSPSingleResponse Single = ParseSingleResponse((TElASN1ConstrainedTag)Responses.GetField(i));
				if (Single == null)
					return Err;
				FResponses.Add(Single);
			}
			return 0;
		}

		private static TElOCSPSingleResponse ParseSingleResponse(TElASN1ConstrainedTag Tag)
		{
			if ((Tag.Count < 3) || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				return null;
			// certID SEQUENCE { hashAlgorithm, issuerNameHash, issuerKeyHash, serialNumber }
			TElASN1ConstrainedTag CertID = (TElASN1ConstrainedTag)Tag.GetField(0);
			if ((CertID.Count != 4) || !CertID.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) ||
				!CertID.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false) ||
				!CertID.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false) ||
				!CertID.GetField(3).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
				return null;
			TElASN1ConstrainedTag HashAlg = (TElASN1ConstrainedTag)CertID.GetField(0);
			if ((HashAlg.Count < 1) || !HashAlg.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
				return null;
			TElOCSPSingleResponse Result = new TElOCSPSingleResponse();
			Result.FHashAlgorithmOID = ((TElASN1SimpleTag)HashAlg.GetField(0)).Content;
			Result.FIssuerNameHash = ((TElASN1SimpleTag)CertID.GetField(1)).Content;
			Result.FIssuerKeyHash = ((TElASN1SimpleTag)CertID.GetField(2)).Content;
			Result.FSerialNumber = ((TElASN1SimpleTag)CertID.GetField(3)).Content;
			// certStatus: good [0] IMPLICIT NULL | revoked [1] IMPLICIT RevokedInfo | unknown [2]
			TElASN1CustomTag Status = Tag.GetField(1);
			if (Status.CheckType(0x80, false))
				Result.FCertStatus = TSBOCSPCertificateStatus.csGood;
			else if (Status.CheckType(0xA1, true))
			{
				Result.FCertStatus = TSBOCSPCertificateStatus.csRevoked;
				TElASN1ConstrainedTag Revoked = (TElASN1ConstrainedTag)Status;
				if ((Revoked.Count < 1) || !Revoked.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_GENERALIZEDTIME, false))
					return null;
				Result.FRevocationTime = ReadTime((TElASN1SimpleTag)Revoked.GetField(0));
			}
			else if (Status.CheckType(0x82, false))
				Result.FCertStatus = TSBOCSPCertificateStatus.csUnknown;
			else
				return null;
			if (!Tag.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_GENERALIZEDTIME, false))
				return null;
			Result.FThisUpdate = ReadTime((TElASN1SimpleTag)Tag.GetField(2));
			Result.FNextUpdate = DateTime.FromOADate(0);
			// nextUpdate [0] EXPLICIT GeneralizedTime OPTIONAL
			if ((Tag.Count > 3) && Tag.GetField(3).CheckType(0xA0, true))
			{
				TElASN1ConstrainedTag Next = (TElASN1ConstrainedTag)Tag.GetField(3);
				if ((Next.Count == 1) && Next.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_GENERALIZEDTIME, false))
					Result.FNextUpdate = ReadTime((TElASN1SimpleTag)Next.GetField(0));
			}
			return Result;
		}

		private static DateTime ReadTime(TElASN1SimpleTag Tag)
		{
			return SBUtils.__Global.GeneralizedTimeToDateTime(System.Text.Encoding.ASCII.GetString(Tag.Content));
		}

		private static long ReadInteger(byte[] Content)
		{
			long Result = 0;
			for (int i = 0; i <= Content.Length - 1; i++)
				Result = (Result << 8) | Content[i];
			return Result;
		}

		/// <summary>
		/// Makes this response a copy of Source (by reading Source's encoding again).
		/// </summary>
		public void Assign(TElOCSPResponse Source)
		{
			if ((Source == null) || (Source.FData.Length == 0))
			{
				Clear();
				if (Source != null)
					FResponseStatus = Source.FResponseStatus;
				return;
			}
			Load(Source.FData, 0, Source.FData.Length);
		}

		/// <summary>
		/// True when Other was loaded from the same encoding.
		/// </summary>
		public bool EqualsTo(TElOCSPResponse Other)
		{
			return (Other != null) && (FResponseStatus == Other.FResponseStatus) && SBUtils.__Global.CompareContent(FData, Other.FData);
		}

		/// <summary>
		/// The index of the single response about Certificate issued by CACertificate, or -1.
		/// Without a CA certificate, the issuer name in Certificate is used and the key hash is
		/// not compared.
		/// </summary>
		public int FindResponse(TElX509Certificate Certificate, TElX509Certificate CACertificate)
		{
			if (Certificate == null)
				return -1;
			byte[] IssuerName;
			byte[] IssuerKey;
			if (CACertificate != null)
			{
				IssuerName = CACertificate.WriteSubject();
				IssuerKey = CACertificate.FtbsCertificate.SubjectPublicKeyInfo.RawData;
			}
			else
			{
				IssuerName = Certificate.WriteIssuer();
				IssuerKey = null;
			}
			for (int i = 0; i <= FResponses.Count - 1; i++)
			{
				if (((TElOCSPSingleResponse)FResponses[i]).Matches(Certificate, IssuerName, IssuerKey))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// True when Certificate is the one the responder ID names (by subject name, or by the
		/// SHA-1 hash of its public key).
		/// </summary>
		public bool IsSignerCertificate(TElX509Certificate Certificate)
		{
			if (Certificate == null)
				return false;
			if (FResponderID.FSHA1KeyHash.Length > 0)
			{
				using (SHA1 Hash = SHA1.Create())
					return SBUtils.__Global.CompareContent(Hash.ComputeHash(Certificate.FtbsCertificate.SubjectPublicKeyInfo.RawData), FResponderID.FSHA1KeyHash);
			}
			return (FResponderID.FName.Count > 0) && SBRDN.__Global.CompareRDN(Certificate.SubjectRDN, FResponderID.FName);
		}

		/// <summary>
		/// The certificate sent along in the response that the responder ID names, or null.
		/// </summary>
		public TElX509Certificate GetSignerCertificate()
		{
			for (int i = 0; i <= FCertificates.Count - 1; i++)
			{
				if (IsSignerCertificate(FCertificates[i]))
					return FCertificates[i];
			}
			return null;
		}

		/// <summary>
		/// Checks the signature over the response data with Certificate's public key.
		/// </summary>
		public TSBOCSPStatus Validate(TElX509Certificate Certificate)
		{
			if ((FTBS.Length == 0) || (FSignatureAlgorithm == null))
				return TSBOCSPStatus.osNotLoaded;
			if ((Certificate == null) || (Certificate.KeyMaterial == null))
				return TSBOCSPStatus.osNoSignerKey;
			TElPublicKeyCrypto Verify = null;
			TElPublicKeyCryptoFactory Factory = new TElPublicKeyCryptoFactory((SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				Verify = Factory.CreateInstance(FSignatureAlgorithm.Algorithm);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
			}
			finally
			{
				Factory.Free();
			}
			if (Verify == null)
				return TSBOCSPStatus.osNoSignerKey;
			try
			{
				// RSA signatures carry a DigestInfo prefix, so the verifier is told to expect it.
				if (Verify is TElRSAPublicKeyCrypto)
					((TElRSAPublicKeyCrypto)Verify).UseAlgorithmPrefix = true;
				Verify.LoadParameters(FSignatureAlgorithm);
				Verify.KeyMaterial = Certificate.KeyMaterial;
				if (Verify.VerifyDetached(FTBS, 0, FTBS.Length, FSignature, 0, FSignature.Length) == TSBPublicKeyVerificationResult.pkvrSuccess)
					return TSBOCSPStatus.osSuccess;
				return TSBOCSPStatus.osSignatureInvalid;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return TSBOCSPStatus.osSignatureInvalid;
			}
			finally
			{
				Verify.Free();
			}
		}

		/// <summary>
		/// The responder's status code (0: successful).
		/// </summary>
		public int ResponseStatus
		{
			get { return FResponseStatus; }
		}

		public TElOCSPResponderID ResponderID
		{
			get { return FResponderID; }
		}

		public DateTime ProducedAt
		{
			get { return FProducedAt; }
		}

		/// <summary>
		/// The certificates the responder sent along.
		/// </summary>
		public TElMemoryCertStorage Certificates
		{
			get { return FCertificates; }
		}

		[System.Runtime.CompilerServices.IndexerName("Responses")]
		public TElOCSPSingleResponse this[int Index]
		{
			get { return (TElOCSPSingleResponse)FResponses[Index]; }
		}

		public int Count
		{
			get { return FResponses.Count; }
		}
	}
}
