using System;

namespace SBAttrCert
{
	/// <summary>
	/// What an ObjectDigestInfo's digest covers (RFC 5755 4.2.2 / 7.3).
	/// </summary>
	public enum TSBDigestedObjectType
	{
		dotPublicKey,
		dotPublicKeyCert,
		dotOtherObjectTypes,
		dotUnknown
	}
}
