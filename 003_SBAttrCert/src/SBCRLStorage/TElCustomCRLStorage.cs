using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;
using SBX509Ext;
using SBCRL;
using SBSharedResource;

namespace SBCRLStorage
{
	/// <summary>
	/// The base of the CRL storages: an indexed list of revocation lists behind a many-readers /
	/// one-writer lock. Descendants say how the lists are kept.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCRLStorage : TSBControlBase
	{
		protected internal TElSharedResource FSharedResource;

		public TElCustomCRLStorage(Component Owner) : base()
		{
			FSharedResource = new TElSharedResource();
		}

		public TElCustomCRLStorage() : this((Component)null)
		{
		}

		public override void Destroy()
		{
			object Tmp = FSharedResource;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FSharedResource = (TElSharedResource)Tmp;
			base.Destroy();
		}

		protected abstract int GetCount();

		protected abstract TElCertificateRevocationList GetCRL(int Index);

		/// <summary>
		/// Adds a copy of CRL and returns its index.
		/// </summary>
		public abstract int Add(TElCertificateRevocationList CRL);

		public abstract void Remove(int Index);

		/// <summary>
		/// The index of the first stored list that is the same list as CRL (same issuer and
		/// issuing distribution point, same update times), or -1.
		/// </summary>
		public virtual int IndexOf(TElCertificateRevocationList CRL)
		{
			int Result = -1;
			if (CRL == null)
				return Result;
			FSharedResource.WaitToRead();
			try
			{
				for (int i = 0; i <= Count - 1; i++)
				{
					if (GetCRL(i).SameCRL(CRL, true))
					{
						Result = i;
						break;
					}
				}
			}
			finally
			{
				FSharedResource.Done();
			}
			return Result;
		}

		public virtual void Clear()
		{
			FSharedResource.WaitToWrite();
			try
			{
				for (int i = Count - 1; i >= 0; i--)
					Remove(i);
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Collects into List (without copying) the stored CRLs that can tell Certificate's status:
		/// lists whose issuer is the certificate's issuer, or one of the CRL issuers that
		/// DistributionPoint names. When the list carries the URI it was taken from (Location) and
		/// the distribution point names URIs, the list must come from one of them.
		/// </summary>
		public void FindMatchingCRLs(TElX509Certificate Certificate, TElDistributionPoint DistributionPoint, ArrayList List)
		{
			FSharedResource.WaitToRead();
			try
			{
				for (int i = 0; i <= Count - 1; i++)
				{
					TElCertificateRevocationList Crl = GetCRL(i);
					if (IsMatchingCRL(Crl, Certificate, DistributionPoint))
						List.Add(Crl);
				}
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		protected internal static bool IsMatchingCRL(TElCertificateRevocationList Crl, TElX509Certificate Certificate, TElDistributionPoint DistributionPoint)
		{
			bool IssuerMatches = SBRDN.__Global.CompareRDN(Crl.Issuer, Certificate.IssuerRDN);
			if (!IssuerMatches && (DistributionPoint != null) && (DistributionPoint.CRLIssuer != null))
			{
				for (int j = 0; j <= DistributionPoint.CRLIssuer.Count - 1; j++)
				{
					TElGeneralName Name = DistributionPoint.CRLIssuer[j];
					if ((Name.NameType == TSBGeneralName.gnDirectoryName) && SBRDN.__Global.CompareRDN(Crl.Issuer, Name.DirectoryName))
					{
						IssuerMatches = true;
						break;
					}
				}
			}
			if (!IssuerMatches)
				return false;
			if ((DistributionPoint == null) || (DistributionPoint.Name == null) || SBStrUtils.__Global.StringIsEmpty(Crl.Location))
				return true;
			bool HasURI = false;
			for (int j = 0; j <= DistributionPoint.Name.Count - 1; j++)
			{
				TElGeneralName Name = DistributionPoint.Name[j];
				if (Name.NameType == TSBGeneralName.gnUniformResourceIdentifier)
				{
					HasURI = true;
					if (string.Equals(Name.UniformResourceIdentifier, Crl.Location, StringComparison.OrdinalIgnoreCase))
						return true;
				}
			}
			return !HasURI;
		}

		public int Count
		{
			get { return GetCount(); }
		}

		[System.Runtime.CompilerServices.IndexerName("CRLs")]
		public TElCertificateRevocationList this[int Index]
		{
			get { return GetCRL(Index); }
		}
	}

	/// <summary>
	/// A CRL storage kept in memory; it owns copies of what is added.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElMemoryCRLStorage : TElCustomCRLStorage
	{
		protected internal ArrayList FList;

		public TElMemoryCRLStorage(Component Owner) : base(Owner)
		{
			FList = new ArrayList();
		}

		public TElMemoryCRLStorage() : this((Component)null)
		{
		}

		public override void Destroy()
		{
			Clear();
			object Tmp = FList;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FList = (ArrayList)Tmp;
			base.Destroy();
		}

		protected override int GetCount()
		{
			return FList.Count;
		}

		protected override TElCertificateRevocationList GetCRL(int Index)
		{
			if ((Index < 0) || (Index >= FList.Count))
				throw new EElCRLStorageError("Index out of bounds");
			return (TElCertificateRevocationList)FList[Index];
		}

		/// <summary>
		/// Stores a copy made by Assign (which reads the list's encoding again, so it stops at
		/// the licence check like every CRL load). A null list is ignored and gives -1.
		/// </summary>
		public override int Add(TElCertificateRevocationList CRL)
		{
			if (CRL == null)
				return -1;
			TElCertificateRevocationList NewCRL = new TElCertificateRevocationList();
			try
			{
				NewCRL.Assign(CRL);
			}
			catch
			{
				NewCRL.Free();
				throw;
			}
			FSharedResource.WaitToWrite();
			try
			{
				return FList.Add(NewCRL);
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		public override void Remove(int Index)
		{
			FSharedResource.WaitToWrite();
			try
			{
				if ((Index < 0) || (Index >= FList.Count))
					throw new EElCRLStorageError("Index out of bounds");
				object Crl = FList[Index];
				FList.RemoveAt(Index);
				SBUtils.__Global.FreeAndNil(ref Crl);
			}
			finally
			{
				FSharedResource.Done();
			}
		}
	}

	/// <summary>
	/// Raised by the CRL storages.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElCRLStorageError : ESecureBlackboxError
	{
		public EElCRLStorageError(string AMessage) : base(AMessage)
		{
		}
	}
}
