using System;

namespace SBConstants
{
	/// <summary>
	/// Certificate algorithm codes the key materials compare with, as GetSigAlgorithmByOID and
	/// GetPKAlgorithmByOID give them.
	/// </summary>
	public partial class __Global
	{
		public const int SB_CERT_ALGORITHM_RECOMMENDED_ECDSA = 16;
		public const int SB_CERT_ALGORITHM_GOST_R3410_2001 = 24;
	}
}
