using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBX509
{
	/// <summary>
	/// Bits of TElCertificateExtensions.Included: which known extensions a certificate carries.
	/// </summary>
	[Flags]
	public enum TSBExtensionIncludedFlags
	{
		/// <summary>
		/// Each value is a single bit. Test one with &amp; against Included, as GetCanEncrypt does.
		/// </summary>
		eiAuthorityKeyIdentifier = 0x0001,
		eiSubjectKeyIdentifier = 0x0002,
		eiKeyUsage = 0x0004,
		eiPrivateKeyUsagePeriod = 0x0008,
		eiCertificatePolicies = 0x0010,
		eiPolicyMappings = 0x0020,
		eiSubjectAlternativeName = 0x0040,
		eiIssuerAlternativeName = 0x0080,
		eiBasicConstraints = 0x0100,
		eiNameConstraints = 0x0200,
		eiPolicyConstraints = 0x0400,
		eiExtKeyUsage = 0x0800,
		eiCRLDistributionPoints = 0x1000,
		eiAuthorityInformationAccess = 0x2000,
		eiNetscapeCertType = 0x4000,
		eiOcspNoCheck = 0x8000
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElCertificateError : ESecureBlackboxError
	{
		/// <summary>
		/// Message only; ErrorCode stays 0.
		/// </summary>
		public EElCertificateError(string AMessage) : base(AMessage)
		{
		}

		public EElCertificateError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
