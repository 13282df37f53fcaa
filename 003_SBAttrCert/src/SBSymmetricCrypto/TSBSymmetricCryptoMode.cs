namespace SBSymmetricCrypto
{
	/// <summary>
	/// Cipher chaining mode of a symmetric operation; cmDefault lets the cipher choose.
	/// </summary>
	public enum TSBSymmetricCryptoMode
	{
		cmDefault,
		cmECB,
		cmCBC,
		cmCTR,
		cmCFB8,
		cmGCM,
		cmCCM,
		cmAEADChaCha20Poly1305
	}

	public enum TSBSymmetricCipherPadding
	{
		cpNone,
		cpPKCS5,
		cpANSIX923
	}
}
