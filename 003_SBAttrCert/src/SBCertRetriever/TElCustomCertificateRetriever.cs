using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;
using SBX509Ext;

namespace SBCertRetriever
{
	/// <summary>
	/// Fetches a CA certificate from one kind of location (the CA issuers entry of a
	/// certificate's authority information access).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCertificateRetriever : TSBControlBase
	{
		public TElCustomCertificateRetriever(Component Owner) : base()
		{
		}

		public TElCustomCertificateRetriever() : this((Component)null)
		{
		}

		public abstract bool SupportsLocation(TSBGeneralName NameType, string Location);

		/// <summary>
		/// Fetches the certificate at Location that issued Certificate; the caller owns the
		/// result. Null when nothing was got.
		/// </summary>
		public abstract TElX509Certificate RetrieveCertificate(TElX509Certificate Certificate, TSBGeneralName NameType, string Location);
	}

	/// <summary>
	/// Makes certificate retrievers for the locations it supports; registered with the
	/// certificate retriever manager.
	/// </summary>
	public abstract class TElCustomCertificateRetrieverFactory
	{
		public abstract bool SupportsLocation(TSBGeneralName NameType, string Location);

		public abstract TElCustomCertificateRetriever GetRetrieverInstance(object Validator);
	}

	/// <summary>
	/// Keeps the registered factories in order and hands out a retriever from the first one that
	/// accepts a location.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCertificateRetrieverManager : TSBDisposableBase
	{
		private ArrayList FFactoryList;

		public TElCertificateRetrieverManager() : base()
		{
			FFactoryList = new ArrayList();
		}

		public override void Destroy()
		{
			object Tmp = FFactoryList;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FFactoryList = (ArrayList)Tmp;
			base.Destroy();
		}

		public TElCustomCertificateRetriever FindCertificateRetrieverByLocation(TSBGeneralName NameType, string Location, object Validator)
		{
			for (int i = 0; i <= FFactoryList.Count - 1; i++)
			{
				TElCustomCertificateRetrieverFactory Factory = (TElCustomCertificateRetrieverFactory)FFactoryList[i];
				if (Factory.SupportsLocation(NameType, Location))
					return Factory.GetRetrieverInstance(Validator);
			}
			return null;
		}

		public void RegisterCertificateRetrieverFactory(TElCustomCertificateRetrieverFactory Factory)
		{
			if (FFactoryList.IndexOf(Factory) < 0)
				FFactoryList.Add(Factory);
		}

		public void UnregisterCertificateRetrieverFactory(TElCustomCertificateRetrieverFactory Factory)
		{
			FFactoryList.Remove(Factory);
		}
	}

	/// <summary>
	/// The unit's shared certificate retriever manager, counted by its users.
	/// </summary>
	public static class __Global
	{
		private static readonly TSBSharedInstance<TElCertificateRetrieverManager> G_Manager = new TSBSharedInstance<TElCertificateRetrieverManager>();

		public static TElCertificateRetrieverManager CertificateRetrieverManagerAddRef()
		{
			return G_Manager.AddRef();
		}

		public static void CertificateRetrieverManagerRelease()
		{
			G_Manager.Release();
		}
	}
}
