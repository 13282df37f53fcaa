/*
 * Mirrors Security framework definitions for external key and certificate formats, item types,
 * keychain attribute tags, item classes, import and export parameters, keychain status flags,
 * trust results and trust settings domains. The enums keep the native integer values, so casts
 * between them and native integers stay exact. The structs keep their field order because C#
 * structs default to sequential layout, which marshalling to native code relies on.
 */
using System;
using System.Runtime.CompilerServices;


namespace SBAppleCommon
{
	public enum SB_SecExternalFormat : int
	{
		SB_kSecFormatUnknown = 0,
		SB_kSecFormatOpenSSL = 1,
		SB_kSecFormatSSH = 2,
		SB_kSecFormatBSAFE = 3,
		SB_kSecFormatRawKey = 4,
		SB_kSecFormatWrappedPKCS8 = 5,
		SB_kSecFormatWrappedOpenSSL = 6,
		SB_kSecFormatWrappedSSH = 7,
		SB_kSecFormatWrappedLSH = 8,
		SB_kSecFormatX509Cert = 9,
		SB_kSecFormatPEMSequence = 10,
		SB_kSecFormatPKCS7 = 11,
		SB_kSecFormatPKCS12 = 12,
		SB_kSecFormatNetscapeCertSequence = 13,
		SB_kSecFormatSSHv2 = 14
	};

	public enum SB_SecExternalItemType : int
	{
		SB_kSecItemTypeUnknown = 0,
		SB_kSecItemTypePrivateKey = 1,
		SB_kSecItemTypePublicKey = 2,
		SB_kSecItemTypeSessionKey = 3,
		SB_kSecItemTypeCertificate = 4,
		SB_kSecItemTypeAggregate = 5
	};

	public enum SB_SecItemAttr : int
	{
		/// <summary>
		/// Each tag packs four ASCII characters with the first in the highest byte: in 0x63646174,
		/// 0x63 is c, 0x64 is d, 0x61 is a and 0x74 is t, which gives the code shown.
		/// </summary>
		SB_kSecCreationDateItemAttr = 0x63646174,       // 'cdat'
		SB_kSecModDateItemAttr = 0x6D646174,            // 'mdat'
		SB_kSecDescriptionItemAttr = 0x64657363,        // 'desc'
		SB_kSecCommentItemAttr = 0x69636D74,            // 'icmt'
		SB_kSecCreatorItemAttr = 0x63727472,            // 'crtr'
		SB_kSecTypeItemAttr = 0x74797065,               // 'type'
		SB_kSecScriptCodeItemAttr = 0x73637270,         // 'scrp'
		SB_kSecLabelItemAttr = 0x6C61626C,              // 'labl'
		SB_kSecInvisibleItemAttr = 0x696E7669,          // 'invi'
		SB_kSecNegativeItemAttr = 0x6E656761,           // 'nega'
		SB_kSecCustomIconItemAttr = 0x63757369,         // 'cusi'
		SB_kSecAccountItemAttr = 0x61636374,            // 'acct'
		SB_kSecServiceItemAttr = 0x73766365,            // 'svce'
		SB_kSecGenericItemAttr = 0x67656E61,            // 'gena'
		SB_kSecSecurityDomainItemAttr = 0x73646D6E,     // 'sdmn'
		SB_kSecServerItemAttr = 0x73727672,             // 'srvr'
		SB_kSecAuthenticationTypeItemAttr = 0x61747970, // 'atyp'
		SB_kSecPortItemAttr = 0x706F7274,               // 'port'
		SB_kSecPathItemAttr = 0x70617468,               // 'path'
		SB_kSecVolumeItemAttr = 0x766C6D65,             // 'vlme'
		SB_kSecAddressItemAttr = 0x61646472,            // 'addr'
		SB_kSecSignatureItemAttr = 0x73736967,          // 'ssig'
		SB_kSecProtocolItemAttr = 0x7074636C,           // 'ptcl'
		SB_kSecCertificateType = 0x63747970,            // 'ctyp'
		SB_kSecCertificateEncoding = 0x63656E63,        // 'cenc'
		SB_kSecCrlType = 0x63727470,                    // 'crtp'
		SB_kSecCrlEncoding = 0x63726E63,                // 'crnc'
		SB_kSecAlias = 0x616C6973                       // 'alis'
	};

