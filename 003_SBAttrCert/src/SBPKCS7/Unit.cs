/*
 * Declares an empty class Unit in this namespace that derives from __Global and adds no members of
 * its own.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBRDN;
using SBX509;
using SBPEM;
using SBAlgorithmIdentifier;
using SBPKCS5;

namespace SBPKCS7
{
	using SBPKCS7Utils;
	using SBASN1Tree;
	using SBASN1;

    using SBCustomCertStorage;

	using SBCMSUtils;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
		
	}
}
