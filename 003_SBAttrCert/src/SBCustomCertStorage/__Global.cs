using System;
using SBUtils;
using SBX509;

namespace SBCustomCertStorage
{
	/// <summary>
	/// Routines shared by the certificate storages.
	/// </summary>
	public static class __Global
	{
		public const int SB_CERT_STORAGE_ERROR_INDEX_OUT_OF_BOUNDS = 1;

		/// <summary>
		/// True when Issuer can have issued Subject: Subject's issuer name equals Issuer's subject
		/// name. With UseKeyIdentifiers, when Subject names its issuer's key (authority key
		/// identifier) and Issuer names its own key (subject key identifier), the two must match
		/// too, so two CAs under the same name but with different keys are told apart. The
		/// signature itself is not checked here.
		/// </summary>
		public static bool IsIssuerCertificate(TElX509Certificate Subject, TElX509Certificate Issuer, bool UseKeyIdentifiers)
		{
			if ((Subject == null) || (Issuer == null))
				return false;
			if (!SBRDN.__Global.CompareRDN(Subject.IssuerRDN, Issuer.SubjectRDN))
				return false;
			if (UseKeyIdentifiers)
			{
				byte[] AuthKeyID = null;
				byte[] SubjKeyID = null;
				if ((Subject.Extensions.Included & (int)TSBExtensionIncludedFlags.eiAuthorityKeyIdentifier) != 0)
					AuthKeyID = Subject.Extensions.AuthorityKeyIdentifier.KeyIdentifier;
				if ((Issuer.Extensions.Included & (int)TSBExtensionIncludedFlags.eiSubjectKeyIdentifier) != 0)
					SubjKeyID = Issuer.Extensions.SubjectKeyIdentifier.KeyIdentifier;
				if ((AuthKeyID != null) && (AuthKeyID.Length > 0) && (SubjKeyID != null) && (SubjKeyID.Length > 0))
					return SBUtils.__Global.CompareContent(AuthKeyID, SubjKeyID);
			}
			return true;
		}
	}
}
