using System;
using SBUtils;
using SBStrUtils;
using SBConstants;
using SBStringList;
using SBMath;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBAlgorithmIdentifier;
using SBPublicKeyCrypto;
using SBEncoding;
using SBRC4;
using SBHMAC;
using SBRandom;
using SBCryptoProv;
using SBCryptoProvManager;
using SBDSA;
using SBCryptoProvDefault;
using SBWinCertStorage;
using SBSSPI;
using SBHashFunction;
using SBCryptoProvBuiltIn;
using SBPEM;
using SBCryptoProvBuiltInPKI;
using SBPKCS7;
using SBRDN;
namespace SBCertValidator
{
	using TSByteArray = System.Byte[];
	
	/// <summary>
	/// Contains routines for the certificate validation package.
	/// </summary>
	public static class __Global
	{
		/// <summary>
		/// The base for CRL-related error codes.
		/// </summary>
		public const int SB_VALIDATOR_CRL_ERROR_BASE = 1000;
		/// <summary>
		/// The base for OCSP-related error codes.
		/// </summary>
		public const int SB_VALIDATOR_OCSP_ERROR_BASE = 2000;
		
		/// <summary>
		/// Indicates a failure during certificate validation against a CRL.
		/// </summary>
		public const int SB_VALIDATOR_CRL_ERROR_VALIDATION_FAILED = 1001;
		/// <summary>
		/// Indicates that certificate status confirmation with a CRL failed because no CRL retriever was specified.
		/// </summary>
		public const int SB_VALIDATOR_CRL_ERROR_NO_RETRIEVER = 1002;
		/// <summary>
		/// Indicates that CRL retrieval failed.
		/// </summary>
		public const int SB_VALIDATOR_CRL_ERROR_RETRIEVER_FAILED = 1003;
		/// <summary>
		/// Indicates that no CRLs were retrieved.
		/// </summary>
		public const int SB_VALIDATOR_CRL_ERROR_NO_CRLS_RETRIEVED = 1004;
		/// <summary>
		/// Indicates that the certificate is revoked according to an obtained CRL.
		/// </summary>
		public const int SB_VALIDATOR_CRL_ERROR_CERT_REVOKED = 1005;
		
		/// <summary>
		/// Indicates a failure during certificate validation by an OCSP responder.
		/// </summary>
		public const int SB_VALIDATOR_OCSP_ERROR_VALIDATION_FAILED = 2001;
		/// <summary>
		/// Indicates that certificate status confirmation with an OCSP responder failed because no OCSP client was specified.
		/// </summary>
		public const int SB_VALIDATOR_OCSP_ERROR_NO_CLIENT = 2002;
		/// <summary>
		/// Indicates that certificate status confirmation with an OCSP responder failed.
		/// </summary>
		public const int SB_VALIDATOR_OCSP_ERROR_CLIENT_FAILED = 2003;
		/// <summary>
		/// Indicates that an invalid OCSP response was received.
		/// </summary>
		public const int SB_VALIDATOR_OCSP_ERROR_INVALID_RESPONSE = 2004;
		/// <summary>
		/// Indicates that the certificate has been revoked according to an OCSP response.
		/// </summary>
		public const int SB_VALIDATOR_OCSP_ERROR_CERT_REVOKED = 2005;
		
		internal static TElCacheCertStorage G_CertCache;
		

		/// <summary>
		/// Returns a default TElCacheCertStorage instance (global for each process).
		/// </summary>
		/// <returns>Returns the TElCacheCertStorage instance.</returns>
		public static TElCacheCertStorage GetCertificateCache()
		{
			TElCacheCertStorage result = default(TElCacheCertStorage);
			
			if (G_CertCache == null)
			{
				// Double-checked creation: the second null test under the global lock keeps racing
				// threads from creating and registering two caches.
				SBUtils.__Global.AcquireGlobalLock();
				if (G_CertCache == null)
				{
					G_CertCache = new TElCacheCertStorage();
					// The cache is registered with the library's global objects so that its
					// lifetime is handled together with them.
					SBUtils.__Global.RegisterGlobalObject(G_CertCache);
				}
				SBUtils.__Global.ReleaseGlobalLock();
			}
			result = G_CertCache;
			
			return result;
		}
		
		internal static string DateTimeToStr(System.DateTime D)
		{
			// Only the time of day appears in the text, not the date.
			string result = D.ToLongTimeString();
			
			return result;
		}
		
		/// <summary>
		/// The second argument is ignored; the result is always "True" or "False".
		/// </summary>
		internal static string BoolToStr(bool B, bool Dummy)
		{
			string result = (B).ToString();
			
			return result;
		}
		
		/// <summary>
		/// Builds the log text for a certificate, such as "CN=Example, hash: 01:AB:..", from the
		/// subject DN and the colon-separated SHA-1 hash. A null certificate is shown as
		/// "&lt;NULL&gt;".
		/// </summary>
		internal static string GetCertIdentifierForLogger(SBX509.TElX509Certificate Cert)
		{
			string result;
			
			if (Cert != null)
			{
				result = Cert.SubjectRDN.SaveToDNString() + ", hash: " + SBUtils.__Global.BeautifyBinaryString(SBUtils.__Global.BinaryToString(SBUtils.__Global.DigestToByteArray160(Cert.GetHashSHA1())), ':');
			}
			else
			{
				result = "<NULL>";
			}
			
			return result;
		}
		
		internal static string CrossCertificationValidationStrategyToStr(TSBX509CrossCertificationValidationStrategy Strategy)
		{
			string result = default(string);
			
			TSBX509CrossCertificationValidationStrategy _switchExpr0 = Strategy;
			switch (_switchExpr0)
			{
				case TSBX509CrossCertificationValidationStrategy.csvsOptimistic:

				{
					result = "Optimistic";
				} break;
				
				
				case TSBX509CrossCertificationValidationStrategy.csvsPessimistic:

				{
					result = "Pessimistic";
				} break;
				
				
				case TSBX509CrossCertificationValidationStrategy.csvsSmart:

				{
					result = "Smart";
				} break;
				
				
				case TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification:

				{
					result = "No Cross Certification";
				} break;

				// Any strategy value not listed above is logged as "Unknown" rather than throwing.
				default:

				{
					result = "Unknown";
				} break;

			}

			return result;
		}
	}
}
