namespace SBDHCrypto
{
	/// <summary>
	/// How a Diffie-Hellman public-key crypto object exchanges values; dhpktRaw passes the bare
	/// numbers.
	/// </summary>
	public enum TSBDHPublicKeyCryptoType
	{
		dhpktRaw
	}
}
