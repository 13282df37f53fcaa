using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCustomCertStorage
{
	/// <summary>
	/// Raised by the certificate storages (a bad index, a read-only storage, a host store that
	/// refuses an operation).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElCertStorageError : ESecureBlackboxError
	{
		public EElCertStorageError(string AMessage) : base(AMessage)
		{
		}

		public EElCertStorageError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElCertStorageError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}
	}
}