	public enum SB_SecItemClass : int
	{
		SB_kSecInternetPasswordItemClass = 0x696E6574,  // 'inet'
		SB_kSecGenericPasswordItemClass = 0x67656E70,   // 'genp'
		/// <summary>
		/// 0x80001000 exceeds Int32.MaxValue, so unchecked is needed, and the member holds a
		/// negative int whose bit pattern is unchanged.
		/// </summary>
		SB_kSecCertificateItemClass = unchecked((int)0x80001000),
		SB_kSecPublicKeyItemClass = 0x0000000F,
		SB_kSecPrivateKeyItemClass = 0x00000010,
		SB_kSecSymmetricKeyItemClass = 0x00000011
	};

	public enum SB_SecItemImportExportFlags : int
	{
		SB_kSecItemPemArmour = 0x00000001
	};

	/// <summary>
	/// Fields must stay in this order and size. The passphrase, alert and access fields are raw
	/// native pointers, so whatever they point to has to stay alive while a native call reads the
	/// struct.
	/// </summary>
	public struct SB_SecItemImportExportKeyParameters
	{
		public UInt32 version;
		public UInt32 flags;
		public IntPtr passphrase;
		public IntPtr alertTitle;
		public IntPtr alertPrompt;
		public IntPtr accessRef;
		public IntPtr keyUsage;     //actually a CSSM_KEYUSE
		public IntPtr keyAttrs;	 //actually a CSSM_KEYATTR_FLAGS
	};

	public enum SB_SecKeyImportExportFlags : int
	{
		SB_kSecKeyImportOnlyOne = 0x00000001,
		SB_kSecKeySecurePassphrase = 0x00000002,
		SB_kSecKeyNoAccessControl = 0x00000004
	};


	/// <summary>
	/// data points to length bytes of attribute value; the struct holds no managed copy of those
	/// bytes.
	/// </summary>
	public struct SB_SecKeychainAttribute
	{
		public SB_SecItemAttr tag;
		public UInt32 length;   // length of attribute data in bytes
		public IntPtr data;
	};

	/// <summary>
	/// attrs points to count consecutive SB_SecKeychainAttribute entries in native memory.
	/// </summary>
	public struct SB_SecKeychainAttributeList
	{
		public UInt32 count;
		public IntPtr attrs;
	};

	/// <summary>
	/// Values are bit flags that combine: unlock is 1, read is 2 and write is 4, so the combined
	/// members are their sums. For example, 5 = 1 | 4 is unlock plus write, and 7 is all three.
	/// </summary>
	public enum SB_SecKeychainStatus : int
	{
		SB_kSecUnlockStateStatus = 0x0001,
		SB_kSecReadPermStatus = 0x0002,
		SB_UnlockReadPermStatus = 0x0003,
		SB_kSecWritePermStatus = 0x0004,
		SB_UnlockWritePermStatus = 0x0005,
		SB_ReadWritePermStatus = 0x0006,
		SB_UnlockReadWritePermStatus = 0x0007,
		// The storage's keychain deletion tests for this status too; it is given the next bit
		// after the unlock/read/write ones.
		SB_kSecPromptRequiredStatus = 0x0008
	};

	/// <summary>
	/// A native result outside these members, such as 2, still casts to this enum as an unnamed
	/// value, so a switch over the named members falls through to its default case for it.
	/// </summary>
	public enum SB_SecTrustResultType : int
	{
		SB_kSecTrustResultInvalid = 0,
		SB_kSecTrustResultProceed = 1,
		SB_kSecTrustResultDeny = 3,
		SB_kSecTrustResultUnspecified = 4,
		SB_kSecTrustResultRecoverableTrustFailure = 5,
		SB_kSecTrustResultFatalTrustFailure = 6,
		SB_kSecTrustResultOtherError = 7
	};

	public enum SB_SecTrustSettingsDomain : int
	{
		SB_kSecTrustSettingsDomainUser = 0,
		SB_kSecTrustSettingsDomainAdmin = 1,
		SB_kSecTrustSettingsDomainSystem = 2
	}
}
