using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBX509;
using SBCustomCertStorage;

namespace SBOCSPClient
{
	/// <summary>
	/// Asks the handler to answer an OCSP request: Request holds the DER request, the handler
	/// writes the DER response into Response and leaves Handled true.
	/// </summary>
	public delegate void TSBOCSPValidationNeededEvent(object Sender, string URL, Stream Request, Stream Response, ref bool Handled);

	/// <summary>
	/// The base of the OCSP clients: it builds the request for the certificates in CertStorage
	/// (issued by those in IssuerCertStorage) and reads the reply into Response; descendants carry
	/// the request to a responder (PerformRequest).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElOCSPClient : TSBControlBase
	{
		protected string FURL = "";
		protected TElCustomCertStorage FCertStorage;
		protected TElCustomCertStorage FIssuerCertStorage;
		protected TElOCSPResponse FResponse;

		public TElOCSPClient(TSBComponentBase Owner) : base()
		{
			FResponse = new TElOCSPResponse();
		}

		public TElOCSPClient() : this((TSBComponentBase)null)
		{
		}

		public override void Destroy()
		{
			object Tmp = FResponse;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FResponse = (TElOCSPResponse)Tmp;
			base.Destroy();
		}

		public abstract bool SupportsLocation(string URI);

		/// <summary>
		/// Sends the request and processes the reply; ServerResult gets the responder's status,
		/// Reply the reply's bytes. Returns 0 on success, else an error code.
		/// </summary>
		public abstract int PerformRequest(ref short ServerResult, ref byte[] Reply);

		/// <summary>
		/// Builds the DER OCSPRequest (RFC 6960, unsigned) asking for each certificate of
		/// CertStorage, its CertID made with SHA-1 over the issuer found in IssuerCertStorage (the
		/// one that issued it, else the one at the same position). Returns 0, or
		/// SB_OCSP_ERROR_NO_CERTIFICATES when there is nothing to ask about or no issuer for a
		/// certificate (Request is then empty).
		/// </summary>
		public int CreateRequest(ref byte[] Request)
		{
			Request = SBUtils.__Global.EmptyArray();
			if ((FCertStorage == null) || (FIssuerCertStorage == null) || (FCertStorage.Count == 0))
				return SBOCSPClient.__Global.SB_OCSP_ERROR_NO_CERTIFICATES;
			MemoryStream RequestList = new MemoryStream();
			using (SHA1 Hash = SHA1.Create())
			{
				for (int i = 0; i <= FCertStorage.Count - 1; i++)
				{
					TElX509Certificate Cert = FCertStorage[i];
					TElX509Certificate Issuer = null;
					for (int j = 0; j <= FIssuerCertStorage.Count - 1; j++)
					{
						if (SBCustomCertStorage.__Global.IsIssuerCertificate(Cert, FIssuerCertStorage[j], true))
						{
							Issuer = FIssuerCertStorage[j];
							break;
						}
					}
					if ((Issuer == null) && (i < FIssuerCertStorage.Count))
						Issuer = FIssuerCertStorage[i];
					if (Issuer == null)
						return SBOCSPClient.__Global.SB_OCSP_ERROR_NO_CERTIFICATES;
					byte[] CertID = SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_SEQUENCE, SBOCSPClient.__Global.Concat(new byte[][] {
						SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_SEQUENCE, SBOCSPClient.__Global.Concat(new byte[][] {
							SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_OBJECT, SBOCSPClient.__Global.OID_SHA1), new byte[] { 0x05, 0x00 } })),
						SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_OCTETSTRING, Hash.ComputeHash(Issuer.WriteSubject())),
						SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_OCTETSTRING, Hash.ComputeHash(Issuer.FtbsCertificate.SubjectPublicKeyInfo.RawData)),
						SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_INTEGER, SBX509.__Global.GetOriginalSerialNumber(Cert)) }));
					byte[] Req = SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_SEQUENCE, CertID);
					RequestList.Write(Req, 0, Req.Length);
				}
			}
			byte[] TBSRequest = SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_SEQUENCE, SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_SEQUENCE, RequestList.ToArray()));
			Request = SBOCSPClient.__Global.WriteTLV(SBASN1.__Global.SB_ASN1_SEQUENCE, TBSRequest);
			return 0;
		}

		/// <summary>
		/// Reads Reply into Response; ServerResult gets the responder's status. Returns 0, or the
		/// load's error code (a reply that is no OCSP response).
		/// </summary>
		public int ProcessReply(byte[] Reply, ref short ServerResult)
		{
			int Result = FResponse.Load(Reply, 0, (Reply != null) ? Reply.Length : 0);
			if (Result == 0)
				ServerResult = (short)FResponse.ResponseStatus;
			return Result;
		}

		/// <summary>
		/// The responder's location.
		/// </summary>
		public string URL
		{
			get { return FURL; }
			set { FURL = value; }
		}

		/// <summary>
		/// The certificates to ask about (not owned).
		/// </summary>
		public TElCustomCertStorage CertStorage
		{
			get { return FCertStorage; }
			set { FCertStorage = value; }
		}

		/// <summary>
		/// Their issuers (not owned).
		/// </summary>
		public TElCustomCertStorage IssuerCertStorage
		{
			get { return FIssuerCertStorage; }
			set { FIssuerCertStorage = value; }
		}

		/// <summary>
		/// The last reply, as read by ProcessReply.
		/// </summary>
		public TElOCSPResponse Response
		{
			get { return FResponse; }
		}
	}
}
