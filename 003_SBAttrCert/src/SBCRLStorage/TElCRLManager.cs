using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;
using SBX509Ext;
using SBCRL;

namespace SBCRLStorage
{
	/// <summary>
	/// Fetches CRLs from one kind of location (a URI scheme, a directory); validators take them
	/// from their own pool or from the CRL manager's factories.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCRLRetriever : TSBControlBase
	{
		public TElCustomCRLRetriever(Component Owner) : base()
		{
		}

		public TElCustomCRLRetriever() : this((Component)null)
		{
		}

		/// <summary>
		/// True when this retriever can fetch from Location (a name of type NameType).
		/// </summary>
		public abstract bool Supports(TSBGeneralName NameType, string Location);

		/// <summary>
		/// Fetches the CRL at Location for ACertificate (issued by CACertificate); the caller owns
		/// the result. Null when nothing was got.
		/// </summary>
		public abstract TElCertificateRevocationList GetCRL(TElX509Certificate ACertificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location);
	}

	/// <summary>
	/// Makes CRL retrievers for the locations it supports; registered with the CRL manager.
	/// </summary>
	public abstract class TElCustomCRLRetrieverFactory
	{
		public abstract bool Supports(TSBGeneralName NameType, string Location);

		public abstract TElCustomCRLRetriever GetRetrieverInstance(object Validator);
	}

	/// <summary>
	/// The CRL cache shared by the validators: a memory CRL storage that keeps nothing while
	/// disabled.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLCacheStorage : TElMemoryCRLStorage
	{
		protected bool FEnabled;

		public TElCRLCacheStorage() : base()
		{
			FEnabled = true;
		}

		public override int Add(TElCertificateRevocationList CRL)
		{
			if (!FEnabled)
				return -1;
			return base.Add(CRL);
		}

		/// <summary>
		/// Drops the lists whose next update lies before Moment (lists without a next update
		/// stay).
		/// </summary>
		public void PurgeExpired(DateTime Moment)
		{
			FSharedResource.WaitToWrite();
			try
			{
				for (int i = Count - 1; i >= 0; i--)
				{
					DateTime NextUpdate = this[i].NextUpdate;
					if (!SBUtils.__Global.IsEmptyDateTime(NextUpdate) && (NextUpdate < Moment))
						Remove(i);
				}
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Switching the cache off empties it.
		/// </summary>
		public bool Enabled
		{
			get { return FEnabled; }
			set
			{
				FEnabled = value;
				if (!value)
					Clear();
			}
		}
	}

	/// <summary>
	/// Holds the CRL cache and the retriever factories, shared by all validators (see
	/// SBCRLStorage.__Global.CRLManagerAddRef).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLManager : TSBDisposableBase
	{
		private ArrayList FFactoryList;
		private TElCRLCacheStorage FCRLCache;

		public TElCRLManager() : base()
		{
			FFactoryList = new ArrayList();
			FCRLCache = new TElCRLCacheStorage();
		}

		public override void Destroy()
		{
			object Tmp = FCRLCache;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FCRLCache = (TElCRLCacheStorage)Tmp;
			Tmp = FFactoryList;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FFactoryList = (ArrayList)Tmp;
			base.Destroy();
		}

		/// <summary>
		/// A retriever from the first registered factory that supports the location, or null.
		/// </summary>
		public TElCustomCRLRetriever FindCRLRetriever(TSBGeneralName NameType, string Location, object Validator)
		{
			for (int i = 0; i <= FFactoryList.Count - 1; i++)
			{
				TElCustomCRLRetrieverFactory Factory = (TElCustomCRLRetrieverFactory)FFactoryList[i];
				if (Factory.Supports(NameType, Location))
					return Factory.GetRetrieverInstance(Validator);
			}
			return null;
		}

		public void RegisterCRLRetrieverFactory(TElCustomCRLRetrieverFactory Factory)
		{
			if (FFactoryList.IndexOf(Factory) < 0)
				FFactoryList.Add(Factory);
		}

		public void UnregisterCRLRetrieverFactory(TElCustomCRLRetrieverFactory Factory)
		{
			FFactoryList.Remove(Factory);
		}

		/// <summary>
		/// Drops the cached CRLs that are out of date now (UTC).
		/// </summary>
		public void PurgeExpiredCRLs()
		{
			FCRLCache.PurgeExpired(DateTime.UtcNow);
		}

		public TElCRLCacheStorage CRLCache
		{
			get { return FCRLCache; }
		}
	}

	/// <summary>
	/// The unit's shared CRL manager, counted by its users.
	/// </summary>
	public static class __Global
	{
		private static readonly TSBSharedInstance<TElCRLManager> G_CRLManager = new TSBSharedInstance<TElCRLManager>();

		/// <summary>
		/// The shared manager, made on first use; each call must be paired with a
		/// CRLManagerRelease.
		/// </summary>
		public static TElCRLManager CRLManagerAddRef()
		{
			return G_CRLManager.AddRef();
		}

		/// <summary>
		/// Frees the shared manager when its last user lets it go.
		/// </summary>
		public static void CRLManagerRelease()
		{
			G_CRLManager.Release();
		}
	}
}
