using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;
using SBX509Ext;
using SBCRL;
using SBCRLStorage;
using SBCertRetriever;
using SBOCSPClient;

namespace SBCertValidator
{
	/// <summary>
	/// Which revocation source the validator asks first.
	/// </summary>
	public enum TSBX509RevocationCheckPreference
	{
		rcpCheckBoth,
		rcpCheckOCSPIfAvailable,
		rcpCheckCRLIfAvailable
	}

	/// <summary>
	/// How the results of several CAs found for one certificate (cross certification) are put
	/// together.
	/// </summary>
	public enum TSBX509CrossCertificationValidationStrategy
	{
		csvsOptimistic,
		csvsPessimistic,
		csvsSmart,
		csvsNoCrossCertification
	}

	/// <summary>
	/// The side of a TLS connection that validates the certificate (ValidateForSSL).
	/// </summary>
	public enum TSBHostRole
	{
		hrServer,
		hrClient,
		hrPeer
	}

	/// <summary>
	/// Bits of a validation's reason (as the logger spells them out).
	/// </summary>
	[Flags]
	public enum TSBCertificateValidityReason
	{
		cvrRevoked = 2,
		cvrNotYetValid = 4,
		cvrHasExpired = 8,
		cvrSignatureWrong = 16,
		/// <summary>No CA certificate was found (unknown CA).</summary>
		cvrChain_TooShort = 32,
		/// <summary>The CA's basic constraints, name constraints or key usage do not allow it to
		/// issue the certificate (CA unauthorized).</summary>
		cvrIncompatible_Policy = 64,
		cvrCRLValidationFailed = 128,
		cvrOCSPResponseValidationFailed = 256,
		cvrNameMismatch = 512,
		cvrUsageInvalid = 1024,
		cvrBlacklisted = 2048,
		/// <summary>The key usage of a CRL or OCSP signer does not allow it to sign revocation
		/// information.</summary>
		cvrRevocation_KeyUsageInvalid = 4096
	}

	/// <summary>
	/// The error codes of the validator's CRL error event (SB_VALIDATOR_CRL_ERROR_*).
	/// </summary>
	public enum TSBCRLError
	{
		ceCRLValidationFailed = 1001,
		ceTypeNotSupported = 1002,
		ceUnableToRetrieveCRL = 1003,
		ceMissingDistributionPoint = 1004,
		ceCertificateRevoked = 1005
	}

	/// <summary>
	/// The error codes of the validator's OCSP error event (SB_VALIDATOR_OCSP_ERROR_*).
	/// </summary>
	public enum TSBOCSPError
	{
		oeOCSPResponseValidationFailed = 2001,
		oeTypeNotSupported = 2002,
		oeRequestFailed = 2003,
		oeCertificateStatusUnknown = 2004,
		oeCertificateRevoked = 2005
	}

	/// <summary>
	/// Ends CRL retrieval when a mandatory distribution point gives nothing.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElValidationFailedInternalError : ESecureBlackboxError
	{
		public EElValidationFailedInternalError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}

