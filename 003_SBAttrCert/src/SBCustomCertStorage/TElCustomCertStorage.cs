using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;
using SBCryptoProv;
using SBSharedResource;

namespace SBCustomCertStorage
{
	/// <summary>
	/// The base of the certificate storages: an indexed list of certificates behind a
	/// many-readers / one-writer lock. Descendants say how the certificates are kept (GetCount,
	/// GetCertificates, Add, Remove); searching, copying and clearing are done here on top of
	/// those.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCertStorage : TElBaseCertStorage
	{
		protected internal TElSharedResource FSharedResource;
		/// <summary>
		/// Set whenever the content changes, so chains built from the storage are rebuilt.
		/// </summary>
		protected internal bool FRebuildChains;
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

		public TElCustomCertStorage(Component Owner) : base()
		{
			FSharedResource = new TElSharedResource();
			FRebuildChains = true;
		}

		public TElCustomCertStorage() : this((Component)null)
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

		public abstract TElX509Certificate GetCertificates(int Index);

		/// <summary>
		/// Adds a copy of Certificate; CopyPrivateKey says whether its private key goes along.
		/// </summary>
		public abstract void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true);

		public abstract void Remove(int Index);

		/// <summary>
		/// The index of the first certificate equal to Certificate (same encoding), or -1.
		/// </summary>
		public virtual int IndexOf(TElX509Certificate Certificate)
		{
			int Result = -1;
			if (Certificate == null)
				return Result;
			FSharedResource.WaitToRead();
			try
			{
				for (int i = 0; i <= Count - 1; i++)
				{
					if (Certificate.Equals(GetCertificates(i)))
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

		/// <summary>
		/// Removes every certificate, from the last one down.
		/// </summary>
		public virtual void Clear()
		{
			FSharedResource.WaitToWrite();
			try
			{
				for (int i = Count - 1; i >= 0; i--)
					Remove(i);
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		public void BeginRead()
		{
			FSharedResource.WaitToRead();
		}

		public void EndRead()
		{
			FSharedResource.Done();
		}

		/// <summary>
		/// Searches from the start; returns the index of the first certificate Lookup accepts, or
		/// -1.
		/// </summary>
		public int FindFirst(TElCertificateLookup Lookup)
		{
			Lookup.LastIndex = -1;
			return FindNext(Lookup);
		}

		/// <summary>
		/// Goes on after the last match of Lookup; returns the next index Lookup accepts, or -1
		/// (and the next FindNext starts from the beginning again).
		/// </summary>
		public int FindNext(TElCertificateLookup Lookup)
		{
			int Result = -1;
			FSharedResource.WaitToRead();
			try
			{
				for (int i = Lookup.LastIndex + 1; i <= Count - 1; i++)
				{
					if (Lookup.IsMatching(GetCertificates(i)))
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
			Lookup.LastIndex = Result;
			return Result;
		}

		/// <summary>
		/// Collects into List (without copying) the stored certificates that can have issued
		/// Certificate (see IsIssuerCertificate).
		/// </summary>
		public void GetIssuerCertificates(TElX509Certificate Certificate, ArrayList List, bool UseKeyIdentifiers)
		{
			FSharedResource.WaitToRead();
			try
			{
				for (int i = 0; i <= Count - 1; i++)
				{
					TElX509Certificate Cert = GetCertificates(i);
					if (SBCustomCertStorage.__Global.IsIssuerCertificate(Certificate, Cert, UseKeyIdentifiers))
						List.Add(Cert);
				}
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Adds a copy of each certificate to Storage (with private keys); this storage is left as
		/// it is.
		/// </summary>
		public void ExportTo(TElCustomCertStorage Storage)
		{
			FSharedResource.WaitToRead();
			try
			{
				for (int i = 0; i <= Count - 1; i++)
					Storage.Add(GetCertificates(i), true);
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Adds a copy of each certificate of Chain that this storage does not hold yet.
		/// </summary>
		public void ImportFrom(TElX509CertificateChain Chain, bool CopyPrivateKey)
		{
			if (Chain == null)
				return;
			for (int i = 0; i <= Chain.Count - 1; i++)
			{
				if (IndexOf(Chain[i]) < 0)
					Add(Chain[i], CopyPrivateKey);
			}
		}

		public int Count
		{
			get { return GetCount(); }
		}

		[System.Runtime.CompilerServices.IndexerName("Certificates")]
		public TElX509Certificate this[int Index]
		{
			get { return GetCertificates(Index); }
		}

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass()
			{
			}

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public virtual Type ActualType
			{
				get { return typeof(TElCustomCertStorage); }
			}
		}

		public virtual TElCustomCertStorage.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
	}
}
