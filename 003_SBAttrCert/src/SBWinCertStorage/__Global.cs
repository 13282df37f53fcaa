/*
 * Error message texts for the Windows certificate storage classes, plus two callbacks that gather
 * store names during enumeration. Each callback turns pvArg back into a GCHandle whose target is a
 * TElStringList and appends one UTF-16 name per call. Both always return 1, so enumeration never
 * stops early.
 */
using System;
using SBUtils;
using SBStrUtils;
using SBConstants;

using SBHMAC;
using SBCryptoProvBuiltIn;
using SBX509Ext;
using SBRC4;
using SBRandom;
using SBAlgorithmIdentifier;
using SBX509;
using SBCryptoProvManager;
using System.Runtime.InteropServices;
using SBPublicKeyCrypto;
using SBDSA;
using SBCryptoProvDefault;
using SBWinCertStorage;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using SBSSPI;
using SBHashFunction;
using SBEncoding;
using SBStringList;
using System.Runtime.InteropServices.ComTypes;

namespace SBWinCertStorage
{
	/// <summary>
	/// Defines routines that support the Windows certificate storage classes.
	/// </summary>
	public static class __Global
	{
		internal const string SCertificateAlreadyExists = "Certificate already exists";
		internal const string SFailedToGetPrivateKey = "Failed to retrieve certificate private key";
		internal const string SWin32Error = "Win32 error";

		internal const string SInvalidPrivateKey = "Invalid private key";
		internal const string SFailedToAddCertificate = "Failed to add certificate to Windows storage due to error ";
		internal const string SIndexOutOfBounds = "Index out of bounds";
		internal const string SUnableToDeleteCertificate = "Unable to delete certificate";
		internal const string SFailedToOpenStore = "Failed to open storage";
		internal const string SNoStoresSpecified = "No system store names specified in SystemStores property";
		internal const string SUnsupportedAlgorithm = "Unsupported algorithm";
		internal const string SMatchingPrivKeyNotFound = "Matching private key not found";
		internal const string SComponentRequiresElevatedPermissions = "The component requires elevated permissions";

		//
		// CertEnumSystemStore callback functions
		//
		internal static uint CBF(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg)
		{
			GCHandle r = (GCHandle) pvArg;
			if (r.IsAllocated)
			{
				(r.Target as TElStringList).Add(Marshal.PtrToStringUni(pvSystemStore));
			}
			uint result = 1;
			return result;
		}

		/// <summary>
		/// Unlike CBF, the name comes from pwszStoreName, so the list collects the names passed in
		/// that argument rather than pvSystemStore.
		/// </summary>
		internal static uint CBFPhysical(IntPtr pvSystemStore, uint dwFlags, IntPtr pwszStoreName, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg)
		{
			GCHandle r = (GCHandle) pvArg;
			if (r.IsAllocated)
			{
				(r.Target as TElStringList).Add(Marshal.PtrToStringUni(pwszStoreName));
			}
			uint result = 1;
			return result;
		}
	}
}
