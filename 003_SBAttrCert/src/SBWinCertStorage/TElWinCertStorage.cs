using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using SBUtils;
using SBX509;
using SBStringList;
using SBCustomCertStorage;

namespace SBWinCertStorage
{
	/// <summary>
	/// A certificate storage over the system's certificate stores named in SystemStores (the
	/// current user's view: "Root", "CA", "My", "Disallowed" ...). The stores are read through
	/// the framework's X509Store (CryptoAPI on Windows; under Mono its own per-user stores), a
	/// store that does not exist counts as empty. The certificates are read when
	/// PreloadCertificates is called.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElWinCertStorage : TElCustomCertStorage
	{
		private const int SB_CERT_STORAGE_ERROR_READONLY = 4;
		private const int SB_CERT_STORAGE_ERROR_NO_STORES = 5;

		protected TElStringList FSystemStores;
		protected bool FReadOnly;
		protected ArrayList FList;
		/// <summary>
		/// The system store each certificate of FList was read from (same positions).
		/// </summary>
		protected ArrayList FStoreNames;

		public TElWinCertStorage(Component Owner) : base(Owner)
		{
			FList = new ArrayList();
			FStoreNames = new ArrayList();
			FSystemStores = new TElStringList();
		}

		public TElWinCertStorage() : this((Component)null)
		{
		}

		public override void Destroy()
		{
			ClearInfo();
			object Tmp = FSystemStores;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FSystemStores = (TElStringList)Tmp;
			base.Destroy();
		}

		protected void ClearInfo()
		{
			FSharedResource.WaitToWrite();
			try
			{
				for (int i = 0; i <= FList.Count - 1; i++)
					((TElX509Certificate)FList[i]).Free();
				FList.Clear();
				FStoreNames.Clear();
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		private static X509Store OpenStore(string Name, bool ReadOnly)
		{
			X509Store Store = new X509Store(Name, StoreLocation.CurrentUser);
			try
			{
				Store.Open(ReadOnly ? (OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly) : OpenFlags.ReadWrite);
			}
			catch
			{
				Store.Close();
				return null;
			}
			return Store;
		}

		/// <summary>
		/// Reads the certificates of every store in SystemStores again.
		/// </summary>
		public void PreloadCertificates()
		{
			ClearInfo();
			FSharedResource.WaitToWrite();
			try
			{
				for (int i = 0; i <= FSystemStores.Count - 1; i++)
				{
					X509Store Store = OpenStore(FSystemStores[i], true);
					if (Store == null)
						continue;
					try
					{
						foreach (X509Certificate2 Item in Store.Certificates)
						{
							TElX509Certificate Cert = new TElX509Certificate((TSBComponentBase)null);
							try
							{
								Cert.LoadFromBuffer(Item.RawData);
							}
							catch (Exception E)
							{
								if (SBUtils.__Global.DefaultExceptionHandler(E))
									throw;
								Cert.Free();
								continue;
							}
							Cert.StorageName = FSystemStores[i];
							Cert.CertStorage = this;
							FList.Add(Cert);
							FStoreNames.Add(FSystemStores[i]);
						}
					}
					finally
					{
						Store.Close();
					}
				}
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		protected override int GetCount()
		{
			return FList.Count;
		}

		public override TElX509Certificate GetCertificates(int Index)
		{
			if ((Index < 0) || (Index >= FList.Count))
				throw new EElCertStorageError(SBCustomCertStorage.__Global.SB_CERT_STORAGE_ERROR_INDEX_OUT_OF_BOUNDS, SBWinCertStorage.__Global.SIndexOutOfBounds);
			return (TElX509Certificate)FList[Index];
		}

		/// <summary>
		/// Puts Certificate into the first store of SystemStores (its private key is not
		/// carried) and lists it.
		/// </summary>
		public override void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true)
		{
			if (FReadOnly)
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_READONLY, "Cannot modify - storage is in ReadOnly mode");
			if (FSystemStores.Count == 0)
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_NO_STORES, SBWinCertStorage.__Global.SNoStoresSpecified);
			X509Store Store = OpenStore(FSystemStores[0], false);
			if (Store == null)
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_NO_STORES, SBWinCertStorage.__Global.SFailedToOpenStore);
			try
			{
				Store.Add(new X509Certificate2(Certificate.CertificateBinary));
			}
			catch (Exception E)
			{
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_NO_STORES, SBWinCertStorage.__Global.SFailedToAddCertificate + E.Message);
			}
			finally
			{
				Store.Close();
			}
			TElX509Certificate NewCert = new TElX509Certificate((TSBComponentBase)null);
			NewCert.Assign(Certificate);
			NewCert.StorageName = FSystemStores[0];
			NewCert.CertStorage = this;
			FSharedResource.WaitToWrite();
			try
			{
				FList.Add(NewCert);
				FStoreNames.Add(FSystemStores[0]);
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Deletes the certificate from the system store it was read from.
		/// </summary>
		public override void Remove(int Index)
		{
			if (FReadOnly)
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_READONLY, "Cannot modify - storage is in ReadOnly mode");
			TElX509Certificate Cert = GetCertificates(Index);
			X509Store Store = OpenStore((string)FStoreNames[Index], false);
			if (Store == null)
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_NO_STORES, SBWinCertStorage.__Global.SUnableToDeleteCertificate);
			try
			{
				Store.Remove(new X509Certificate2(Cert.CertificateBinary));
			}
			finally
			{
				Store.Close();
			}
			FSharedResource.WaitToWrite();
			try
			{
				FList.RemoveAt(Index);
				FStoreNames.RemoveAt(Index);
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}
			Cert.Free();
		}

		/// <summary>
		/// The names of the system stores to read.
		/// </summary>
		public TElStringList SystemStores
		{
			get { return FSystemStores; }
		}

		/// <summary>
		/// A read-only storage refuses Add and Remove.
		/// </summary>
		public bool ReadOnly
		{
			get { return FReadOnly; }
			set { FReadOnly = value; }
		}
	}
}
