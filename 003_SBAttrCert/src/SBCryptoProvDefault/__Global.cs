using SBUtils;
using SBMD2;
using SBMD5;
using SBRSA;
using SBRSABase;
using SBCryptoProvBuiltIn;
using SBSHA1;
using SBSHA256;
using SBSHA512;
using SBHMAC;
using SBRC2;
using SBRC4;
using SBDES;
using SBDES3;
using SBAES;
using SBRijndael;
using SBRandom;
using SBSimpleBlockCipher;
using SBAlgorithmIdentifier;
using SBDigestAlgorithmIdentifier;
using SBPKCS1;
using SBX509;
using SBDSABase;
using SBCryptoProvManager;
using SBPublicKeyCrypto;
using SBCP_PKI;
using SBCryptoProvInterface;
using SBDSA;
using SBDH;
using SBPublicKeyCryptoParameters;
using SBCryptoProv;
using SBDigestAlgorithmIdentifierFactory;
using SBCPIndependent;
using SBSimpleBlockCipherFactory;
using SBPasswordBasedCrypto;
using SBCryptoFactory;
using SBHTTPServer;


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
