using SBUtils;
using SBCryptoProvBuiltIn;
using SBHMAC;
using SBRC4;
using SBRandom;
using SBAlgorithmIdentifier;
using SBX509;
using SBCryptoProvManager;
using SBPublicKeyCrypto;
using SBDSA;
using SBCryptoProv;


namespace SBCryptoProvDefault
{
	/// <summary>
	/// Defines routines for manipulating TElCustomCryptoProvider components.
	/// </summary>
	public static class __Global
	{
		/// <summary>
		/// Gets the default crypto provider.
		/// </summary>
		/// <returns>Returns the default crypto provider.</returns>
		public static SBCryptoProv.TElCustomCryptoProvider DefaultCryptoProvider()
		{
			// Reads through the global provider manager on every call, so a change made by
			// SetDefaultCryptoProviderType is seen right away.
			SBCryptoProv.TElCustomCryptoProvider result = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;
			
			return result;
		}
		
		/// <summary>
		/// Changes the default crypto provider type.
		/// </summary> 
		/// <remarks>
		/// If the provider class isn't installed, an exception is raised.
		/// </remarks>
		/// <param name="Value">The new crypto provider class.</param>
		public static void SetDefaultCryptoProviderType(TElCustomCryptoProvider.MetaClass Value)
		{
			// Swaps the default provider class in the global manager. This affects every later
			// DefaultCryptoProvider call in the process.
			SBCryptoProvManager.__Global.DefaultCryptoProviderManager().SetDefaultCryptoProviderType(Value);
		}
	}
}
