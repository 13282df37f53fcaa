/*
 * Declares an empty __Global class in SBCMSUtils and an empty Unit class derived from it; neither
 * adds members or state.
 */
namespace SBCMSUtils
{
	using SBConstants;
	using SBUtils;

	public class __Global  
	{
	}
}

namespace SBCMSUtils
{
	using SBPEM;
	using SBPKCS7;
	using SBCryptoProv;
	using SBPublicKeyCrypto;
	using SBASN1;
	using SBUtils;
	using SBAlgorithmIdentifier;
	using SBRDN;
	using SBConstants;
	using SBX509;
	using SBX509Ext;
	using SBStrUtils;

	public class Unit : __Global  
	{
	}
}
