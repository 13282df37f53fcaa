namespace SBPKCS7Utils
{
	/// <summary>
	/// The tags an attribute set is written under: acSigning is the DER SET OF (0x31) over which a
	/// signature or a MAC is computed.
	/// </summary>
	public static class SBAttributeConv
	{
		public const byte acSigning = 0x31;
	}
}
