using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;

namespace SBCustomCertStorage
{
	/// <summary>
	/// A certificate storage kept in memory. It owns copies of what is added and frees them when
	/// they are removed.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElMemoryCertStorage : TElCustomCertStorage
	{
		protected internal ArrayList FCertificateList;

		public TElMemoryCertStorage(Component Owner) : base(Owner)
		{
			FCertificateList = new ArrayList();
		}

		public TElMemoryCertStorage() : this((Component)null)
		{
		}

		public override void Destroy()
		{
			Clear();
			object Tmp = FCertificateList;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FCertificateList = (ArrayList)Tmp;
			base.Destroy();
		}

		protected override int GetCount()
		{
			return FCertificateList.Count;
		}

		public override TElX509Certificate GetCertificates(int Index)
		{
			if ((Index < 0) || (Index >= FCertificateList.Count))
				throw new EElCertStorageError(SBCustomCertStorage.__Global.SB_CERT_STORAGE_ERROR_INDEX_OUT_OF_BOUNDS, "Index out of bounds");
			return (TElX509Certificate)FCertificateList[Index];
		}

		/// <summary>
		/// Stores a copy of Certificate that belongs to this storage (its CertStorage). The private
		/// key goes along only with CopyPrivateKey. A null certificate is ignored.
		/// </summary>
		public override void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true)
		{
			if (Certificate == null)
				return;
			TElX509Certificate NewCert = new TElX509Certificate((TSBComponentBase)null);
			NewCert.Assign(Certificate);
			if (CopyPrivateKey && Certificate.PrivateKeyExists && (Certificate.KeyMaterial != null))
				NewCert.SetKeyMaterial(Certificate.KeyMaterial);
			if (FCryptoProviderManager != null)
				NewCert.CryptoProviderManager = FCryptoProviderManager;
			NewCert.CertStorage = this;
			FSharedResource.WaitToWrite();
			try
			{
				FCertificateList.Add(NewCert);
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Takes the certificate out of the list and frees it.
		/// </summary>
		public override void Remove(int Index)
		{
			FSharedResource.WaitToWrite();
			try
			{
				if ((Index < 0) || (Index >= FCertificateList.Count))
					throw new EElCertStorageError(SBCustomCertStorage.__Global.SB_CERT_STORAGE_ERROR_INDEX_OUT_OF_BOUNDS, "Index out of bounds");
				object Cert = FCertificateList[Index];
				FCertificateList.RemoveAt(Index);
				FRebuildChains = true;
				SBUtils.__Global.FreeAndNil(ref Cert);
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// The stored certificates themselves, in order.
		/// </summary>
		public ArrayList CertificateList
		{
			get { return FCertificateList; }
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElCustomCertStorage.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();

			public MetaClass() : base()
			{
			}

			public static new MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElMemoryCertStorage); }
			}
		}

		public override TElCustomCertStorage.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
	}
}
