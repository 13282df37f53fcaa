/*
 * Exposes the certificates held in one or more macOS keychains as a TElCustomCertStorage, calling
 * Core Foundation and Security framework functions through TElAppleCommon. Open turns each path in
 * Keychains into an opened keychain reference and collects that keychain's certificate references
 * into FCertRefs, recording in FKeychainIndexes the path position each came from. FList holds
 * TElX509Certificate objects at the same indexes, built lazily by GetCertificates. Add, ClearAll
 * and Refresh change the keychains and then reopen, Remove shifts all three parallel arrays in
 * place, and FSharedResource guards them. Static helpers, forwarded to the nested MetaClass
 * singleton, list, create and delete keychains and edit the user's keychain search list.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBAppleCommon;
using SBStrUtils;
using SBUtils;
using SBCustomCertStorage;
using SBX509;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBStringList;
using SBThreading;

namespace SBAppleCertStorage
{
	/// <summary>
	/// Most members first check SBAppleCommon.__Global.Initialized and throw code
	/// SB_CERT_STORAGE_APPLE_NOT_SUPPORTED when it is false. Certificate state lives in three
	/// arrays kept index-aligned: FCertRefs (native references), FList (cached objects or null) and
	/// FKeychainIndexes (which Keychains entry each reference came from).
	/// </summary>
	public class TElAppleCertStorage : TElCustomCertStorage
	{
		/// <summary>
		/// Storage error codes passed as the first argument of EElCertStorageError. errNoResult,
		/// errNoKeyPassword and errNoKey go in the slot that otherwise carries an OSStatus, so a
		/// caller can tell "the call succeeded but returned nothing" apart from a framework status
		/// code.
		/// </summary>
		private const int SB_CERT_STORAGE_ERROR_INDEX_OUT_OF_BOUNDS = 1;
		private const int errNoResult = 3;
		private const int SB_CERT_STORAGE_ERROR_READONLY = 4;
		private const int errNoKeyPassword = 5;
		private const int SB_CERT_STORAGE_KEY_NOT_FOUND = 6;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_CLEAR_KEYCHAIN = 7;
		private const int errNoKey = 8;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN = 9;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_SET_CERT_AS_TRUSTED = 10;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_REMOVE_ITEM = 11;
		private const int SB_CERT_STORAGE_APPLE_BINDING_FAILED = 12;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_EXPORT_CERT_AND_KEY = 13;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_GET_CERTIFICATES = 15;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_GET_KEYCHAINS = 16;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST = 17;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN = 18;
		private const int SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN = 19;
		private const int SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN = 20;
		private const int SB_CERT_STORAGE_APPLE_NOT_SUPPORTED = 100;

		/// <summary>
		/// Stored in BelongsTo of every certificate object GetCertificates builds, marking it as
		/// loaded from a keychain.
		/// </summary>
		private const int BT_APPLE_KEYCHAIN = 32;

		/// <summary>
		/// Security framework status meaning no matching item; Open and ClearAll treat it as an
		/// empty result rather than a failure.
		/// </summary>
		private const int errSecItemNotFound = -25300;
		/// <summary>
		/// Flag and expected result for CFStringCompare in ExportWithPrivateKey, where subject
		/// summaries are compared ignoring case.
		/// </summary>
		private const uint kCFCompareCaseInsensitive = 1;
		private const int kCFCompareEqualTo = 0;
		/// <summary>
		/// Value written into the version field of the key import/export parameter struct before
		/// SecItemExport.
		/// </summary>
		private const uint SEC_KEY_IMPORT_EXPORT_PARAMS_VERSION = 1;

		/// <summary>
		/// Keychain file paths to load; Open walks them in order and their positions are what
		/// FKeychainIndexes records.
		/// </summary>
		private TElStringList FKeychains;
		/// <summary>
		/// Cache of certificate objects, one slot per entry of FCertRefs; a null slot means the
		/// object has not been built yet.
		/// </summary>
		private TSBDisposableObjectList FList;
		/// <summary>
		/// One opened keychain reference per path that Open processed, in the order of FKeychains;
		/// ClearAll and ExportWithPrivateKey use them as search lists.
		/// </summary>
		private IntPtr[] FKeychainsRefs;
		/// <summary>
		/// For each certificate index, the position in FKeychains of the keychain it was found in
		/// (boxed ints).
		/// </summary>
		private ArrayList FKeychainIndexes;
		/// <summary>
		/// Certificate references returned by the keychain query; ClearInfo releases each with
		/// FreeCF and Remove releases the one it drops.
		/// </summary>
		private IntPtr[] FCertRefs;
		private TElCustomCryptoProvider FCryptoProvider;
		private bool FReadOnly;
		/// <summary>
		/// Background trust evaluation thread started by EvaluateTrust; ClearInfo and Remove stop
		/// it before changing the arrays.
		/// </summary>
		private TElThread FEvThread;
		private TElEvaluationResultEvent FOnEvaluationResult;
		/// <summary>
		/// Password used to wrap the certificate and key as PFX in InternalAdd; cleared after a
		/// successful import with key and on every ClearInfo.
		/// </summary>
		private string FLastPassword;

		/// <summary>
		/// Picks the crypto provider for newly built certificate objects: the one set through
		/// CryptoProvider, or the built-in provider when that is null.
		/// </summary>
		private TElCustomCryptoProvider GetSuitableCryptoProvider()
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");
			TElCustomCryptoProvider result;
			if (FCryptoProvider != null)
				result = FCryptoProvider;
			else
				result = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider();
			return result;
		}

		/// <summary>
		/// The storage keeps its own FKeychains instance and assigns Value's entries into it;
		/// because the constructor subscribed HandleKeychainsChange to FKeychains.OnChange, a
		/// change raised there reopens the storage.
		/// </summary>
		private void SetKeychains(TElStringList Value)
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");
			FKeychains.Assign(Value);
		}

		/// <summary>
		/// Rebuilds all certificate state from the paths in FKeychains. Each path is opened,
		/// checked with SecKeychainGetStatus and queried for all of its certificates; the results
		/// are appended to FCertRefs with the path's position in FKeychainIndexes. A failure for
		/// one path stops the loop and rethrows, leaving the keychains processed so far loaded.
		/// FList is then padded to the certificate count so GetCertificates can fill slots on
		/// demand.
		/// </summary>
		protected void Open()
		{
			IntPtr res;
			int err;
			IntPtr searchReturnAllCertsDict;
			IntPtr keyCallbacks;
			IntPtr valueCallbacks, arrayCallbacks;
			IntPtr pwd, searchListCF;
			int count;
			int i, j;
			int index;
			IntPtr kch = IntPtr.Zero, kchStatus;
			byte[] buf = null;
			
			// Runs before WaitToWrite, since ClearInfo takes and releases the same FSharedResource
			// lock itself.
			ClearInfo();
			// With no paths the storage stays empty; ClearInfo has already reset the arrays and
			// set FRebuildChains.
			if (FKeychains.Count == 0)
				return;

			FSharedResource.WaitToWrite();
			pwd = IntPtr.Zero;
			searchListCF = IntPtr.Zero;
			try
			{
				keyCallbacks = TElAppleCommon.SB_kCFTypeDictionaryKeyCallBacks();
				valueCallbacks = TElAppleCommon.SB_kCFTypeDictionaryValueCallBacks();
				
				arrayCallbacks = TElAppleCommon.SB_kCFTypeArrayCallBacks();
				int fvLim__ = FKeychains.Count - 1;
				for (i = 0; i <= fvLim__; i++)
				{
					try
					{
						// The buffer from the previous iteration is freed first, so only the last
						// one is left for the finally block; FreeHGlobal on IntPtr.Zero does
						// nothing, which covers the first pass.
						Marshal.FreeHGlobal(pwd);
						kch = IntPtr.Zero;
						// The path is converted by ConvertToSecString and copied into unmanaged
						// memory, which is what the open call reads.
						buf = TElAppleCommon.ConvertToSecString(FKeychains[i]);
						pwd = Marshal.AllocHGlobal(buf != null ? (int)(buf).Length : 0);
						Marshal.Copy(buf, 0, pwd, buf != null ? (int)(buf).Length : 0);
						err = TElAppleCommon.SB_SecKeychainOpen(pwd, ref kch);
						// Both a nonzero status and a null reference count as failure; the null
						// case is reported with errNoResult in place of a status.
						if ((err != 0) || (kch == IntPtr.Zero))
						{
							if (err != 0)
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, err, "Failed to open keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
							else
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, errNoResult, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
						// The status call serves as a check that the keychain can actually be
						// reached; a zero status value is also treated as failure.
						kchStatus = IntPtr.Zero;
						err = TElAppleCommon.SB_SecKeychainGetStatus(kch, ref kchStatus);
						if ((err != 0) || (kchStatus == IntPtr.Zero))
						{
							if (err != 0)
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, err, "Failed to open keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
							else
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, errNoResult, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
						
						// The reference is appended before the query so the catch block below can
						// pop it again when only the certificate query fails.
						index = (FKeychainsRefs != null ? (int)FKeychainsRefs.Length : 0);
						SBUtils.__Global.SetLength(ref FKeychainsRefs, index + 1);
						FKeychainsRefs[index] = kch;
						
						// A one-element search list limits the query to this keychain, which is
						// what lets index i be recorded for every certificate it returns.
						searchListCF = TElAppleCommon.SB_CFArrayCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 1, arrayCallbacks);
						TElAppleCommon.SB_CFArrayAppendValue(searchListCF, kch);
						
						res = IntPtr.Zero;
						// Query: class certificate, all matches, return references, searched only
						// in searchListCF; capacity 4 matches the four keys added.
						searchReturnAllCertsDict = TElAppleCommon.SB_CFDictionaryCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 4, keyCallbacks, valueCallbacks);
						TElAppleCommon.SB_CFDictionaryAddValue(searchReturnAllCertsDict, TElAppleCommon.SB_kSecClass(), TElAppleCommon.SB_kSecClassCertificate());
						TElAppleCommon.SB_CFDictionaryAddValue(searchReturnAllCertsDict, TElAppleCommon.SB_kSecMatchLimit(), TElAppleCommon.SB_kSecMatchLimitAll());
						TElAppleCommon.SB_CFDictionaryAddValue(searchReturnAllCertsDict, TElAppleCommon.SB_kSecReturnRef(), TElAppleCommon.SB_kCFBooleanTrue());
						TElAppleCommon.SB_CFDictionaryAddValue(searchReturnAllCertsDict, TElAppleCommon.SB_kSecMatchSearchList(), searchListCF);
						err = TElAppleCommon.SB_SecItemCopyMatching(searchReturnAllCertsDict, ref res);
						// The query dictionary is released right away; searchListCF is still
						// needed until the end of the iteration or the catch block.
						TElAppleCommon.FreeCF(searchReturnAllCertsDict);
						searchReturnAllCertsDict = IntPtr.Zero;
						// Trace: err = -25300 with res null means an empty keychain; neither throw
						// fires and the keychain stays in FKeychainsRefs with no certificates. err
						// = 0 with res null throws errNoResult; any other nonzero err throws with
						// that status.
						if ((err != 0) || (res == IntPtr.Zero))
						{
							if ((err != 0) && (err != errSecItemNotFound))
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_GET_CERTIFICATES, err, "Failed to get certificates due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
							else if ((err != errSecItemNotFound) && (res == IntPtr.Zero))
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_GET_CERTIFICATES, errNoResult, "Failed to get certificates due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
						else
						{
							// Example: keychain 0 holding two certificates and keychain 1 holding
							// one give FCertRefs [a0, a1, b0] and FKeychainIndexes [0, 0, 1].
							// ClearInfo later releases each stored reference with FreeCF.
							count = TElAppleCommon.SB_CFArrayGetCount(res);
							for (j = 0; j <= count - 1; j++)
							{
								index = (FCertRefs != null ? (int)FCertRefs.Length : 0);
								SBUtils.__Global.SetLength(ref FCertRefs, index + 1);
								FCertRefs[index] = TElAppleCommon.SB_CFArrayGetValueAtIndex(res, j);
								FKeychainIndexes.Add(i);
							}
						}
						TElAppleCommon.FreeCF(searchListCF);
						searchListCF = IntPtr.Zero;
					}
					catch (EElCertStorageError on_Err)
					{
						// Only a failed certificate query leaves a reference already appended to
						// FKeychainsRefs, so only then is the last slot cleared and the array
						// shortened by one; kch itself is released below in every case before
						// rethrowing.
						if (on_Err.ErrorCode == SB_CERT_STORAGE_APPLE_CANNOT_GET_CERTIFICATES)
						{
							index = (FKeychainsRefs != null ? (int)FKeychainsRefs.Length : 0);
							FKeychainsRefs[index - 1] = IntPtr.Zero;
							SBUtils.__Global.SetLength(ref FKeychainsRefs, index - 1);
						}
						TElAppleCommon.FreeCF(kch);
						kch = IntPtr.Zero;
						TElAppleCommon.FreeCF(searchListCF);
						searchListCF = IntPtr.Zero;
						throw;
					}
				}
				// FList gets one null slot per certificate reference, so FList.Count equals
				// FCertRefs length after a successful Open.
				while (FList.Count < (FCertRefs != null ? (int)FCertRefs.Length : 0))
					FList.Add(null);
				FRebuildChains = true;
			}
			finally 
			{
				// Frees the last path buffer and releases the write lock whether the loop finished
				// or threw.
				Marshal.FreeHGlobal(pwd);
				FSharedResource.Done();
			}
		}
		
		/// <summary>
		/// Drops all loaded state: stops the evaluation thread, then under the write lock frees
		/// cached certificate objects, releases every certificate and keychain reference and
		/// empties the arrays. The loop bound is FList.Count while it reads FCertRefs at the same
		/// index, which relies on Open's padding and Remove's paired removal keeping the two the
		/// same length.
		/// </summary>
		protected void ClearInfo()
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");
			// Terminate and then WaitFor, so the thread has finished with its certificate
			// reference before the references are released below.
			if (FEvThread != null)
			{
				FEvThread.Terminate();
				FEvThread.WaitFor();
				FEvThread = null;
			}
			
			FSharedResource.WaitToWrite();
			try
			{
				int i;
				int fvLim__ = FList.Count - 1;
				for (i = 0; i <= fvLim__; i++)
				{
					if (FList[i] != null)
						(FList[i] as TElX509Certificate).Free();
					TElAppleCommon.FreeCF(FCertRefs[i]);
				}
				int fvLim___ = (FKeychainsRefs != null ? (int)FKeychainsRefs.Length : 0) - 1;
				for (i = 0; i <= fvLim___; i++)
					TElAppleCommon.FreeCF(FKeychainsRefs[i]);
				FKeychainsRefs = new IntPtr[(0)];
				FCertRefs = new IntPtr[(0)];
				FList.Clear();
				FKeychainIndexes.Clear();
				FRebuildChains = true;
				// Clearing the password here means every reopen, including the one at the end of
				// InternalAdd, discards it.
				FLastPassword = "";
			}
			finally 
			{
				FSharedResource.Done();
			}
		}
		
		/// <summary>
		/// Sender is ignored; any change leads to a full reopen of every keychain in FKeychains.
		/// </summary>
		protected void HandleKeychainsChange(Object Sender)
		{
			Open();
		}
		
		/// <summary>
		/// Adds one certificate to the keychain at keychainPath. With CopyPrivateKey and a
		/// certificate that has a key, it adds the certificate alone, deletes it again by
		/// reference, exports certificate and key as PFX under FLastPassword and imports that
		/// PKCS#12 into the keychain. Otherwise it adds the bare certificate and, when asked,
		/// checks that an identity with an existing key can be formed. setTrusted sets user-domain
		/// trust settings in both paths. Success ends with a reopen of all listed keychains.
		/// </summary>
		protected void InternalAdd(TElX509Certificate Certificate, string keychainPath, bool CopyPrivateKey, bool setTrusted, bool BindToExistingPrivateKey)
		{
			int err;
			IntPtr cref, cert, cmpRef, certDataCF, kr, result1, cfItmsArr, identityRef, dict, pwdCF, certTmp, accessRef, descrCF;
			IntPtr keyCallbacks, valueCallbacks;
			int certSize;
			byte[] tmp = null;
			byte[] buf;
			int count;
			SBAppleCommon.SB_SecTrustSettingsDomain domain;
			
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

			SBUtils.__Global.CheckLicenseKey();
			// FRebuildChains is set before the read-only check, so even a rejected call marks
			// chains for rebuilding.
			FRebuildChains = true;
			if (FReadOnly)
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_READONLY, "Cannot modify - storage is in ReadOnly mode");
			
			result1 = IntPtr.Zero;
			certTmp = IntPtr.Zero;
			cert = IntPtr.Zero;
			certDataCF = IntPtr.Zero;
			cfItmsArr = IntPtr.Zero;
			identityRef = IntPtr.Zero;
			cref = IntPtr.Zero;
			cmpRef = IntPtr.Zero;
			kr = IntPtr.Zero;
			accessRef = IntPtr.Zero;
			
			bool res;
			IntPtr kcRef = IntPtr.Zero, kcStatus;
			try
			{
				// kcRef holds the converted path bytes in unmanaged memory; it is freed in the
				// finally block.
				buf = TElAppleCommon.ConvertToSecString(keychainPath);
				kcRef = Marshal.AllocHGlobal(buf != null ? (int)(buf).Length : 0);
				Marshal.Copy(buf, 0, kcRef, buf != null ? (int)(buf).Length : 0);
				err = TElAppleCommon.SB_SecKeychainOpen(kcRef, ref kr);
				if ((err != 0) || (kr == IntPtr.Zero))
				{
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, err, "Failed to open keychain due to Apple Security Framework error: "+TElAppleCommon.GetOSStatusString(err));
					else
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, errNoResult, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
				}
				kcStatus = IntPtr.Zero;
				// As in Open, a failing status call or a zero status value means the keychain
				// cannot be used, and nothing is added.
				err = TElAppleCommon.SB_SecKeychainGetStatus(kr, ref kcStatus);
				if ((err != 0) || (kcStatus == IntPtr.Zero))
				{
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, err, "Failed to open keychain due to Apple Security Framework error: "+ TElAppleCommon.GetOSStatusString(err));
					else
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, errNoResult, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
				}
				
				keyCallbacks = TElAppleCommon.SB_kCFTypeDictionaryKeyCallBacks();
				valueCallbacks = TElAppleCommon.SB_kCFTypeDictionaryValueCallBacks();
				if (CopyPrivateKey && Certificate.PrivateKeyExists)
				{
					// An empty FLastPassword stops the key path before anything is written to the
					// keychain, reported with errNoKeyPassword.
					if (SBStrUtils.__Global.StringIsEmpty(FLastPassword))
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, errNoKeyPassword, "Failed to add certificate to keychain due to Apple Security Framework error: Only password protected private keys allowed");

					// The DER bytes are copied to unmanaged memory and wrapped in CFData, from
					// which the Security framework certificate object is built.
					certDataCF = Marshal.AllocHGlobal(Certificate.CertificateSize);
					Marshal.Copy(Certificate.CertificateBinary, 0, certDataCF, Certificate.CertificateSize);
					certSize = Certificate.CertificateSize;
					
					cref = TElAppleCommon.SB_CFDataCreate(TElAppleCommon.SB_kCFAllocatorDefault(), certDataCF, certSize);
					if (cref == IntPtr.Zero)
						throw new EElCertStorageError(errNoResult, "No result objects from Apple Security Framework API");
						
					cert = TElAppleCommon.SB_SecCertificateCreateWithData(TElAppleCommon.SB_kCFAllocatorDefault(), cref);
					if (cert == IntPtr.Zero)
						throw new EElCertStorageError(errNoResult, "No result objects from Apple Security Framework API");
					
					err = TElAppleCommon.SB_SecCertificateAddToKeychain(cert, kr);
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, err, "Failed to add certificate to keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
					
					// The certificate just added is deleted again by its own reference; the
					// PKCS#12 import further down then puts it back together with its key.
					dict = TElAppleCommon.SB_CFDictionaryCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 2, keyCallbacks, valueCallbacks);
					TElAppleCommon.SB_CFDictionaryAddValue(dict, TElAppleCommon.SB_kSecClass(), TElAppleCommon.SB_kSecClassCertificate());
					TElAppleCommon.SB_CFDictionaryAddValue(dict, TElAppleCommon.SB_kSecValueRef(), cert);
					
					err = TElAppleCommon.SB_SecItemDelete(dict);
					TElAppleCommon.FreeCF(dict);
					dict = IntPtr.Zero;
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, err, "Failed to add certificate to keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
					
					// These objects are released and zeroed here, so the finally block's FreeCF
					// calls see IntPtr.Zero for them on this path.
					TElAppleCommon.FreeCF(cref);
					cref = IntPtr.Zero;
					TElAppleCommon.FreeCF(cert);
					cert = IntPtr.Zero;
					Marshal.FreeHGlobal(certDataCF);
					certDataCF = IntPtr.Zero;
					
					// Two-pass PFX export: the first call, with an empty buffer and certSize 0, is
					// used to learn the needed size in certSize; a size still 0 means no key could
					// be written and errNoKey is thrown.
					certSize = 0;
					
					SBUtils.__Global.SetLength(ref tmp, certSize);
					Certificate.SaveToBufferPFX(ref tmp, 0, ref certSize, FLastPassword);

					if (certSize == 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, errNoKey, "Failed to add certificate to keychain due to Apple Security Framework error: Failed to retrieve certificate private key");

					// The second call fills a buffer of the reported size, and the final SetLength
					// trims it to the length actually written.
					SBUtils.__Global.SetLength(ref tmp, certSize);
					Certificate.SaveToBufferPFX(ref tmp, 0, ref certSize, FLastPassword);
					SBUtils.__Global.SetLength(ref tmp, certSize);
					
					certDataCF = Marshal.AllocHGlobal(certSize);
					Marshal.Copy(tmp, 0, certDataCF, certSize);
					cref = TElAppleCommon.SB_CFDataCreate(TElAppleCommon.SB_kCFAllocatorDefault(), certDataCF, certSize);
					
					if (cref == IntPtr.Zero)
						throw new EElCertStorageError(errNoResult, "No result objects from Apple Security Framework API");
					// Import options: the passphrase, the target keychain and an access object;
					// capacity 0 lets the dictionary grow as needed.
					dict = TElAppleCommon.SB_CFDictionaryCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 0, keyCallbacks, valueCallbacks);
					pwdCF = TElAppleCommon.SB_CFSTR(FLastPassword);
					TElAppleCommon.SB_CFDictionaryAddValue(dict, TElAppleCommon.SB_kSecImportExportPassphrase(), pwdCF);
					TElAppleCommon.SB_CFDictionaryAddValue(dict, TElAppleCommon.SB_kSecImportExportKeychain(), kr);
					// The access object is described with the certificate subject's common name.
					descrCF = TElAppleCommon.SB_CFSTR(Certificate.SubjectName.CommonName);
					err = TElAppleCommon.SB_SecAccessCreate(descrCF, IntPtr.Zero, ref accessRef);
					if ((err != 0) || (accessRef == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, err, "Failed to add certificate to keychain due to Apple Security Framework error: in SecAccessCreate: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, errNoResult, "Failed to add certificate to keychain due to Apple Security Framework error: in SecAccessCreate: No result objects from Apple Security Framework API");
					}
					
					TElAppleCommon.SB_CFDictionaryAddValue(dict, TElAppleCommon.SB_kSecImportExportAccess(), accessRef);
					err = TElAppleCommon.SB_SecPKCS12Import(cref, dict, ref result1);
					TElAppleCommon.FreeCF(dict);
					dict = IntPtr.Zero;
					// The import is treated as failed on a nonzero status, a null result, or an
					// empty result array.
					if ((err != 0) || (result1 == IntPtr.Zero) || (TElAppleCommon.SB_CFArrayGetCount(result1) == 0))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, err, "Failed to add certificate to keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, errNoResult, "Failed to add certificate to keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
					
					// Only the first imported item is used; from it come the first certificate of
					// its chain (certTmp) and its identity. Both come from Get calls and are not
					// released separately.
					cmpRef = TElAppleCommon.SB_CFArrayGetValueAtIndex(result1, 0);
					
					count = 0;
					res = TElAppleCommon.SB_CFDictionaryGetValueIfPresent(cmpRef, TElAppleCommon.SB_kSecImportItemCertChain(), ref cfItmsArr);
					if (res)
						count = TElAppleCommon.SB_CFArrayGetCount(cfItmsArr);
					
					if (count > 0)
						certTmp = TElAppleCommon.SB_CFArrayGetValueAtIndex(cfItmsArr, 0);
					else
						certTmp = IntPtr.Zero;
					
					res = TElAppleCommon.SB_CFDictionaryGetValueIfPresent(cmpRef, TElAppleCommon.SB_kSecImportItemIdentity(), ref identityRef);
					
					// All three values must be present; a missing chain, empty chain or missing
					// identity throws errNoResult.
					if ((cfItmsArr == IntPtr.Zero) || (certTmp == IntPtr.Zero) || identityRef == IntPtr.Zero)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, errNoResult, "Failed to add certificate to keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					
					// Trust is set on certTmp, the first certificate of the imported chain, in the
					// user trust domain with no settings dictionary.
					if (setTrusted)
					{
						domain = SBAppleCommon.SB_SecTrustSettingsDomain.SB_kSecTrustSettingsDomainUser;
						err = TElAppleCommon.SB_SecTrustSettingsSetTrustSettings(certTmp, domain, IntPtr.Zero);
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_SET_CERT_AS_TRUSTED, err, "Failed to set certificate as trusted due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
					}

					// After a successful import the password is cleared, so each further key
					// import needs LastPassword set again.
					FLastPassword = "";
				}
				else
				{
					// Certificate-only path: same CFData and certificate creation as above, but
					// the certificate stays in the keychain.
					certDataCF = Marshal.AllocHGlobal(Certificate.CertificateSize);
					Marshal.Copy(Certificate.CertificateBinary, 0, certDataCF, Certificate.CertificateSize);
					certSize = Certificate.CertificateSize;
					
					cref = TElAppleCommon.SB_CFDataCreate(TElAppleCommon.SB_kCFAllocatorDefault(), certDataCF, certSize);
					if (cref == IntPtr.Zero)
						throw new EElCertStorageError(errNoResult, "No result objects from Apple Security Framework API");
						
					cert = TElAppleCommon.SB_SecCertificateCreateWithData(TElAppleCommon.SB_kCFAllocatorDefault(), cref);
					if (cert == IntPtr.Zero)
						throw new EElCertStorageError(errNoResult, "No result objects from Apple Security Framework API");
					
					err = TElAppleCommon.SB_SecCertificateAddToKeychain(cert, kr);
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_ADD_CERT_TO_KEYCHAIN, err, "Failed to add certificate to keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
					
					if (setTrusted)
					{
						domain = SBAppleCommon.SB_SecTrustSettingsDomain.SB_kSecTrustSettingsDomainUser;
						err = TElAppleCommon.SB_SecTrustSettingsSetTrustSettings(cert, domain, IntPtr.Zero);
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_SET_CERT_AS_TRUSTED, err, "Failed to set certificate as trusted due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
					}
					
					// Binding asks for an identity from this keychain for the added certificate;
					// on failure the certificate stays added and
					// SB_CERT_STORAGE_APPLE_BINDING_FAILED is thrown.
					if (BindToExistingPrivateKey)
					{
						err = TElAppleCommon.SB_SecIdentityCreateWithCertificate(kr, cert, ref identityRef);
						if ((err != 0) || (identityRef == IntPtr.Zero))
						{
							if (err != 0)
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_BINDING_FAILED, err, "Binding to existing private key failed due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
							else
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_BINDING_FAILED, errNoResult, "Binding to existing private key failed due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
				}
				
				// StorageName is set only once every step above has succeeded.
				Certificate.StorageName = keychainPath;
			}
			finally
			{
				// Release step: on the certificate-only path cert and identityRef were created or
				// copied here and are released. On the key path cert was already released and
				// identityRef, certTmp, cfItmsArr and cmpRef came from Get calls, so they are only
				// zeroed while result1, the import result, is released.
				Marshal.FreeHGlobal(kcRef);
				Marshal.FreeHGlobal(certDataCF);
				TElAppleCommon.FreeCF(kr);
				kr = IntPtr.Zero;
				TElAppleCommon.FreeCF(accessRef);
				accessRef = IntPtr.Zero;
				TElAppleCommon.FreeCF(cref);
				cref = IntPtr.Zero;
				if (!(CopyPrivateKey && Certificate.PrivateKeyExists))
				{
					TElAppleCommon.FreeCF(cert);
					cert = IntPtr.Zero;
					TElAppleCommon.FreeCF(identityRef);
					identityRef = IntPtr.Zero;
				}
				else
				{
					cert = IntPtr.Zero;
					identityRef = IntPtr.Zero;
				};
				certTmp = IntPtr.Zero;
				cfItmsArr = IntPtr.Zero;
				cmpRef = IntPtr.Zero;
				TElAppleCommon.FreeCF(result1);
				result1 = IntPtr.Zero;
			}
			// Outside the try, so it runs only on success; the reopen loads the new certificate
			// and, through ClearInfo, clears FLastPassword.
			HandleKeychainsChange(FKeychains);
		}

		/// <summary>
		/// The count is the length of FCertRefs, so it includes certificates whose objects have not
		/// been built yet.
		/// </summary>
		protected override int GetCount()
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");
			int result;
			result = FCertRefs != null ? (int)FCertRefs.Length : 0;
			return result;
		}

		/// <summary>
		/// Returns the certificate object at Index, building it on first access. Under the read
		/// lock, an index at or past FList.Count gives null and a cached object is returned as is.
		/// Otherwise a new object is set up with this storage, the crypto provider and the source
		/// keychain path, loaded from the reference's DER data and stored in FList.
		/// </summary>
		public override TElX509Certificate GetCertificates(int Index)
		{
			IntPtr certRef, dataRef;
			int cdSize;
			byte[] tmp = null;
			SBAppleCommon.SB_CFRange CFRange1 = new SBAppleCommon.SB_CFRange();
			
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");
			
			SBUtils.__Global.CheckLicenseKey();

			FSharedResource.WaitToRead();

			// The early returns come before the try/finally, so each releases the read lock
			// itself.
			if (Index >= FList.Count)
			{
				TElX509Certificate result = null;
				FSharedResource.Done();
				return result;
			}
			
			if (Index < FList.Count)
			{
				TElX509Certificate result = FList[Index] as TElX509Certificate;
				if (result != null)
				{
					FSharedResource.Done();
					return result;
				}
			}
			
			certRef = IntPtr.Zero;
			dataRef = IntPtr.Zero;
			
			try
			{
				TElX509Certificate result = new TElX509Certificate((TSBComponentBase)null);
				result.CryptoProvider = GetSuitableCryptoProvider();
				result.CertStorage = this;
				// StorageName is left empty when the recorded position no longer falls inside
				// FKeychains, for example after the path list changed without a successful reopen.
				int idx = (int)FKeychainIndexes[Index];
				result.StorageName = "";
				if (idx < FKeychains.Count && idx >= 0)
					result.StorageName = FKeychains[idx];
				result.BelongsTo = BT_APPLE_KEYCHAIN;
				// SecCertificateCopyData returns a new CFData with the encoded certificate; it is
				// released in the finally block.
				certRef = TElAppleCommon.SB_SecCertificateCopyData(FCertRefs[Index]);
				if (certRef == IntPtr.Zero)
					throw new EElCertStorageError(errNoResult, "No result objects from Apple Security Framework API");
				try
				{
					cdSize = TElAppleCommon.SB_CFDataGetLength(certRef);
			
					// The range spans the whole CFData; the bytes pass through an unmanaged buffer
					// into tmp, which LoadFromBuffer reads.
					CFRange1.location = 0;
					CFRange1.length = cdSize;
					SBUtils.__Global.SetLength(ref tmp, cdSize);
					dataRef = Marshal.AllocHGlobal(cdSize);
					Marshal.Copy(tmp, 0, dataRef, cdSize);
					TElAppleCommon.SB_CFDataGetBytes(certRef, CFRange1, dataRef);
					Marshal.Copy(dataRef, tmp, 0, cdSize);
					result.LoadFromBuffer(tmp);
				}
				catch (Exception)
				{
					throw;
				}
				// The object is cached so later calls and PreloadCertificates return the same
				// instance.
				FList[Index] = result;
				return result;
			}
			finally 
			{
				Marshal.FreeHGlobal(dataRef);
				TElAppleCommon.FreeCF(certRef);
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// FKeychainsRefs and FCertRefs start as null; every place that reads their length treats
		/// null as zero. Subscribing HandleKeychainsChange makes changes to Keychains reopen the
		/// storage.
		/// </summary>
		public TElAppleCertStorage(System.ComponentModel.Component Owner)
			: base(Owner)
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");
			FKeychains = new TElStringList();
			FKeychains.OnChange += HandleKeychainsChange;
			FList = new TSBDisposableObjectList();
			FKeychainIndexes = new ArrayList();
			FReadOnly = false;
			FEvThread = null;
			FOnEvaluationResult = null;
			FLastPassword = "";
		}
		
		public TElAppleCertStorage()
			: this(null)
		{
		}

		/// <summary>
		/// ClearInfo runs first so native references are released while the lists still exist; then
		/// the lists are freed, the crypto provider reference is dropped and both native library
		/// handles are closed with dlclose before the base destructor.
		/// </summary>
		public override void Destroy() 
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");
			ClearInfo();
			object obj__;
			obj__ = FList;
			SBUtils.__Global.FreeAndNil(ref obj__);
			FList = (TSBDisposableObjectList)obj__;
			obj__ = FKeychains;
			SBUtils.__Global.FreeAndNil(ref obj__);
			FKeychains = (TElStringList)obj__;
			obj__ = FKeychainIndexes;
			SBUtils.__Global.FreeAndNil(ref obj__);
			FKeychainIndexes = (ArrayList)obj__;
			FCryptoProvider = null;
			TElAppleCommon.dlclose(TElAppleCommon._libSecHandle);
			TElAppleCommon.dlclose(TElAppleCommon._libCFHandle);
			base.Destroy();
		}

		/// <summary>
		/// Singleton created by the static constructor; the static methods of TElAppleCertStorage
		/// forward to its virtual methods, and GetMetaClass returns it.
		/// </summary>
		public class MetaClass : SBCustomCertStorage.TElCustomCertStorage.MetaClass
		{
			internal static readonly MetaClass fInstance;

			public MetaClass() : base(){}

			public static MetaClass Instance { get { return fInstance; } }
			public override Type ActualType { get { return typeof(TElAppleCertStorage); } }

			static MetaClass() 
			{
				fInstance = new MetaClass();
			}

            /// <summary>
            /// Factory methods building a storage with or without an owner.
            /// </summary>
            public object @new(System.ComponentModel.Component Owner)
            {
				return new TElAppleCertStorage(Owner);
            }

            public object @new()
            {
                return new TElAppleCertStorage();
            }

			/// <summary>
			/// Fills Keychains with the path of each keychain in the user's current search list, in
			/// list order. The list is cleared first, and BeginUpdate/EndUpdate bracket the changes
			/// even when an error is thrown.
			/// </summary>
			public virtual void GetOpenedKeychains(TElStringList Keychains)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				Keychains.BeginUpdate();
				try
				{
					Keychains.Clear();
					IntPtr kch = IntPtr.Zero;
					IntPtr kcItem;
					int err = TElAppleCommon.SB_SecKeychainCopySearchList(ref kch);
					if ((err != 0) || (kch == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_GET_KEYCHAINS, err, "Failed to get list of keychains due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_GET_KEYCHAINS, errNoResult, "Failed to get list of keychains due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
					IntPtr ref1 = IntPtr.Zero;
					try
					{
						
						int count = TElAppleCommon.SB_CFArrayGetCount(kch);
						// ref1 starts with a pointer-sized block so the FreeHGlobal at the top of
						// each iteration always has something to free; each pass then allocates a
						// fresh 1024-byte buffer.
						ref1 = Marshal.AllocHGlobal(IntPtr.Size);
						
						byte[] arr = null;
						string nm;
						uint sl;
						for (int i = 0; i <= count - 1; i++)
						{
							SBUtils.__Global.SetLength(ref arr, 0);
							Marshal.FreeHGlobal(ref1);
							
							kcItem = TElAppleCommon.SB_CFArrayGetValueAtIndex(kch, i);
							
							nm = "";
							// sl goes in as the buffer capacity (1024) and comes back from
							// SecKeychainGetPath as the path length, so only that many bytes are
							// copied back and turned into the string.
							sl = 1024;
							SBUtils.__Global.SetLength(ref arr, (int)sl);
							ref1 = Marshal.AllocHGlobal((int)sl);
							Marshal.Copy(arr, 0, ref1, (int)sl);
							
							err = TElAppleCommon.SB_SecKeychainGetPath(kcItem, ref sl, ref1);
							kcItem = IntPtr.Zero;
							if (err != 0)
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_GET_KEYCHAINS, err, "Failed to get list of keychains due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
							Marshal.Copy(ref1, arr, 0, (int)sl);
							nm = SBUtils.__Global.StringOfBytes(arr, 0, (int)sl);
							Keychains.Add(nm);
						}
					}
					finally 
					{
						Marshal.FreeHGlobal(ref1);
						TElAppleCommon.FreeCF(kch);
					}
				}
				finally 
				{
					Keychains.EndUpdate();
				}
			}
			
			/// <summary>
			/// Appends one keychain to the user's search list. The current list is copied, the new
			/// keychain is opened and checked, an entry whose path is
			/// /Library/Keychains/System.keychain is removed from the copy, the new keychain is
			/// appended and the copy is set as the search list. Example: [login, System] plus X
			/// becomes [login, X].
			/// </summary>
			public virtual void AddToSearchList(string KeychainPath)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				int err, i, count;
				IntPtr arrRef, arrRefCopy, buf2;
				IntPtr buf1 = IntPtr.Zero;
				IntPtr nameBuf = IntPtr.Zero;
				IntPtr tmp;
				byte[] sttBuf = null, path, kcSecBuf;

				IntPtr kch = IntPtr.Zero;
				arrRef = IntPtr.Zero;
				arrRefCopy = IntPtr.Zero;
				buf2 = IntPtr.Zero;
				try
				{
					err = TElAppleCommon.SB_SecKeychainCopySearchList(ref arrRef);
					if ((err != 0) || (arrRef == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, errNoResult, "Failed to change keychain search list due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}

					// The keychain is opened and status-checked before the list is changed, so a
					// bad path leaves the search list as it was.
					kcSecBuf = TElAppleCommon.ConvertToSecString(KeychainPath);
					buf1 = Marshal.AllocHGlobal(kcSecBuf != null ? (int)(kcSecBuf).Length : 0);
					Marshal.Copy(kcSecBuf, 0, buf1, kcSecBuf != null ? (int)(kcSecBuf).Length : 0);
					err = TElAppleCommon.SB_SecKeychainOpen(buf1, ref kch);
					if ((err != 0) || (kch == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, err, "Failed to open keychain due to Apple Security Framework error: "+TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, errNoResult, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
					tmp = IntPtr.Zero;
					err = TElAppleCommon.SB_SecKeychainGetStatus(kch, ref tmp);
					if ((err != 0) || (tmp == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, err, "Failed to open keychain due to Apple Security Framework error: "+TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, errNoResult, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}

					count = TElAppleCommon.SB_CFArrayGetCount(arrRef);
					arrRefCopy = TElAppleCommon.SB_CFArrayCreateMutableCopy(TElAppleCommon.SB_kCFAllocatorDefault(), count, arrRef);
					// Each entry's path is read into a 1024-byte buffer, trailing zero bytes are
					// trimmed, and the bytes are compared with this path.
					path = SBUtils.__Global.BytesOfString("/Library/Keychains/System.keychain");
					nameBuf = Marshal.AllocHGlobal(IntPtr.Size);
					uint bSize;
					for (i = 0; i <= count - 1; i++)
					{
						
						SBUtils.__Global.SetLength(ref sttBuf, 0);
						Marshal.FreeHGlobal(nameBuf);

						buf2 = TElAppleCommon.SB_CFArrayGetValueAtIndex(arrRefCopy, i);
						bSize = 1024;
						SBUtils.__Global.SetLength(ref sttBuf, (int)bSize);
						nameBuf = Marshal.AllocHGlobal((int)bSize);
						Marshal.Copy(sttBuf, 0, nameBuf, (int)bSize);
						err = TElAppleCommon.SB_SecKeychainGetPath(buf2, ref bSize, nameBuf);
						buf2 = IntPtr.Zero;
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						Marshal.Copy(nameBuf, sttBuf, 0, (int)bSize);
						sttBuf = SBUtils.__Global.TrimTrailingZeros(sttBuf);
						if (SBUtils.__Global.CompareMem(sttBuf, path))
						{
							// Removal happens at index i of the copy being scanned, and the break
							// right after it keeps the shifted indexes from being read.
							TElAppleCommon.SB_CFArrayRemoveValueAtIndex(arrRefCopy, i);
							break;
						}
					}
					// The new keychain goes at the end of the list.
					TElAppleCommon.SB_CFArrayAppendValue(arrRefCopy, kch);
					err = TElAppleCommon.SB_SecKeychainSetSearchList(arrRefCopy);
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
				}
				finally 
				{
					Marshal.FreeHGlobal(buf1);
					Marshal.FreeHGlobal(nameBuf);
					TElAppleCommon.FreeCF(kch);
					TElAppleCommon.FreeCF(arrRef);
					TElAppleCommon.FreeCF(arrRefCopy);
				}
			}
			
			/// <summary>
			/// Same as the single-path overload, except every path in KeychainsPath is opened,
			/// checked and appended in order after the system keychain entry is removed. A failure
			/// partway throws before SecKeychainSetSearchList, so the search list is left
			/// unchanged.
			/// </summary>
			public virtual void AddToSearchList(TElStringList KeychainsPath)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				int err, i, count;
				IntPtr arrRef, arrRefCopy, buf2;
				IntPtr buf1 = IntPtr.Zero;
				IntPtr nameBuf = IntPtr.Zero;
				IntPtr tmp;
				byte[] sttBuf = null, path, kcSecBuf;
				
				IntPtr kch = IntPtr.Zero;
				kch = IntPtr.Zero;
				arrRef = IntPtr.Zero;
				arrRefCopy = IntPtr.Zero;
				try
				{
					err = TElAppleCommon.SB_SecKeychainCopySearchList(ref arrRef);
					if ((err != 0) || (arrRef == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, errNoResult, "Failed to change keychain search list due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}

					count = TElAppleCommon.SB_CFArrayGetCount(arrRef);		
					// Capacity is count - 1 + KeychainsPath.Count: room for the existing list
					// minus the removed entry plus each new path, e.g. 3 existing and 2 new give
					// 4.
					arrRefCopy = TElAppleCommon.SB_CFArrayCreateMutableCopy(TElAppleCommon.SB_kCFAllocatorDefault(), count - 1 + KeychainsPath.Count, arrRef);
					path = SBUtils.__Global.BytesOfString("/Library/Keychains/System.keychain");
					nameBuf = Marshal.AllocHGlobal(IntPtr.Size);
					uint bSize;
					for (i = 0; i <= count - 1; i++)
					{
					
						SBUtils.__Global.SetLength(ref sttBuf, 0);
						Marshal.FreeHGlobal(nameBuf);
					
						buf2 = TElAppleCommon.SB_CFArrayGetValueAtIndex(arrRefCopy, i);
						bSize = 1024;
						SBUtils.__Global.SetLength(ref sttBuf, (int)bSize);
						nameBuf = Marshal.AllocHGlobal((int)bSize);
						Marshal.Copy(sttBuf, 0, nameBuf, (int)bSize);
						err = TElAppleCommon.SB_SecKeychainGetPath(buf2, ref bSize, nameBuf);
						buf2 = IntPtr.Zero;
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						Marshal.Copy(nameBuf, sttBuf, 0, (int)bSize);
						sttBuf = SBUtils.__Global.TrimTrailingZeros(sttBuf);
						if (SBUtils.__Global.CompareMem(sttBuf, path))
						{
							TElAppleCommon.SB_CFArrayRemoveValueAtIndex(arrRefCopy, i);
							break;
						}
					}
					int fvLim__ = KeychainsPath.Count - 1;
					for (i = 0; i <= fvLim__; i++)
					{
						Marshal.FreeHGlobal(buf1);		
						kcSecBuf = TElAppleCommon.ConvertToSecString(KeychainsPath[i]);
						buf1 = Marshal.AllocHGlobal(kcSecBuf != null ? (int)(kcSecBuf).Length : 0);
						Marshal.Copy(kcSecBuf, 0, buf1, kcSecBuf != null ? (int)(kcSecBuf).Length : 0);
						err = TElAppleCommon.SB_SecKeychainOpen(buf1, ref kch);
						if ((err != 0) || (kch == IntPtr.Zero))
						{
							if (err != 0)
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, err, "Failed to open keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
							else
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, errNoResult, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}

						tmp = IntPtr.Zero;
						err = TElAppleCommon.SB_SecKeychainGetStatus(kch, ref tmp);
						if ((err != 0) || (tmp == IntPtr.Zero))
						{
							if (err != 0)
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, err, "Failed to open keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
							else
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_OPEN_KEYCHAIN, errNoResult, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
						// Each keychain reference is released right after being appended and kch
						// zeroed, so the finally block only releases one opened during a failed
						// iteration.
						TElAppleCommon.SB_CFArrayAppendValue(arrRefCopy, kch);
						TElAppleCommon.FreeCF(kch);
						kch = IntPtr.Zero;
					}
					err = TElAppleCommon.SB_SecKeychainSetSearchList(arrRefCopy);
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
				}
				finally 
				{
					Marshal.FreeHGlobal(buf1);
					Marshal.FreeHGlobal(nameBuf);
					TElAppleCommon.FreeCF(kch);
					TElAppleCommon.FreeCF(arrRef);
					TElAppleCommon.FreeCF(arrRefCopy);
				}
			}
			
			/// <summary>
			/// Removes the first search-list entry whose path bytes, with trailing zeros trimmed,
			/// equal the bytes of KeychainPath exactly. The list is written back even when nothing
			/// matched.
			/// </summary>
			public virtual void RemoveFromSearchList(string KeychainPath)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				int err, i, count;
				IntPtr arrRef, arrRefCopy, buf2;
				IntPtr buf1 = IntPtr.Zero;
				arrRef = IntPtr.Zero;
				arrRefCopy = IntPtr.Zero;
				uint bSize;
				byte[] sttBuf = null, path;
				try
				{
					err = TElAppleCommon.SB_SecKeychainCopySearchList(ref arrRef);
					if ((err != 0) || (arrRef == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, errNoResult, "Failed to change keychain search list due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}

					count = TElAppleCommon.SB_CFArrayGetCount(arrRef);
					// A capacity of 0 gives an array without a fixed size limit.
					arrRefCopy = TElAppleCommon.SB_CFArrayCreateMutableCopy(TElAppleCommon.SB_kCFAllocatorDefault(), 0, arrRef);
					path = SBUtils.__Global.BytesOfString(KeychainPath);
					buf1 = Marshal.AllocHGlobal(IntPtr.Size);
					for (i = 0; i <= count - 1; i++)
					{
						
						SBUtils.__Global.SetLength(ref sttBuf, 0);
						Marshal.FreeHGlobal(buf1);

						buf2 = TElAppleCommon.SB_CFArrayGetValueAtIndex(arrRefCopy, i);
						bSize = 1024;
						SBUtils.__Global.SetLength(ref sttBuf, (int)bSize);
						buf1 = Marshal.AllocHGlobal((int)bSize);
						Marshal.Copy(sttBuf, 0, buf1, (int)bSize);
						err = TElAppleCommon.SB_SecKeychainGetPath(buf2, ref bSize, buf1);
						buf2 = IntPtr.Zero;
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						Marshal.Copy(buf1, sttBuf, 0, (int)bSize);
						sttBuf = SBUtils.__Global.TrimTrailingZeros(sttBuf);
						if (SBUtils.__Global.CompareMem(sttBuf, path))
						{
							TElAppleCommon.SB_CFArrayRemoveValueAtIndex(arrRefCopy, i);
							break;
						}
					}
					err = TElAppleCommon.SB_SecKeychainSetSearchList(arrRefCopy);
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
				}
				finally 
				{
					Marshal.FreeHGlobal(buf1);
					TElAppleCommon.FreeCF(arrRef);
					TElAppleCommon.FreeCF(arrRefCopy);
				}
			}
			
			/// <summary>
			/// Builds a new search list holding only the entries whose path matches none of
			/// KeychainsPath, so every matching entry is dropped, not just the first. It reads from
			/// arrRef and appends to a fresh array, so indexes never shift during the scan.
			/// Example: [a, b, c] with KeychainsPath [b, x] becomes [a, c].
			/// </summary>
			public virtual void RemoveFromSearchList(TElStringList KeychainsPath)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				int err, i, j, count;
				IntPtr arrRef, arrRefCopy, buf2, arrCallBacks;
				IntPtr buf1 = IntPtr.Zero;
				bool flag;
				arrRef = IntPtr.Zero;
				arrCallBacks = IntPtr.Zero;
				arrRefCopy = IntPtr.Zero;
				uint bSize;
				byte[] sttBuf = null, path;
				try
				{
					err = TElAppleCommon.SB_SecKeychainCopySearchList(ref arrRef);
					if ((err != 0) || (arrRef == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, errNoResult, "Failed to change keychain search list due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}

					count = TElAppleCommon.SB_CFArrayGetCount(arrRef);
					arrCallBacks = TElAppleCommon.SB_kCFTypeArrayCallBacks();
					arrRefCopy = TElAppleCommon.SB_CFArrayCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 0, arrCallBacks);
					buf1 = Marshal.AllocHGlobal(IntPtr.Size);
					int fvLim__ = count - 1;
					for (i = 0; i <= fvLim__; i++)
					{
						
						SBUtils.__Global.SetLength(ref sttBuf, 0);
						Marshal.FreeHGlobal(buf1);
						flag = false;			
						buf2 = TElAppleCommon.SB_CFArrayGetValueAtIndex(arrRef, i);
						bSize = 1024;
						SBUtils.__Global.SetLength(ref sttBuf, (int)bSize);
						buf1 = Marshal.AllocHGlobal((int)bSize);
						Marshal.Copy(sttBuf, 0, buf1, (int)bSize);
						err = TElAppleCommon.SB_SecKeychainGetPath(buf2, ref bSize, buf1);
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						Marshal.Copy(buf1, sttBuf, 0, (int)bSize);
						sttBuf = SBUtils.__Global.TrimTrailingZeros(sttBuf);
						int fvLim___ = KeychainsPath.Count - 1;
						for (j = 0; j <= fvLim___; j++)
						{
							// The comparison is byte-exact against each requested path; paths that
							// differ in any byte, such as a trailing slash, do not match.
							path = SBUtils.__Global.BytesOfString(KeychainsPath[j]);
							if (SBUtils.__Global.CompareMem(sttBuf, path))
							{
								flag = true;
								break;
							}
						}
						if (!flag)
							TElAppleCommon.SB_CFArrayAppendValue(arrRefCopy, buf2);
						buf2 = IntPtr.Zero;
					}
					err = TElAppleCommon.SB_SecKeychainSetSearchList(arrRefCopy);
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CHANGE_KEYCHAIN_SEARCH_LIST, err, "Failed to change keychain search list due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
				}
				finally 
				{
					Marshal.FreeHGlobal(buf1);
					buf2 = IntPtr.Zero;
					TElAppleCommon.FreeCF(arrRef);
					TElAppleCommon.FreeCF(arrRefCopy);
				}
			}

			/// <summary>
			/// Creates a keychain file at keychainPath with an access object named after the path's
			/// last component. No password is passed and promptUser is true, so the system asks the
			/// user for the keychain password. The new keychain is neither added to the search list
			/// nor to Keychains, and its returned reference is released.
			/// </summary>
			public virtual void CreateKeychain(string keychainPath)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				int err;
				IntPtr buf, nil, accRef;
				byte[] strBuf;

				nil = IntPtr.Zero;
				buf = IntPtr.Zero;
				accRef = IntPtr.Zero;
				try
				{
					strBuf = TElAppleCommon.ConvertToSecString(keychainPath);
					IntPtr s1Str = SBAppleCommon.TElAppleCommon.SB_CFSTR(SBStrUtils.__Global.PathLastComponent(keychainPath));
					err = TElAppleCommon.SB_SecAccessCreate(s1Str, IntPtr.Zero, ref accRef);
					if ((err != 0) || (accRef == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN, err, "Unable to create keychain due to Apple Security Framework error: in SecAccessCreate: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN, errNoResult, "Unable to create keychain due to Apple Security Framework error: in SecAccessCreate: No result objects from Apple Security Framework API");
					}
					buf = Marshal.AllocHGlobal(strBuf != null ? (int)(strBuf).Length : 0);
					Marshal.Copy(strBuf, 0, buf, strBuf != null ? (int)(strBuf).Length : 0);
					err = TElAppleCommon.SB_SecKeychainCreate(buf, 0, IntPtr.Zero, true, accRef, ref nil);
					if ((err != 0) || (nil == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN, err, "Unable to create keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN, errNoResult, "Unable to create keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
				}
				finally 
				{
					Marshal.FreeHGlobal(buf);
					TElAppleCommon.FreeCF(accRef);
					TElAppleCommon.FreeCF(nil);
				}
			}
			
			/// <summary>
			/// Same as the single-argument overload, but the password is passed as UTF-8 bytes and
			/// promptUser is false.
			/// </summary>
			public virtual void CreateKeychain(string keychainPath, string password)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				int err;
				IntPtr buf, nil, pwd, accRef;
				byte[] strBuf, tmp;

				nil = IntPtr.Zero;
				pwd = IntPtr.Zero;
				buf = IntPtr.Zero;
				accRef = IntPtr.Zero;
				try
				{
					strBuf = TElAppleCommon.ConvertToSecString(keychainPath);
					tmp = SBStrUtils.__Global.StrToUTF8(password);
					int pwdLen = (tmp != null ? (int)(tmp).Length : 0);
					IntPtr s1Str = SBAppleCommon.TElAppleCommon.SB_CFSTR(SBStrUtils.__Global.PathLastComponent(keychainPath));
					err = TElAppleCommon.SB_SecAccessCreate(s1Str, IntPtr.Zero, ref accRef);
					if ((err != 0) || (accRef == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN, err, "Unable to create keychain due to Apple Security Framework error: in SecAccessCreate: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN, errNoResult, "Unable to create keychain due to Apple Security Framework error: in SecAccessCreate: No result objects from Apple Security Framework API");
					}
					buf = Marshal.AllocHGlobal(strBuf != null ? (int)(strBuf).Length : 0);
					Marshal.Copy(strBuf, 0, buf, strBuf != null ? (int)(strBuf).Length : 0);
					pwd = Marshal.AllocHGlobal(pwdLen);
					System.Runtime.InteropServices.Marshal.Copy(tmp, 0, pwd, pwdLen);
					err = TElAppleCommon.SB_SecKeychainCreate(buf, (uint)pwdLen, pwd, false, accRef, ref nil);
					if ((err != 0) || (nil == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN, err, "Unable to create keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_COULD_NOT_CREATE_KEYCHAIN, errNoResult, "Unable to create keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
				}
				finally 
				{
					Marshal.FreeHGlobal(buf);
					Marshal.FreeHGlobal(pwd);
					TElAppleCommon.FreeCF(accRef);
					TElAppleCommon.FreeCF(nil);
				}
			}
			
			/// <summary>
			/// Opens and status-checks the keychain at keychainPath, then deletes it; every failure
			/// is reported as SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN.
			/// </summary>
			public virtual void DeleteKeychain(string keychainPath)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				int err;
				IntPtr buf, kch;
				byte[] strBuf;

				buf = IntPtr.Zero;
				kch = IntPtr.Zero;
				try
				{
					strBuf = TElAppleCommon.ConvertToSecString(keychainPath);
					buf = Marshal.AllocHGlobal(strBuf != null ? (int)(strBuf).Length : 0);
					Marshal.Copy(strBuf, 0, buf, strBuf != null ? (int)(strBuf).Length : 0);
					err = TElAppleCommon.SB_SecKeychainOpen(buf, ref kch);
					if ((err != 0) || (kch == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, err, "Unable to delete keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, errNoResult, "Unable to delete keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}

					IntPtr tmp = IntPtr.Zero;
					err = TElAppleCommon.SB_SecKeychainGetStatus(kch, ref tmp);
					if ((err != 0) || (tmp == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, err, "Unable to delete keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, errNoResult, "Unable to delete keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
					err = TElAppleCommon.SB_SecKeychainDelete(kch);
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, err, "Unable to delete keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
				}
				finally 
				{
					Marshal.FreeHGlobal(buf);
					TElAppleCommon.FreeCF(kch);
				}
			}
			
			/// <summary>
			/// Deletes a keychain after first preparing it according to its status value. Unlock,
			/// read-permission and write-permission statuses lead to SecKeychainUnlock with the
			/// password; prompt-required, read-permission and write-permission statuses enable user
			/// interaction. Then the keychain is deleted.
			/// </summary>
			public virtual void DeleteKeychain(string keychainPath, string password)
			{
				if (!SBAppleCommon.__Global.Initialized)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

				int err;
				IntPtr buf, kch, pwd;
				byte[] strBuf, tmp;
				SBAppleCommon.SB_SecKeychainStatus stt;

				pwd = IntPtr.Zero;
				kch = IntPtr.Zero;
				buf = IntPtr.Zero;
				try
				{
					strBuf = TElAppleCommon.ConvertToSecString(keychainPath);
					buf = Marshal.AllocHGlobal(strBuf != null ? (int)(strBuf).Length : 0);
					Marshal.Copy(strBuf, 0, buf, strBuf != null ? (int)(strBuf).Length : 0);
					err = TElAppleCommon.SB_SecKeychainOpen(buf, ref kch);
					if ((err != 0) || (kch == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, err, "Unable to delete keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, errNoResult, "Unable to delete keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
					
					IntPtr tmp1 = IntPtr.Zero;
					err = TElAppleCommon.SB_SecKeychainGetStatus(kch, ref tmp1);
					if ((err != 0) || (tmp1 == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, err, "Unable to delete keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, errNoResult, "Unable to delete keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
					
					// The status is compared with ==, not tested bit by bit. Trace:
					// read-permission status runs both the unlock and the interaction step; unlock
					// status runs only the unlock; prompt-required runs only the interaction step;
					// any other value runs neither.
					stt = (SBAppleCommon.SB_SecKeychainStatus)(int)tmp1;
					if (((stt == SBAppleCommon.SB_SecKeychainStatus.SB_kSecUnlockStateStatus) || 
						(stt == SBAppleCommon.SB_SecKeychainStatus.SB_kSecReadPermStatus)) || 
						(stt == SBAppleCommon.SB_SecKeychainStatus.SB_kSecWritePermStatus))
					{
						// These password bytes come from ConvertToSecString, not the StrToUTF8
						// conversion used in CreateKeychain.
						tmp = TElAppleCommon.ConvertToSecString(password);
						int tmpLen = (tmp != null ? (int)(tmp).Length : 0);
						pwd = Marshal.AllocHGlobal(tmpLen);
						System.Runtime.InteropServices.Marshal.Copy(tmp, 0, pwd, tmpLen);
						err = TElAppleCommon.SB_SecKeychainUnlock(kch, (uint)tmpLen, pwd, true);
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, err, "Unable to delete keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
					}
					if (((stt == SBAppleCommon.SB_SecKeychainStatus.SB_kSecPromptRequiredStatus) || 
						(stt == SBAppleCommon.SB_SecKeychainStatus.SB_kSecReadPermStatus)) || 
						(stt == SBAppleCommon.SB_SecKeychainStatus.SB_kSecWritePermStatus))
					{
						err = TElAppleCommon.SB_SecKeychainSetUserInteractionAllowed(true);
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, err, "Unable to delete keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
					}
					
					err = TElAppleCommon.SB_SecKeychainDelete(kch);
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_DELETE_KEYCHAIN, err, "Unable to delete keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
				}
				finally 
				{
					Marshal.FreeHGlobal(buf);
					Marshal.FreeHGlobal(pwd);
					TElAppleCommon.FreeCF(kch);
				}
			}
		}
		
		/// <summary>
		/// Reads the count through GetCount, i.e. the number of certificate references found by the
		/// last Open.
		/// </summary>
		[Description("Returns the total number of certificates contained in store")]		
		public int Count
		{
			get
			{
				int result;
				result = GetCount();
				return result;
			}
		}
		
		/// <summary>
		/// Reads through GetCertificates, so an index at or past the count yields null and the
		/// first access to an index builds the object.
		/// </summary>
		[Description("Gives access to a list of certificate objects")]		
		[System.Runtime.CompilerServices.IndexerName("Certificates")]
		public TElX509Certificate this[int Index]
		{
			get
			{
				TElX509Certificate result;
				result = GetCertificates(Index);
				return result;
			}
		}

		/// <summary>
		/// The getter hands out the storage's own list, so editing it directly also raises its
		/// OnChange and reopens the storage.
		/// </summary>
		[Description("Specifies a list of keychains")]
		public TElStringList Keychains
		{
			get
			{
				return FKeychains;
			}
			set
			{
				SetKeychains(value);
			}
		}

		/// <summary>
		/// Checked by InternalAdd, ClearAll and Remove; it does not stop Open, Refresh or the
		/// static keychain helpers.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return FReadOnly;
			}
			set
			{
				FReadOnly = value;
			}
		}

		/// <summary>
		/// Only affects certificate objects built after it is set, as GetSuitableCryptoProvider is
		/// consulted when GetCertificates creates an object; a null value selects the built-in
		/// provider.
		/// </summary>
		public TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}
			set
			{
				FCryptoProvider = value;
			}
		}

		/// <summary>
		/// EvaluateTrust hands this handler to the thread when it starts one, so it must be set
		/// before calling EvaluateTrust.
		/// </summary>
		public TElEvaluationResultEvent OnEvaluationResult
		{
			get
			{
				return FOnEvaluationResult;
			}
			set
			{
				FOnEvaluationResult = value;
			}
		}

		/// <summary>
		/// Must be set before adding a certificate with its private key; InternalAdd clears it
		/// after a successful import, and any reopen clears it too.
		/// </summary>
		public string LastPassword
		{
			get
			{
				return FLastPassword;
			}
			set
			{
				FLastPassword = value;
			}
		}

		/// <summary>
		/// The static keychain helpers below forward to the virtual methods of the MetaClass
		/// singleton.
		/// </summary>
		[Description("Returns list of opened keychains pathes")]
		public static void GetOpenedKeychains(TElStringList Keychains)
		{
			MetaClass.fInstance.GetOpenedKeychains(Keychains);
		}


		[Description("Adds keychain to the keychains search list")]
		public static void AddToSearchList(string KeychainPath)
		{
			MetaClass.fInstance.AddToSearchList(KeychainPath);
		}

		public static void AddToSearchList(TElStringList KeychainsPath)
		{
			MetaClass.fInstance.AddToSearchList(KeychainsPath);
		}

		[Description("Removes keychain from keychains search list")]
		public static void RemoveFromSearchList(string KeychainPath)
		{
			MetaClass.fInstance.RemoveFromSearchList(KeychainPath);
		}

		public static void RemoveFromSearchList(TElStringList KeychainsPath)
		{
			MetaClass.fInstance.RemoveFromSearchList(KeychainsPath);
		}

		[Description("Creates new keychain")]
		public static void CreateKeychain(string keychainPath)
		{
			MetaClass.fInstance.CreateKeychain(keychainPath);
		}

		public static void CreateKeychain(string keychainPath, string password)
		{
			MetaClass.fInstance.CreateKeychain(keychainPath, password);
		}

		[Description("Deletes existing keychain")]
		public static void DeleteKeychain(string keychainPath)
		{
			MetaClass.fInstance.DeleteKeychain(keychainPath);
		}

		public static void DeleteKeychain(string keychainPath, string password)
		{
			MetaClass.fInstance.DeleteKeychain(keychainPath, password);
		}

		/// <summary>
		/// With no keychain paths the target is login.keychain under the user's home directory,
		/// taken from NSHomeDirectory; otherwise the first listed keychain. setTrusted is passed as
		/// true, and CopyPrivateKey defaults to true here but to false in the path overload below.
		/// </summary>
		public override void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true)
		{
			if (FKeychains.Count == 0)
			{
				IntPtr homeDir = TElAppleCommon.SB_NSHomeDirectory();
				string fileName = TElAppleCommon.CFStringToString(homeDir) + 
					"/Library/Keychains/login.keychain";
				
				Add(Certificate, fileName, CopyPrivateKey, true);
			}
			else
			{
				Add(Certificate, FKeychains[0], CopyPrivateKey, true);
			}
		}
		
		[Description("Adds certificate to store")]		
		[Category("Behavior")]
		public void Add(TElX509Certificate Certificate, string keychainPath, bool CopyPrivateKey = false, bool setTrusted = true)
		{
			InternalAdd(Certificate, keychainPath, CopyPrivateKey, setTrusted, false);
		}

		/// <summary>
		/// Binding overload: never copies the key, only checks that the keychain can form an
		/// identity for the certificate.
		/// </summary>
		public void Add(TElX509Certificate Certificate, bool BindToExistingPrivateKey, string keychainPath, bool setTrusted = true)
		{
			InternalAdd(Certificate, keychainPath, false, setTrusted, BindToExistingPrivateKey);
		}

		/// <summary>
		/// Deletes identities, then certificates, then keys from every opened keychain, using one
		/// query dictionary whose search list holds all of FKeychainsRefs. errSecItemNotFound is
		/// accepted at each step, so a keychain without items of a class does not stop the others.
		/// The storage then reopens.
		/// </summary>
		[Description("Removes all identities, certificates and keys from the keychain")]
		public void ClearAll()
		{
			int err;
			IntPtr searchDict, arrRef, arrCallBacks;
			IntPtr keyCallbacks;
			IntPtr valueCallbacks;
			
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

			SBUtils.__Global.CheckLicenseKey();
			if (FReadOnly)
					throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_READONLY, "Cannot modify - storage is in ReadOnly mode");

			searchDict = IntPtr.Zero;
			
			arrRef = IntPtr.Zero;
			try
			{
				keyCallbacks = TElAppleCommon.SB_kCFTypeDictionaryKeyCallBacks();
				valueCallbacks = TElAppleCommon.SB_kCFTypeDictionaryValueCallBacks();
			
				searchDict = TElAppleCommon.SB_CFDictionaryCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 0, keyCallbacks, valueCallbacks);
				TElAppleCommon.SB_CFDictionaryAddValue(searchDict, TElAppleCommon.SB_kSecClass(), TElAppleCommon.SB_kSecClassIdentity());
				arrCallBacks = TElAppleCommon.SB_kCFTypeArrayCallBacks();
				arrRef = TElAppleCommon.SB_CFArrayCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), (FKeychainsRefs != null ? (int)FKeychainsRefs.Length : 0), arrCallBacks);
				int fvLim__ = (FKeychainsRefs != null ? (int)FKeychainsRefs.Length : 0) - 1;
				for (int i = 0; i <= fvLim__; i++)
					TElAppleCommon.SB_CFArrayAppendValue(arrRef, FKeychainsRefs[i]);
				TElAppleCommon.SB_CFDictionaryAddValue(searchDict, TElAppleCommon.SB_kSecMatchSearchList(), arrRef);
				
				err = TElAppleCommon.SB_SecItemDelete(searchDict);
				if ((err != 0) && (err != errSecItemNotFound))
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CLEAR_KEYCHAIN, err, "Failed to clear keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
				
				// The same dictionary is reused; only the class value is replaced, so the search
				// list stays the same for all three deletions.
				TElAppleCommon.SB_CFDictionaryReplaceValue(searchDict, TElAppleCommon.SB_kSecClass(), TElAppleCommon.SB_kSecClassCertificate());
				
				err = TElAppleCommon.SB_SecItemDelete(searchDict);
				if ((err != 0) && (err != errSecItemNotFound))
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CLEAR_KEYCHAIN, err, "Failed to clear keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
				
				TElAppleCommon.SB_CFDictionaryReplaceValue(searchDict, TElAppleCommon.SB_kSecClass(), TElAppleCommon.SB_kSecClassKey());
				
				err = TElAppleCommon.SB_SecItemDelete(searchDict);
				if ((err != 0) && (err != errSecItemNotFound))
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_CLEAR_KEYCHAIN, err, "Failed to clear keychain due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
			}
			finally 
			{
				TElAppleCommon.FreeCF(arrRef);
				TElAppleCommon.FreeCF(searchDict);
			}
			HandleKeychainsChange(FKeychains);
		}

		/// <summary>
		/// Deletes the certificate at Index from its keychain and drops it from the three parallel
		/// arrays without a full reopen. The evaluation thread is stopped first, since it may hold
		/// a reference that is about to be released.
		/// </summary>
		public override void Remove(int Index)
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

			SBUtils.__Global.CheckLicenseKey();
			if ((Index >= FList.Count) || (Index < 0))
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_INDEX_OUT_OF_BOUNDS, "Index out of bounds");
			if (FReadOnly)
					throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_READONLY, "Cannot modify - storage is in ReadOnly mode");
			

			if (FEvThread != null)
			{
				FEvThread.Terminate();
				FEvThread.WaitFor();
				FEvThread = null;
			}

			IntPtr delDict = IntPtr.Zero;
			FSharedResource.WaitToWrite();
			try
			{
				IntPtr keyCallbacks = TElAppleCommon.SB_kCFTypeDictionaryKeyCallBacks();
				IntPtr valueCallbacks = TElAppleCommon.SB_kCFTypeDictionaryValueCallBacks();
					
				delDict = TElAppleCommon.SB_CFDictionaryCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 2, keyCallbacks, valueCallbacks);
				TElAppleCommon.SB_CFDictionaryAddValue(delDict, TElAppleCommon.SB_kSecClass(), TElAppleCommon.SB_kSecClassCertificate());
				TElAppleCommon.SB_CFDictionaryAddValue(delDict, TElAppleCommon.SB_kSecValueRef(), FCertRefs[Index]);
				int res = TElAppleCommon.SB_SecItemDelete(delDict);
				
				if (res != 0)
					throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_REMOVE_ITEM, res, "Unable to delete certificate due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(res));
		
				// The reference is released after the keychain deletion succeeds; if the deletion
				// fails the exception leaves all arrays untouched.
				TElAppleCommon.FreeCF(FCertRefs[Index]);
				// Count is read before SetLength, so the bound is the old count minus one.
				// Example: refs [a, b, c] with Index 1 become [a, c, c] after the shift and [a, c]
				// after the SetLength.
				int fvLim__ = Count - 1;
				for (int i = Index + 1; i <= fvLim__; i++)
				{
					FCertRefs[i - 1] = FCertRefs[i];
				}
				SBUtils.__Global.SetLength(ref FCertRefs, Count - 1);
				// FList and FKeychainIndexes drop the same index, keeping all three arrays
				// aligned.
				FList.RemoveAt(Index);
				FKeychainIndexes.RemoveAt(Index);
				FRebuildChains = true;
			}
			finally 
			{
				TElAppleCommon.FreeCF(delDict);
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Rebuilds all state from the current Keychains paths, picking up changes made to the
		/// keychains outside this object.
		/// </summary>
		public void Refresh()
		{
			Open();
		}

		/// <summary>
		/// Builds and caches the certificate object for every index by calling GetCertificates in
		/// turn.
		/// </summary>
		public void PreloadCertificates()
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");
			int i;
			int fvLim__ = this.Count - 1;
			for (i = 0; i <= fvLim__; i++)
				GetCertificates(i);
		}

		/// <summary>
		/// Starts asynchronous trust evaluation of the certificate at Index and returns at once; a
		/// running evaluation is stopped first, so only one thread exists at a time. The thread
		/// frees itself on termination, and results go to OnEvaluationResult when it was set.
		/// </summary>
		[Description("Validates certificate using Apple algorithms")]		
		public void EvaluateTrust(int Index)
		{
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

			SBUtils.__Global.CheckLicenseKey();
			if ((Index >= FList.Count) || (Index < 0))
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_INDEX_OUT_OF_BOUNDS, "Index out of bounds");

			IntPtr cert = FCertRefs[Index];
			if (FEvThread != null)
			{
				FEvThread.Terminate();
				FEvThread.WaitFor();
				FEvThread = null;
			}
			FEvThread = new TElEvaluateThread(this, cert);
			FEvThread.Priority = System.Threading.ThreadPriority.Normal;
			FEvThread.FreeOnTerminate = true;
			if (OnEvaluationResult != null)
				((TElEvaluateThread)FEvThread).ShowResult = OnEvaluationResult;
			FEvThread.Resume();
		}
		
		/// <summary>
		/// Finds the identity whose certificate matches the one at Index and returns a new
		/// certificate object loaded with its private key. Identities are searched only in the
		/// keychain the certificate came from, and matching compares subject summaries ignoring
		/// case, so the first identity in query order with an equal summary wins. The identity is
		/// exported as PKCS#12 under password and read back with the same password; no match throws
		/// SB_CERT_STORAGE_KEY_NOT_FOUND.
		/// </summary>
		[Description("Loads certificate private key from keychain")]
		public TElX509Certificate ExportWithPrivateKey(int Index, string password)
		{
			IntPtr refSrc, CFArray1 = IntPtr.Zero, h1, refArr;
			IntPtr cert = IntPtr.Zero;
			IntPtr certData, pkcs12, exportSubj, exportParams;
			byte[] tmp = null;
			uint flags;
			IntPtr keyCallbacks, valueCallbacks, arrCallbacks, tmp2;
			int err, i, count;
			SBAppleCommon.SB_CFRange CFRange1 = new SBAppleCommon.SB_CFRange();
			SBAppleCommon.SB_SecItemImportExportKeyParameters ImportExportKeyParameters0 = new SBAppleCommon.SB_SecItemImportExportKeyParameters();
			SBAppleCommon.SB_CFComparisionResult result1;
			
			if (!SBAppleCommon.__Global.Initialized)
				throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_NOT_SUPPORTED, "TElAppleCertStorage is not available on current OS");

			SBUtils.__Global.CheckLicenseKey();
			if ((Index >= FList.Count) || (Index < 0))
				throw new EElCertStorageError(SB_CERT_STORAGE_ERROR_INDEX_OUT_OF_BOUNDS, "Index out of bounds");
			
			refSrc = IntPtr.Zero;
			exportSubj = IntPtr.Zero;
			exportParams = IntPtr.Zero;
			h1 = IntPtr.Zero;
			cert = IntPtr.Zero;
			pkcs12 = IntPtr.Zero;
			refArr = IntPtr.Zero;
			certData = IntPtr.Zero;
			tmp2 = IntPtr.Zero;
			
			TElX509Certificate result = null;
			try
			{
				// The subject summary of the stored certificate is the text every candidate
				// identity is compared against.
				exportSubj = TElAppleCommon.SB_SecCertificateCopySubjectSummary(FCertRefs[Index]);
				keyCallbacks = TElAppleCommon.SB_kCFTypeDictionaryKeyCallBacks();
				valueCallbacks = TElAppleCommon.SB_kCFTypeDictionaryValueCallBacks();
				CFArray1 = TElAppleCommon.SB_CFDictionaryCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 0, keyCallbacks, valueCallbacks);
				TElAppleCommon.SB_CFDictionaryAddValue(CFArray1, TElAppleCommon.SB_kSecClass(), TElAppleCommon.SB_kSecClassIdentity());
				TElAppleCommon.SB_CFDictionaryAddValue(CFArray1, TElAppleCommon.SB_kSecMatchLimit(), TElAppleCommon.SB_kSecMatchLimitAll());
				TElAppleCommon.SB_CFDictionaryAddValue(CFArray1, TElAppleCommon.SB_kSecReturnRef(), TElAppleCommon.SB_kCFBooleanTrue());
				arrCallbacks = TElAppleCommon.SB_kCFTypeArrayCallBacks();
				// The recorded keychain position is used to index FKeychainsRefs, which lines up
				// with FKeychains positions when Open processed every path in order.
				int idx = (int)FKeychainIndexes[Index];
				refArr = TElAppleCommon.SB_CFArrayCreateMutable(TElAppleCommon.SB_kCFAllocatorDefault(), 1, arrCallbacks);
				TElAppleCommon.SB_CFArrayAppendValue(refArr, FKeychainsRefs[idx]);
				TElAppleCommon.SB_CFDictionaryAddValue(CFArray1, TElAppleCommon.SB_kSecMatchSearchList(), refArr);
				err = TElAppleCommon.SB_SecItemCopyMatching(CFArray1, ref refSrc);
				
				TElAppleCommon.FreeCF(CFArray1);
				CFArray1 = IntPtr.Zero;
				if ((err != 0) || (refSrc == IntPtr.Zero))
				{
					if (err != 0)
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_EXPORT_CERT_AND_KEY, err, "Failed to export certificate and private key due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
					else
						throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_EXPORT_CERT_AND_KEY, errNoResult, "Failed to export certificate and private key due to Apple Security Framework error: No result objects from Apple Security Framework API");
				}
				count = TElAppleCommon.SB_CFArrayGetCount(refSrc);
				int fvLim__ = count - 1;
				for (i = 0; i <= fvLim__; i++)
				{
					cert = IntPtr.Zero;
					h1 = TElAppleCommon.SB_CFArrayGetValueAtIndex(refSrc, i);
					// SecIdentityCopyCertificate returns a new reference; non-matching ones are
					// released at the end of the iteration, a matching one in the finally block.
					err = TElAppleCommon.SB_SecIdentityCopyCertificate(h1, ref cert);
					if ((err != 0) || (cert == IntPtr.Zero))
					{
						if (err != 0)
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_EXPORT_CERT_AND_KEY, err, "Failed to export certificate and private key due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
						else
							throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_EXPORT_CERT_AND_KEY, errNoResult, "Failed to export certificate and private key due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
					exportParams = TElAppleCommon.SB_SecCertificateCopySubjectSummary(cert);

					flags = kCFCompareCaseInsensitive;
					result1 =TElAppleCommon.SB_CFStringCompare(exportParams, exportSubj, flags);
					if ((int)result1 == kCFCompareEqualTo)
					{
						// The parameter struct is marshalled into unmanaged memory at tmp2 because
						// the export call takes a pointer to it.
						ImportExportKeyParameters0.version = SEC_KEY_IMPORT_EXPORT_PARAMS_VERSION;
						ImportExportKeyParameters0.flags = 0;
						ImportExportKeyParameters0.passphrase = TElAppleCommon.SB_CFSTR(password);
						ImportExportKeyParameters0.alertTitle = IntPtr.Zero;
						ImportExportKeyParameters0.alertPrompt = IntPtr.Zero;
						ImportExportKeyParameters0.accessRef = IntPtr.Zero;
						ImportExportKeyParameters0.keyUsage = IntPtr.Zero;
						ImportExportKeyParameters0.keyAttrs = IntPtr.Zero;
						tmp2 = Marshal.AllocHGlobal(Marshal.SizeOf((object)ImportExportKeyParameters0));
						Marshal.StructureToPtr(ImportExportKeyParameters0, tmp2, false);
						err = TElAppleCommon.SB_SecItemExport(h1, SBAppleCommon.SB_SecExternalFormat.SB_kSecFormatPKCS12, 0, tmp2, ref pkcs12);
						if ((err != 0) || (pkcs12 == IntPtr.Zero))
						{
							if (err != 0)
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_EXPORT_CERT_AND_KEY, err, "Failed to export certificate and private key due to Apple Security Framework error: " + TElAppleCommon.GetOSStatusString(err));
							else
								throw new EElCertStorageError(SB_CERT_STORAGE_APPLE_CANNOT_EXPORT_CERT_AND_KEY, errNoResult, "Failed to export certificate and private key due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}

						// The PKCS#12 bytes pass through an unmanaged buffer into tmp, as in
						// GetCertificates, and are loaded with the same password used for the
						// export.
						int pkcs12Size = TElAppleCommon.SB_CFDataGetLength(pkcs12);
						
						result = new TElX509Certificate((TSBComponentBase)null);
						try
						{
							CFRange1.location = 0;
							CFRange1.length = pkcs12Size;
							SBUtils.__Global.SetLength(ref tmp, pkcs12Size);
							certData = Marshal.AllocHGlobal(pkcs12Size);
							Marshal.Copy(tmp, 0, certData, pkcs12Size);
							TElAppleCommon.SB_CFDataGetBytes(pkcs12, CFRange1, certData);
							Marshal.Copy(certData, tmp, 0, pkcs12Size);
							result.LoadFromBufferPFX(tmp, password);
						}
						catch (Exception)
						{
							result = null;
							throw;
						}
						// The break skips the release lines below; the finally block releases cert
						// and exportParams for the matching iteration.
						break;
					}
					TElAppleCommon.FreeCF(exportParams);
					exportParams = IntPtr.Zero;
					TElAppleCommon.FreeCF(cert);
					cert = IntPtr.Zero;
					h1 = IntPtr.Zero;
				}
				
				// Reached when no identity's subject summary matched the stored certificate's.
				if (result == null)
					throw new EElCertStorageError(SB_CERT_STORAGE_KEY_NOT_FOUND, "Matching private key not found");
			}
			finally 
			{
				Marshal.FreeHGlobal(certData);
				Marshal.FreeHGlobal(tmp2);
				h1 = IntPtr.Zero;
				TElAppleCommon.FreeCF(pkcs12);
				pkcs12 = IntPtr.Zero;
				TElAppleCommon.FreeCF(refArr);
				refArr = IntPtr.Zero;
				TElAppleCommon.FreeCF(cert);
				cert = IntPtr.Zero;
				TElAppleCommon.FreeCF(exportParams);
				exportParams = IntPtr.Zero;
				TElAppleCommon.FreeCF(refSrc);
				refSrc = IntPtr.Zero;
				TElAppleCommon.FreeCF(exportSubj);
				exportSubj = IntPtr.Zero;
			}
			return result;
		}

		/// <summary>
		/// Clears the thread field once the thread reports termination, so later calls do not try
		/// to stop a thread that has already ended.
		/// </summary>
		public void OnThreadTerminate(object Sender)
		{
			FEvThread = null;
		}
                
		/// <summary>
		/// Returns the shared MetaClass instance, the same object the static helpers forward to.
		/// </summary>
		public override SBCustomCertStorage.TElCustomCertStorage.MetaClass GetMetaClass()
		{
			return TElAppleCertStorage.MetaClass.fInstance;
		}
	}
}
