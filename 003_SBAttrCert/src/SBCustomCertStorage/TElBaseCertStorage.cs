using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCustomCertStorage
{
	/// <summary>
	/// The storage a certificate was taken from (TElX509Certificate.CertStorage); the storages
	/// of this unit derive from it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBaseCertStorage : TSBControlBase
	{
	}
}
