using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBRDN;
using SBX509;

namespace SBCustomCertStorage
{
	/// <summary>
	/// Which fields of a TElCertificateLookup take part in a search (bits of Criteria).
	/// </summary>
	public enum TSBLookupCertCriteriaFlags
	{
		cccpSubjectRDN = 1,
		cccpSubjectKeyIdentifier = 2
	}

	/// <summary>
	/// How a TElCertificateLookup compares (bits of Options).
	/// </summary>
	public enum TSBLookupCertOptionsFlags
	{
		/// <summary>Names are compared by their text values, whatever string type they are kept in.</summary>
		lcopUseUTF8 = 1,
		/// <summary>A criterion whose field the certificate does not carry (no subject key
		/// identifier extension) is passed over instead of failing the match.</summary>
		lcopSkipChecks = 2
	}

	/// <summary>
	/// Search criteria for TElCustomCertStorage.FindFirst and FindNext. The lookup keeps the
	/// position of the last match, so FindNext goes on after it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCertificateLookup : TSBControlBase
	{
		protected internal int FCriteria;
		protected internal short FOptions;
		protected internal TElRelativeDistinguishedName FSubjectRDN;
		protected internal byte[] FSubjectKeyIdentifier;
		protected internal int FLastIndex;

		public TElCertificateLookup(Component AOwner) : base()
		{
			FSubjectRDN = new TElRelativeDistinguishedName();
			FSubjectKeyIdentifier = SBUtils.__Global.EmptyArray();
			FLastIndex = -1;
		}

		public TElCertificateLookup() : this((Component)null)
		{
		}

		public override void Destroy()
		{
			object Tmp = FSubjectRDN;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FSubjectRDN = (TElRelativeDistinguishedName)Tmp;
			base.Destroy();
		}

		/// <summary>
		/// True when Certificate meets every criterion set in Criteria; with no criterion set,
		/// every certificate matches.
		/// </summary>
		protected internal virtual bool IsMatching(TElX509Certificate Certificate)
		{
			if (Certificate == null)
				return false;
			bool SkipChecks = (FOptions & (short)TSBLookupCertOptionsFlags.lcopSkipChecks) != 0;
			if ((FCriteria & (int)TSBLookupCertCriteriaFlags.cccpSubjectRDN) != 0)
			{
				if (!SBRDN.__Global.CompareRDN(Certificate.SubjectRDN, FSubjectRDN))
					return false;
			}
			if ((FCriteria & (int)TSBLookupCertCriteriaFlags.cccpSubjectKeyIdentifier) != 0)
			{
				if ((Certificate.Extensions.Included & (int)TSBExtensionIncludedFlags.eiSubjectKeyIdentifier) != 0)
				{
					if (!SBUtils.__Global.CompareContent(Certificate.Extensions.SubjectKeyIdentifier.KeyIdentifier, FSubjectKeyIdentifier))
						return false;
				}
				else if (!SkipChecks)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The position FindNext starts after; FindFirst resets it.
		/// </summary>
		protected internal int LastIndex
		{
			get { return FLastIndex; }
			set { FLastIndex = value; }
		}

		/// <summary>
		/// Bits of TSBLookupCertCriteriaFlags.
		/// </summary>
		public int Criteria
		{
			get { return FCriteria; }
			set { FCriteria = value; }
		}

		/// <summary>
		/// Bits of TSBLookupCertOptionsFlags.
		/// </summary>
		public short Options
		{
			get { return FOptions; }
			set { FOptions = value; }
		}

		public TElRelativeDistinguishedName SubjectRDN
		{
			get { return FSubjectRDN; }
		}

		public byte[] SubjectKeyIdentifier
		{
			get { return FSubjectKeyIdentifier; }
			set { FSubjectKeyIdentifier = SBUtils.__Global.CloneArray(value); }
		}
	}
}