	public delegate void TSBCACertificateRetrievedEvent(object Sender, TElX509Certificate Certificate, TSBGeneralName NameType, string Location, TElX509Certificate CACertificate);
	public delegate void TSBCRLRetrievedEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, TElCertificateRevocationList CRL);
	/// <summary>
	/// Asks for CRLs when no distribution point gave any: the handler adds them to CRLs.
	/// </summary>
	public delegate void TSBCRLNeededEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs);
	public delegate void TSBBeforeCertificateRetrieverUseEvent(object Sender, TElX509Certificate Certificate, TSBGeneralName NameType, string Location, ref TElCustomCertificateRetriever Retriever);
	public delegate void TSBBeforeCRLRetrieverUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever);
	public delegate void TSBBeforeOCSPClientUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, string OCSPLocation, ref TElOCSPClient OCSPClient);
	public delegate void TSBBeforeCertificateProcessingEvent(object Sender, TElX509Certificate Certificate, TSBCertificateValidity Validity, int Reason);
	public delegate void TSBAfterCertificateProcessingEvent(object Sender, TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason, ref bool DoContinue);
	public delegate void TSBBeforeCertificateValidationEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate);
	public delegate void TSBAfterCertificateValidationEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TSBCertificateValidity Validity, ref int Reason, ref bool DoContinue);
	/// <summary>
	/// Asks for the CA certificate when none was found; the handler sets CACertificate.
	/// </summary>
	public delegate void TSBCACertificateNeededEvent(object Sender, TElX509Certificate Certificate, ref TElX509Certificate CACertificate);
	/// <summary>
	/// Tells a CA certificate found for Certificate; clearing Accept leaves it out.
	/// </summary>
	public delegate void TSBCACertificateFoundEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, bool Trusted, ref bool Accept);
	public delegate void TSBAfterCRLUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElCertificateRevocationList CRL);
	public delegate void TSBAfterOCSPResponseUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response);
	public delegate void TSBOCSPResponseSignerValidEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response, TElX509Certificate SignerCertificate, ref bool SignerValid);
	public delegate void TSBCertificateValidatorCRLErrorEvent(object Sender, TElX509Certificate Certificate, string Location, TElCustomCRLRetriever Retriever, int ErrorCode);
	public delegate void TSBCertificateValidatorOCSPErrorEvent(object Sender, TElX509Certificate Certificate, string Location, TElOCSPClient Client, int ErrorCode);

	/// <summary>
	/// A CA certificate found for a certificate, and whether it came from a trusted source.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElX509CACertificateEntry
	{
		protected internal TElX509Certificate FCertificate;
		protected internal bool FTrusted;

		public TElX509Certificate Certificate
		{
			get { return FCertificate; }
		}

		public bool Trusted
		{
			get { return FTrusted; }
		}
	}

	/// <summary>
	/// The CA certificates found for a certificate. It refers to the certificates and does not
	/// free them.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElX509CACertificateList : TSBDisposableBase
	{
		protected internal ArrayList FList = new ArrayList();

		/// <summary>
		/// Adds Certificate (null stands for "no CA"). With SkipDuplicates a certificate already
		/// listed is not added again; when it now comes from a trusted source, its entry is marked
		/// trusted. Returns the entry's index.
		/// </summary>
		public int Add(TElX509Certificate Certificate, bool Trusted, bool SkipDuplicates)
		{
			if (SkipDuplicates)
			{
				for (int i = 0; i <= FList.Count - 1; i++)
				{
					TElX509CACertificateEntry Entry = (TElX509CACertificateEntry)FList[i];
					if ((Entry.FCertificate == Certificate) || ((Certificate != null) && Certificate.Equals(Entry.FCertificate)))
					{
						Entry.FTrusted = Entry.FTrusted || Trusted;
						return i;
					}
				}
			}
			TElX509CACertificateEntry NewEntry = new TElX509CACertificateEntry();
			NewEntry.FCertificate = Certificate;
			NewEntry.FTrusted = Trusted;
			return FList.Add(NewEntry);
		}

		public void Remove(int Index)
		{
			FList.RemoveAt(Index);
		}

		public void Clear()
		{
			FList.Clear();
		}

		public int Count
		{
			get { return FList.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("Entries")]
		public TElX509CACertificateEntry this[int Index]
		{
			get { return (TElX509CACertificateEntry)FList[Index]; }
		}
	}

	/// <summary>
	/// The results for the certificates of one level of a chain walk; it owns the result
	/// objects (not the certificates).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElX509ChainEntryValidationResultList : TSBDisposableBase
	{
		protected internal ArrayList FList = new ArrayList();

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		/// <summary>
		/// Adds a result; with SkipDuplicates, a certificate that already has a result here is not
		/// added again (-1 is returned).
		/// </summary>
		public int Add(TElX509Certificate Certificate, TSBCertificateValidity Validity, int Reason, bool Trusted, bool DoContinue, bool SkipDuplicates)
		{
			if (SkipDuplicates)
			{
				for (int i = 0; i <= FList.Count - 1; i++)
				{
					TElX509Certificate Cert = ((TElX509ChainEntryValidationResult)FList[i]).Certificate;
					if ((Cert == Certificate) || ((Certificate != null) && Certificate.Equals(Cert)))
						return -1;
				}
			}
			return FList.Add(new TElX509ChainEntryValidationResult(Certificate, Validity, Reason, Trusted, DoContinue));
		}

		public void Remove(int Index)
		{
			TElX509ChainEntryValidationResult Entry = (TElX509ChainEntryValidationResult)FList[Index];
			FList.RemoveAt(Index);
			Entry.Dispose();
		}

		public void Clear()
		{
			for (int i = 0; i <= FList.Count - 1; i++)
				((TElX509ChainEntryValidationResult)FList[i]).Dispose();
			FList.Clear();
		}

		public int Count
		{
			get { return FList.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("Results")]
		public TElX509ChainEntryValidationResult this[int Index]
		{
			get { return (TElX509ChainEntryValidationResult)FList[Index]; }
		}
	}
}
