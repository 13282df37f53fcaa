using System;

namespace SBDNSSECTypes
{
	/// <summary>
	/// The resource record types the unit holds a class for. The order is the one
	/// TElDNSResourceRecordSet.CreateResourceByType switches on (1..19); the wire codes are
	/// SBDNSSECUtils' ResourceTypeToCode.
	/// </summary>
	public enum TSBDNSResourceType
	{
		dnsUnknownResource,
		dnsIPv4Address,
		dnsNameServer,
		dnsCanonicalName,
		dnsStartOfAuthority,
		dnsWellKnownService,
		dnsDomainNamePointer,
		dnsHostInfo,
		dnsMailInfo,
		dnsMailExchange,
		dnsTextStrings,
		dnsIPv6Address,
		dnsServiceLocation,
		dnsExtensions,
		dnsDelegationSigner,
		dnsSignature,
		dnsNextSecure,
		dnsPublicKey,
		dnsNextSecure3,
		dnsNextSecure3Param
	}

	/// <summary>
	/// Asks for the zone key with the given owner, tag and algorithm; a handler that creates
	/// the record sets ReleaseKey so the caller frees it.
	/// </summary>
	public delegate void TSBDNSKeyNeededEvent(object Sender, string Owner, ushort KeyTag, byte Algorithm, ref TElDNSPublicKeyRecord Key, ref bool ReleaseKey);

	/// <summary>
	/// Lets the application decide whether a zone key is trusted.
	/// </summary>
	public delegate void TSBDNSKeyValidateEvent(object Sender, TElDNSPublicKeyRecord Key, ref bool Valid);

	/// <summary>
	/// Type bitmaps (NSEC, NSEC3) keep type code 8*n+k in byte n under mask Bits[k]: bit 0 is the
	/// most significant bit of the byte, as on the wire.
	/// </summary>
	public class __Global
	{
		public static readonly byte[] Bits = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

		public static readonly byte[] NotBits = new byte[] { 0x7F, 0xBF, 0xDF, 0xEF, 0xF7, 0xFB, 0xFD, 0xFE };
	}

	public class Unit : __Global
	{
	}
}
