using System;

namespace SBCryptoProvBuiltInEx
{
	public partial class __Global
	{
		// The shared extended provider GetDefaultInstance makes on first use.
		internal static SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProvEx = null;
	}
}
