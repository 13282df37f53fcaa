/*
 * Wraps the macOS Security, CoreFoundation and Foundation C APIs for managed code. P/Invoke
 * declarations call the framework functions directly, while framework global constants are fetched
 * at run time through dlopen and dlsym: CF booleans, the default allocator, callback structures
 * and Security dictionary keys. Each constant accessor resolves its symbol once and caches the
 * symbol address in a private static field; on every call it either dereferences that address to
 * get the object pointer or, for callback structures, returns the address itself. Helper methods
 * convert between .NET strings and CFString references, build null-terminated UTF-8 buffers,
 * release CF objects and turn OSStatus codes into readable text. libSecHandle and libCFHandle open
 * the libraries lazily, so no setup call is needed before the first accessor.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using SBConstants;
using SBStrUtils;
using SBUtils;

namespace SBAppleCommon
{
    /// <summary>
    /// Static holder for the native bindings and helpers; it has no instance state, only the cached
    /// pointers declared at the end of the class.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static class TElAppleCommon
    {
        /// <summary>
        /// Resolves a library by path and returns a handle, or zero on failure; libSecHandle and
        /// libCFHandle call it with mode 1 and keep the result.
        /// </summary>
        [DllImport ("/usr/lib/libSystem.dylib", EntryPoint = "dlopen", CharSet = CharSet.Auto, SetLastError = true)] public static extern IntPtr dlopen(string name, int mode);
        /// <summary>
        /// Looks up an exported symbol in a handle from dlopen. For a global variable this gives
        /// the address of the variable, not its value, which is why most accessors below
        /// dereference the result with Marshal.ReadIntPtr.
        /// </summary>
        [DllImport ("/usr/lib/libSystem.dylib", EntryPoint = "dlsym", CharSet = CharSet.Auto, SetLastError = true)] public static extern IntPtr dlsym(IntPtr lib, string name);
        /// <summary>
        /// Releases a handle obtained from dlopen and returns 0 on success, following the POSIX
        /// convention.
        /// </summary>
        [DllImport ("/usr/lib/libSystem.dylib", EntryPoint = "dlclose", CharSet = CharSet.Auto, SetLastError = true)] public static extern int dlclose(IntPtr lib);

        /// <summary>
        /// Runs a keychain search described by a CF dictionary whose keys come from accessors such
        /// as SB_kSecClass, SB_kSecMatchLimit and SB_kSecReturnRef. The match is written to res,
        /// and the int is an OSStatus that is 0 on success; GetOSStatusString can describe other
        /// values.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecItemCopyMatching", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecItemCopyMatching(IntPtr query, ref IntPtr res);
        
        /// <summary>
        /// Adds an item described by an attribute dictionary; res receives a result only when the
        /// dictionary asks for one through a kSecReturn key.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecItemAdd", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecItemAdd(IntPtr attributes, ref IntPtr res);
        
        /// <summary>
        /// Takes two dictionaries: query selects the existing items, and attrToUpdate carries only
        /// the attributes to change. No output pointer is involved.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecItemUpdate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecItemUpdate(IntPtr query, IntPtr attrToUpdate);
        
        /// <summary>
        /// Deletes the items matching the query dictionary and reports only an OSStatus.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecItemDelete", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecItemDelete(IntPtr query);
        
        /// <summary>
        /// Returns the DER bytes of a certificate as a new CFData that the caller owns under the CF
        /// Copy rule. Read it with SB_CFDataGetLength and SB_CFDataGetBytes, then release it with
        /// FreeCF.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecCertificateCopyData", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecCertificateCopyData(IntPtr cert);
        
        /// <summary>
        /// Builds a certificate object from a CFData holding DER bytes; a zero return means the
        /// data was not accepted as a certificate.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecCertificateCreateWithData", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecCertificateCreateWithData(IntPtr allocator, IntPtr data);
        
        /// <summary>
        /// Returns a CFString summary of the certificate subject, readable with CFStringToString;
        /// as a Copy-rule result it is owned by the caller.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecCertificateCopySubjectSummary", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecCertificateCopySubjectSummary(IntPtr cert);
        
        /// <summary>
        /// An identity pairs a certificate with its private key. This import and the next one split
        /// an identity into those two references, each written through the ref argument and owned
        /// by the caller.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecIdentityCopyCertificate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecIdentityCopyCertificate(IntPtr identity, ref IntPtr cert);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecIdentityCopyPrivateKey", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecIdentityCopyPrivateKey(IntPtr identity, ref IntPtr privateKey);
        
        /// <summary>
        /// Creates a trust object from a certificate, or an array of certificates, plus a policy
        /// such as SB_SecPolicyCreateBasicX509(). The trust is then configured with the anchor and
        /// keychain calls and evaluated.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustCreateWithCertificates", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustCreateWithCertificates(IntPtr certs, IntPtr policies, ref IntPtr trust);
        
        /// <summary>
        /// Replaces the anchor set with a CFArray of certificates;
        /// SB_SecTrustSetAnchorCertificatesOnly then decides whether the system anchors still
        /// count.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustSetAnchorCertificates", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustSetAnchorCertificates(IntPtr trust, IntPtr anchorCerts);
        
        /// <summary>
        /// With true, only the anchors set through SB_SecTrustSetAnchorCertificates are trusted;
        /// with false, the system anchors are accepted as well.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustSetAnchorCertificatesOnly", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustSetAnchorCertificatesOnly(IntPtr trust, bool anchorCertsOnly);
        
        /// <summary>
        /// Evaluates the trust synchronously and writes the verdict into res, an
        /// SB_SecTrustResultType passed by reference. The int return is the OSStatus of the call
        /// itself, not the verdict.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustEvaluate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustEvaluate(IntPtr trust, ref SB_SecTrustResultType res);
        
        /// <summary>
        /// Reads the verdict of a previous evaluation without running the evaluation again.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustGetTrustResult", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustGetTrustResult(IntPtr trust, ref SB_SecTrustResultType res);
        
        /// <summary>
        /// Returns a CFArray of property dictionaries for the evaluated chain; their entries can be
        /// matched against SB_kSecPropertyTypeTitle and SB_kSecPropertyTypeError.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustCopyProperties", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecTrustCopyProperties(IntPtr trust);
        
        /// <summary>
        /// Returns a dictionary describing the last evaluation, readable with keys such as
        /// SB_kSecTrustResultValue, SB_kSecTrustEvaluationDate and SB_kSecTrustExtendedValidation.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustCopyResult", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecTrustCopyResult(IntPtr trust);
        
        /// <summary>
        /// Copies an opaque CFData of exceptions for the current evaluation. Handing it back
        /// through SB_SecTrustSetExceptions lets a later evaluation accept the same certificates.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustCopyExceptions", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecTrustCopyExceptions(IntPtr trust);
        
        /// <summary>
        /// Unlike most Security imports here, this one returns bool rather than an OSStatus.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustSetExceptions", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern bool SB_SecTrustSetExceptions(IntPtr trust, IntPtr exceptions);
        
        /// <summary>
        /// Returns a new policy object for plain X.509 chain checks, to be passed as the policies
        /// argument of SB_SecTrustCreateWithCertificates.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecPolicyCreateBasicX509", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecPolicyCreateBasicX509();
        
        /// <summary>
        /// Decodes PKCS#12 bytes held in a CFData, using an options dictionary whose password sits
        /// under SB_kSecImportExportPassphrase(). items receives a CFArray with one dictionary per
        /// identity, read with the SB_kSecImportItem accessors.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecPKCS12Import", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecPKCS12Import(IntPtr pkcs12data, IntPtr options, ref IntPtr items);
        
        /// <summary>
        /// Imports keys or certificates from a CFData. The file name hint, format and item type are
        /// pointers that may be zero, and outItems receives a CFArray of the created items.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecItemImport", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecItemImport(IntPtr importedData, IntPtr fileNameOrExt, IntPtr inFormat, IntPtr itemType, uint flags, IntPtr keyParams, IntPtr importKeychain, ref IntPtr outItems);
        
        /// <summary>
        /// Serializes one item, or a CFArray of items, into a new CFData in the format chosen by
        /// outFormat and writes it into exportedData.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecItemExport", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecItemExport(IntPtr secItemOrArray, SB_SecExternalFormat outFormat, uint flags, IntPtr keyParams, ref IntPtr exportedData);
        
        /// <summary>
        /// Returns the current keychain search list as a CFArray. Together with
        /// SB_CFArrayCreateMutableCopy, SB_CFArrayAppendValue and SB_SecKeychainSetSearchList, it
        /// lets the list be extended and stored back.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainCopySearchList", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainCopySearchList(ref IntPtr list);
        
        /// <summary>
        /// Replaces the search list with the given CFArray of keychains.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainSetSearchList", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainSetSearchList(IntPtr list);
        
        /// <summary>
        /// Writes the user's default keychain into the ref argument as a Copy-rule reference;
        /// SB_SecKeychainSetDefault changes which keychain is the default.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainCopyDefault", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainCopyDefault(ref IntPtr keychain);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainSetDefault", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainSetDefault(IntPtr keychain);
        
        /// <summary>
        /// Takes the password as a raw byte pointer plus its length in bytes rather than as a
        /// string. If the bytes come from ConvertToSecString, the trailing zero is counted in the
        /// array Length, so pass one less to leave it out of the password. Passing usePassword
        /// false asks the system to obtain the password instead.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainUnlock", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainUnlock(IntPtr keychain, uint passwordLength, IntPtr password, bool usePassword);
        
        /// <summary>
        /// Locks every keychain of the user; it takes no argument.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainLockAll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainLockAll();
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainLock", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainLock(IntPtr keychain);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainGetStatus", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainGetStatus(IntPtr keychain, ref IntPtr status);
        
        /// <summary>
        /// pathLength works in both directions: on entry it is the byte size of the pathName
        /// buffer, and on return it is the length of the path written there.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainGetPath", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainGetPath(IntPtr keychain, ref uint pathLength, IntPtr pathName);
        
        /// <summary>
        /// Opens a keychain file from a path given as a raw pointer, for example a null-terminated
        /// UTF-8 buffer from ConvertToSecString copied into unmanaged memory.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainOpen", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainOpen(IntPtr pathName, ref IntPtr keychain);
        
        /// <summary>
        /// Creates a new keychain file. The password follows the same pointer-and-length rule as
        /// SB_SecKeychainUnlock, promptUser asks the user instead, and initialAccess may be zero
        /// for the default access.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainCreate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainCreate(IntPtr pathName, uint passwordLength, IntPtr password, bool promptUser, IntPtr initialAccess, ref IntPtr keychain);
        
        /// <summary>
        /// Accepts either one keychain or a CFArray of keychains.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainDelete", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainDelete(IntPtr keychainOrArray);
        
        /// <summary>
        /// The access calls copy or replace the access object of a whole keychain; the item
        /// variants below do the same for a single item.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainCopyAccess", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainCopyAccess(IntPtr keychain, ref IntPtr access);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainSetAccess", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainSetAccess(IntPtr keychain, IntPtr access);
        
        /// <summary>
        /// Turns user prompts on or off for the whole process. This matters for calls such as
        /// SB_SecKeychainUnlock and SB_SecKeychainCreate, which may otherwise show dialogs.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainSetUserInteractionAllowed", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainSetUserInteractionAllowed(bool state);
        
        /// <summary>
        /// Reads the current prompt setting into state, so a caller can restore it after changing
        /// it with SB_SecKeychainSetUserInteractionAllowed.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainGetUserInteractionAllowed", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainGetUserInteractionAllowed(ref bool state);
        
        /// <summary>
        /// Builds an access object from a CFString descriptor and an optional CFArray of trusted
        /// applications. The result can be set on a keychain, on an item, or on an import through
        /// SB_kSecImportExportAccess or SB_kSecAttrAccess.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecAccessCreate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecAccessCreate(IntPtr descriptor, IntPtr trustedList, ref IntPtr access);
        
        /// <summary>
        /// GetOSStatusString calls this for codes it does not list itself and releases the returned
        /// CFString after conversion. The second argument is reserved and passed as zero.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecCopyErrorMessageString", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecCopyErrorMessageString(int status, IntPtr reserved);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainItemCopyAccess", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainItemCopyAccess(IntPtr item, ref IntPtr access);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainItemSetAccess", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainItemSetAccess(IntPtr item, IntPtr access);
        
        /// <summary>
        /// Removes one item given by reference, unlike SB_SecItemDelete, which removes every match
        /// of a query.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainItemDelete", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainItemDelete(IntPtr item);
        
        /// <summary>
        /// Creates an item of the given class from raw bytes. attrList, keychainRef and access are
        /// pointers that may be zero, and item receives the new reference.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainItemCreateFromContent", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainItemCreateFromContent(SB_SecItemClass itemClass, IntPtr attrList, uint length, IntPtr data, IntPtr keychainRef, IntPtr access, ref IntPtr item);
        
        /// <summary>
        /// Copies the class, attributes and content of an item, and length returns the byte count
        /// of the data. data is a raw pointer to the slot that receives the content pointer. Any
        /// buffers returned here go back through SB_SecKeychainItemFreeContent, not FreeCF.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainItemCopyContent", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainItemCopyContent(IntPtr item, ref SB_SecItemClass itemClass, IntPtr attrList, ref uint length, IntPtr data);
        
        /// <summary>
        /// Frees the buffers returned by SB_SecKeychainItemCopyContent; either argument may be
        /// zero.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeychainItemFreeContent", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecKeychainItemFreeContent(IntPtr attrList, IntPtr data);
        
        /// <summary>
        /// Builds a key from raw bytes and a parameter dictionary that uses keys such as
        /// SB_kSecAttrKeyType, SB_kSecAttrKeyClass and SB_kSecAttrKeySizeInBits. On failure it
        /// returns zero and err receives a CFErrorRef, which GetCFErrorDescriptionString can turn
        /// into text.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecKeyCreateFromData", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_SecKeyCreateFromData(IntPtr keyParams, IntPtr keyData, ref IntPtr err);
        
        /// <summary>
        /// Finds the private key that matches a certificate in the given keychain or keychain array
        /// and pairs the two into an identity.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecIdentityCreateWithCertificate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecIdentityCreateWithCertificate(IntPtr keychainOrArr, IntPtr cert, ref IntPtr ident);
        
        /// <summary>
        /// Stores a certificate object in the given keychain.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecCertificateAddToKeychain", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecCertificateAddToKeychain(IntPtr cert, IntPtr keychain);
        
        /// <summary>
        /// Restricts which keychains a trust evaluation searches for intermediate certificates.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustSetKeychains", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustSetKeychains(IntPtr trust, IntPtr keychainOrArray);
        
        /// <summary>
        /// Creates an authorization reference and writes it to authorization; rights and
        /// environment may be zero, and SB_kAuthorizationEmptyEnvironment at the end of the class
        /// is zero. The reference is released later with SB_AuthorizationFree, not FreeCF.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "AuthorizationCreate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_AuthorizationCreate(IntPtr rights, IntPtr environment, uint flags, ref IntPtr authorization);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "AuthorizationFree", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_AuthorizationFree(IntPtr authorization, uint flags);
        
        /// <summary>
        /// The trust settings calls each take a certificate and a domain. Copy returns a CFArray of
        /// settings dictionaries, set installs a dictionary or an array, and remove deletes the
        /// settings for that certificate in that domain.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustSettingsCopyTrustSettings", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustSettingsCopyTrustSettings(IntPtr certRef, SB_SecTrustSettingsDomain domain, ref IntPtr trustSettings);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustSettingsSetTrustSettings", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustSettingsSetTrustSettings(IntPtr certRef, SB_SecTrustSettingsDomain domain, IntPtr trustSettingsDictOrArray);
        
        [DllImport ("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustSettingsRemoveTrustSettings", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_SecTrustSettingsRemoveTrustSettings(IntPtr certRef, SB_SecTrustSettingsDomain domain);
        
        /// <summary>
        /// Decrements the retain count of a CF object. FreeCF and FreeAndNilCF wrap it with a zero
        /// check because CFRelease must not receive NULL.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFRelease(IntPtr cf);
        
        /// <summary>
        /// Capacity 0 lets the dictionary grow without a fixed limit. The callback arguments take
        /// structure addresses such as those from SB_kCFTypeDictionaryKeyCallBacks() and
        /// SB_kCFTypeDictionaryValueCallBacks(), which make the dictionary retain its keys and
        /// values.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryCreateMutable", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFDictionaryCreateMutable(IntPtr allocator, int capacity, IntPtr keyCallBacks, IntPtr valueCallBacks);
        
        /// <summary>
        /// Adds a pair only when the key is absent. SB_CFDictionaryReplaceValue changes only a key
        /// that is already present, and neither call reports which case happened.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryAddValue", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFDictionaryAddValue(IntPtr theDict, IntPtr key, IntPtr value);
        
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryRemoveValue", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFDictionaryRemoveValue(IntPtr theDict, IntPtr key);
        
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryReplaceValue", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFDictionaryReplaceValue(IntPtr theDict, IntPtr key, IntPtr value);
        
        /// <summary>
        /// Builds an immutable dictionary from two unmanaged arrays of pointers, keys and values,
        /// each holding numValues entries in matching order.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryCreate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFDictionaryCreate(IntPtr allocator, IntPtr keys, IntPtr values, int numValues, IntPtr keyCallBacks, IntPtr valueCallBacks);
        
        /// <summary>
        /// Returns true and sets value when the key exists. The value is not owned by the caller
        /// under the CF Get rule, so it must not go to FreeCF.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryGetValueIfPresent", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern bool SB_CFDictionaryGetValueIfPresent(IntPtr dict, IntPtr key, ref IntPtr value);
        
        /// <summary>
        /// values points to an unmanaged array of numValues pointers; pass
        /// SB_kCFTypeArrayCallBacks() as callBacks so the array retains its elements.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayCreate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFArrayCreate(IntPtr allocator, IntPtr values, int numValues, IntPtr callBacks);
        
        /// <summary>
        /// Creates an empty growable array. Elements are added with SB_CFArrayAppendValue or
        /// SB_CFArrayAppendArray and removed with SB_CFArrayRemoveValueAtIndex.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayCreateMutable", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFArrayCreateMutable(IntPtr allocator, int capacity, IntPtr callBacks);
        
        /// <summary>
        /// Makes a mutable copy of an array so entries can be appended or removed; capacity 0 means
        /// no fixed limit.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayCreateMutableCopy", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFArrayCreateMutableCopy(IntPtr allocator, int capacity, IntPtr arr);
        
        /// <summary>
        /// Appends the elements of otherArr that fall inside otherRange, an SB_CFRange passed by
        /// value. A range with location 0 and length SB_CFArrayGetCount(otherArr) appends all of
        /// them.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayAppendArray", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFArrayAppendArray(IntPtr arr, IntPtr otherArr, SB_CFRange otherRange);
        
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayAppendValue", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFArrayAppendValue(IntPtr arr, IntPtr value);
        
        /// <summary>
        /// Returns the element count, which is the upper bound for index loops over
        /// SB_CFArrayGetValueAtIndex.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayGetCount", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_CFArrayGetCount(IntPtr theArray);
        
        /// <summary>
        /// Returns the element at idx without transferring ownership; idx must lie between 0 and
        /// the count minus one.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayGetValueAtIndex", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFArrayGetValueAtIndex(IntPtr theArray, int idx);
        
        /// <summary>
        /// Later elements shift down by one, so removing while iterating forward skips an element
        /// unless the index is held back.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayRemoveValueAtIndex", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFArrayRemoveValueAtIndex(IntPtr theArray, int idx);
        
        /// <summary>
        /// Reading data pairs SB_CFDataGetLength with one of two calls. SB_CFDataGetBytePtr returns
        /// a pointer that stays valid only while the CFData is alive; SB_CFDataGetBytes copies a
        /// range into a caller buffer that must hold at least that many bytes.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataGetLength", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_CFDataGetLength(IntPtr data);
        
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataGetBytePtr", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFDataGetBytePtr(IntPtr data);
        
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataGetBytes", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFDataGetBytes(IntPtr data, SB_CFRange range, IntPtr buf);
        
        /// <summary>
        /// Creates a CFData by copying length bytes from an unmanaged buffer; the result is owned
        /// by the caller.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataCreate", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFDataCreate(IntPtr allocator, IntPtr bytes, int length);
        
        /// <summary>
        /// An underscored CoreFoundation entry point that turns a null-terminated C string into a
        /// constant CFString; SB_CFSTR feeds it the bytes from ConvertToSecString.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "__CFStringMakeConstantString", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB___CFStringMakeConstantString(IntPtr str);
        
        /// <summary>
        /// May return zero when the characters are not stored as contiguous UTF-16, so
        /// CFStringToString uses SB_CFStringGetCharacters, which copies them into a buffer instead.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetCharactersPtr", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFStringGetCharactersPtr(IntPtr theString);
        
        /// <summary>
        /// Copies range.length UTF-16 code units, starting at range.location, into buffer; the
        /// buffer must hold twice that many bytes.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetCharacters", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern void SB_CFStringGetCharacters(IntPtr theString, SB_CFRange range, IntPtr buffer);
        
        /// <summary>
        /// numChars counts UTF-16 code units, not bytes; StringToCFString passes the managed string
        /// Length.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringCreateWithCharacters", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFStringCreateWithCharacters(IntPtr alloc, IntPtr chars, int numChars);
        
        /// <summary>
        /// Returns the length in UTF-16 code units, the same unit as .NET string Length.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetLength", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern int SB_CFStringGetLength(IntPtr theString);
        
        /// <summary>
        /// compareOptions is a bit mask of CF comparison flags; 0 gives an exact, case-sensitive
        /// comparison.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringCompare", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern SB_CFComparisionResult SB_CFStringCompare(IntPtr theString1, IntPtr theString2, uint compareOptions);
        
        /// <summary>
        /// Decodes a CFData with the given encoding into a new CFString.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringCreateFromExternalRepresentation", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFStringCreateFromExternalRepresentation(IntPtr alloc, IntPtr data, SB_CFStringEncoding encoding);
        
        /// <summary>
        /// Returns a new CFString, which GetCFErrorDescriptionString converts with
        /// CFStringToString.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFErrorCopyDescription", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_CFErrorCopyDescription(IntPtr err);
        
        /// <summary>
        /// The Foundation functions return NSString pointers. NSString is toll-free bridged to
        /// CFString, so these pointers can be read with CFStringToString.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSUserName", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_NSUserName();
        
        /// <summary>
        /// The remaining Foundation calls return the full user name and home directory paths in the
        /// same NSString form.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSFullUserName", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_NSFullUserName();
        
        [DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSHomeDirectory", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_NSHomeDirectory();
        
        /// <summary>
        /// userName is a CFString or NSString pointer, for example one made by StringToCFString.
        /// </summary>
        [DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSHomeDirectoryForUser", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SB_NSHomeDirectoryForUser(IntPtr userName);
        
        
        public static /* dllvar */ IntPtr SB_kCFNull()
        {
            // The cache holds the address of the exported variable. While it is zero the lookup
            // runs again, so a missing symbol is retried on every call rather than remembered.
            if (_SB_kCFNull == IntPtr.Zero)
            _SB_kCFNull = dlsym(libCFHandle(), "kCFNull")
            ;
            // kCFNull is a global holding a pointer, so the symbol address is read once more to
            // get the CFNull object. That object is a framework constant, not something to
            // release.
            return Marshal.ReadIntPtr(_SB_kCFNull);    
        }
        
        /// <summary>
        /// The true and false CFBoolean objects are the values placed under flag keys such as
        /// SB_kSecReturnRef() or SB_kSecAttrIsPermanent().
        /// </summary>
        public static /* dllvar */ IntPtr SB_kCFBooleanTrue()
        {
            if (_SB_kCFBooleanTrue == IntPtr.Zero)
            _SB_kCFBooleanTrue = dlsym(libCFHandle(), "kCFBooleanTrue")
            ;
            return Marshal.ReadIntPtr(_SB_kCFBooleanTrue);    
        }
        
        public static /* dllvar */ IntPtr SB_kCFBooleanFalse()
        {
            if (_SB_kCFBooleanFalse == IntPtr.Zero)
            _SB_kCFBooleanFalse = dlsym(libCFHandle(), "kCFBooleanFalse")
            ;
            // Dereferenced like the other object constants to reach the false CFBoolean, which
            // turns a flag off.
            return Marshal.ReadIntPtr(_SB_kCFBooleanFalse);    
        }
        
        public static /* dllvar */ IntPtr SB_kCFAllocatorDefault()
        {
            // Symbols in this group come from CoreFoundation through libCFHandle(); the Security
            // keys further down use libSecHandle(). Both functions open their library on first
            // use.
            if (_SB_kCFAllocatorDefault == IntPtr.Zero)
            _SB_kCFAllocatorDefault = dlsym(libCFHandle(), "kCFAllocatorDefault")
            ;
            // kCFAllocatorDefault is a global holding the allocator pointer, so it is
            // dereferenced; StringToCFString passes the result to SB_CFStringCreateWithCharacters.
            return Marshal.ReadIntPtr(_SB_kCFAllocatorDefault);    
        }
        
        /// <summary>
        /// The key and value callback globals are structures, so this accessor returns the symbol
        /// address itself rather than dereferencing it as the object constants do. Callers get
        /// the structure's address.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kCFTypeDictionaryKeyCallBacks()
        {
            if (_SB_kCFTypeDictionaryKeyCallBacks == IntPtr.Zero)
            _SB_kCFTypeDictionaryKeyCallBacks = dlsym(libCFHandle(), "kCFTypeDictionaryKeyCallBacks")
            ;
            // Unlike the dereferencing accessors, the cached value is returned as it is, so a
            // caller gets zero if the symbol could not be found.
            return _SB_kCFTypeDictionaryKeyCallBacks;    
        }
        
        /// <summary>
        /// Pair with SB_kCFTypeDictionaryKeyCallBacks() when creating dictionaries that retain
        /// their CF keys and values.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kCFTypeDictionaryValueCallBacks()
        {
            if (_SB_kCFTypeDictionaryValueCallBacks == IntPtr.Zero)
            _SB_kCFTypeDictionaryValueCallBacks = dlsym(libCFHandle(), "kCFTypeDictionaryValueCallBacks")
            ;
            return _SB_kCFTypeDictionaryValueCallBacks;    
        }
        
        /// <summary>
        /// The array counterpart of the dictionary callback structures, for SB_CFArrayCreate and
        /// SB_CFArrayCreateMutable.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kCFTypeArrayCallBacks()
        {
            if (_SB_kCFTypeArrayCallBacks == IntPtr.Zero)
            _SB_kCFTypeArrayCallBacks = dlsym(libCFHandle(), "kCFTypeArrayCallBacks")
            ;
            return _SB_kCFTypeArrayCallBacks;    
        }
        
        /// <summary>
        /// kSecClass is the dictionary key whose value selects the item kind; its values come from
        /// the SB_kSecClassCertificate, SB_kSecClassKey and SB_kSecClassIdentity accessors that
        /// follow.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecClass()
        {
            // Security keys are resolved against libSecHandle(), which opens the Security
            // framework by path on its first call.
            if (_SB_kSecClass == IntPtr.Zero)
            _SB_kSecClass = dlsym(libSecHandle(), "kSecClass")
            ;
            // Dereferencing yields the CFString key object that goes into query dictionaries, for
            // example through SB_CFDictionaryAddValue.
            return Marshal.ReadIntPtr(_SB_kSecClass);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecClassCertificate()
        {
            if (_SB_kSecClassCertificate == IntPtr.Zero)
            _SB_kSecClassCertificate = dlsym(libSecHandle(), "kSecClassCertificate")
            ;
            return Marshal.ReadIntPtr(_SB_kSecClassCertificate);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecClassKey()
        {
            if (_SB_kSecClassKey == IntPtr.Zero)
            _SB_kSecClassKey = dlsym(libSecHandle(), "kSecClassKey")
            ;
            return Marshal.ReadIntPtr(_SB_kSecClassKey);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecClassIdentity()
        {
            if (_SB_kSecClassIdentity == IntPtr.Zero)
            _SB_kSecClassIdentity = dlsym(libSecHandle(), "kSecClassIdentity")
            ;
            return Marshal.ReadIntPtr(_SB_kSecClassIdentity);    
        }
        
        /// <summary>
        /// kSecMatchLimit takes SB_kSecMatchLimitOne() or SB_kSecMatchLimitAll() as its value,
        /// which decides whether SB_SecItemCopyMatching returns a single item or a CFArray.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecMatchLimit()
        {
            if (_SB_kSecMatchLimit == IntPtr.Zero)
            _SB_kSecMatchLimit = dlsym(libSecHandle(), "kSecMatchLimit")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchLimit);    
        }
        
        /// <summary>
        /// The value is a CFArray of keychains to search, such as the result of
        /// SB_SecKeychainCopySearchList.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecMatchSearchList()
        {
            if (_SB_kSecMatchSearchList == IntPtr.Zero)
            _SB_kSecMatchSearchList = dlsym(libSecHandle(), "kSecMatchSearchList")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchSearchList);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecMatchLimitAll()
        {
            if (_SB_kSecMatchLimitAll == IntPtr.Zero)
            _SB_kSecMatchLimitAll = dlsym(libSecHandle(), "kSecMatchLimitAll")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchLimitAll);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecMatchLimitOne()
        {
            if (_SB_kSecMatchLimitOne == IntPtr.Zero)
            _SB_kSecMatchLimitOne = dlsym(libSecHandle(), "kSecMatchLimitOne")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchLimitOne);    
        }
        
        /// <summary>
        /// The match keys from here down to SB_kSecMatchIssuers narrow a search by an explicit item
        /// list, trusted items only, a validity date, a subject substring or an issuer list.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecMatchItemList()
        {
            if (_SB_kSecMatchItemList == IntPtr.Zero)
            _SB_kSecMatchItemList = dlsym(libSecHandle(), "kSecMatchItemList")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchItemList);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecMatchTrustedOnly()
        {
            if (_SB_kSecMatchTrustedOnly == IntPtr.Zero)
            _SB_kSecMatchTrustedOnly = dlsym(libSecHandle(), "kSecMatchTrustedOnly")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchTrustedOnly);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecMatchValidOnDate()
        {
            if (_SB_kSecMatchValidOnDate == IntPtr.Zero)
            _SB_kSecMatchValidOnDate = dlsym(libSecHandle(), "kSecMatchValidOnDate")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchValidOnDate);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecMatchSubjectContains()
        {
            if (_SB_kSecMatchSubjectContains == IntPtr.Zero)
            _SB_kSecMatchSubjectContains = dlsym(libSecHandle(), "kSecMatchSubjectContains")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchSubjectContains);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecMatchIssuers()
        {
            if (_SB_kSecMatchIssuers == IntPtr.Zero)
            _SB_kSecMatchIssuers = dlsym(libSecHandle(), "kSecMatchIssuers")
            ;
            return Marshal.ReadIntPtr(_SB_kSecMatchIssuers);    
        }
        
        /// <summary>
        /// The kSecReturn keys take CFBoolean values and decide the shape of the
        /// SB_SecItemCopyMatching result: an object reference, raw CFData, an attribute dictionary
        /// or a persistent reference.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecReturnRef()
        {
            if (_SB_kSecReturnRef == IntPtr.Zero)
            _SB_kSecReturnRef = dlsym(libSecHandle(), "kSecReturnRef")
            ;
            return Marshal.ReadIntPtr(_SB_kSecReturnRef);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecReturnData()
        {
            if (_SB_kSecReturnData == IntPtr.Zero)
            _SB_kSecReturnData = dlsym(libSecHandle(), "kSecReturnData")
            ;
            return Marshal.ReadIntPtr(_SB_kSecReturnData);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecReturnAttributes()
        {
            if (_SB_kSecReturnAttributes == IntPtr.Zero)
            _SB_kSecReturnAttributes = dlsym(libSecHandle(), "kSecReturnAttributes")
            ;
            return Marshal.ReadIntPtr(_SB_kSecReturnAttributes);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecReturnPersistentRef()
        {
            if (_SB_kSecReturnPersistentRef == IntPtr.Zero)
            _SB_kSecReturnPersistentRef = dlsym(libSecHandle(), "kSecReturnPersistentRef")
            ;
            return Marshal.ReadIntPtr(_SB_kSecReturnPersistentRef);    
        }
        
        /// <summary>
        /// The value is a CFArray of items for the operation to work on.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecUseItemList()
        {
            if (_SB_kSecUseItemList == IntPtr.Zero)
            _SB_kSecUseItemList = dlsym(libSecHandle(), "kSecUseItemList")
            ;
            return Marshal.ReadIntPtr(_SB_kSecUseItemList);    
        }
        
        /// <summary>
        /// The kSecValue keys carry the item itself in an add or an import, as data bytes, an
        /// object reference or a persistent reference.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecValueData()
        {
            if (_SB_kSecValueData == IntPtr.Zero)
            _SB_kSecValueData = dlsym(libSecHandle(), "kSecValueData")
            ;
            return Marshal.ReadIntPtr(_SB_kSecValueData);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecValueRef()
        {
            if (_SB_kSecValueRef == IntPtr.Zero)
            _SB_kSecValueRef = dlsym(libSecHandle(), "kSecValueRef")
            ;
            return Marshal.ReadIntPtr(_SB_kSecValueRef);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecValuePersistentRef()
        {
            if (_SB_kSecValuePersistentRef == IntPtr.Zero)
            _SB_kSecValuePersistentRef = dlsym(libSecHandle(), "kSecValuePersistentRef")
            ;
            return Marshal.ReadIntPtr(_SB_kSecValuePersistentRef);    
        }
        
        /// <summary>
        /// kSecAttrKeyClass takes one of the three accessors that follow, marking a key as public,
        /// private or symmetric.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrKeyClass()
        {
            if (_SB_kSecAttrKeyClass == IntPtr.Zero)
            _SB_kSecAttrKeyClass = dlsym(libSecHandle(), "kSecAttrKeyClass")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyClass);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyClassPublic()
        {
            if (_SB_kSecAttrKeyClassPublic == IntPtr.Zero)
            _SB_kSecAttrKeyClassPublic = dlsym(libSecHandle(), "kSecAttrKeyClassPublic")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyClassPublic);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyClassPrivate()
        {
            if (_SB_kSecAttrKeyClassPrivate == IntPtr.Zero)
            _SB_kSecAttrKeyClassPrivate = dlsym(libSecHandle(), "kSecAttrKeyClassPrivate")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyClassPrivate);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyClassSymmetric()
        {
            if (_SB_kSecAttrKeyClassSymmetric == IntPtr.Zero)
            _SB_kSecAttrKeyClassSymmetric = dlsym(libSecHandle(), "kSecAttrKeyClassSymmetric")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyClassSymmetric);    
        }
        
        /// <summary>
        /// kSecAttrKeyType takes one of the algorithm accessors, SB_kSecAttrKeyTypeRSA(),
        /// SB_kSecAttrKeyTypeEC() and the others listed further down.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrKeyType()
        {
            if (_SB_kSecAttrKeyType == IntPtr.Zero)
            _SB_kSecAttrKeyType = dlsym(libSecHandle(), "kSecAttrKeyType")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyType);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeRSA()
        {
            if (_SB_kSecAttrKeyTypeRSA == IntPtr.Zero)
            _SB_kSecAttrKeyTypeRSA = dlsym(libSecHandle(), "kSecAttrKeyTypeRSA")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeRSA);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeEC()
        {
            if (_SB_kSecAttrKeyTypeEC == IntPtr.Zero)
            _SB_kSecAttrKeyTypeEC = dlsym(libSecHandle(), "kSecAttrKeyTypeEC")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeEC);    
        }
        
        /// <summary>
        /// The kSecAttrCan keys are usage flags with CFBoolean values that state which operations a
        /// key allows.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrCanEncrypt()
        {
            if (_SB_kSecAttrCanEncrypt == IntPtr.Zero)
            _SB_kSecAttrCanEncrypt = dlsym(libSecHandle(), "kSecAttrCanEncrypt")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCanEncrypt);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrCanDecrypt()
        {
            if (_SB_kSecAttrCanDecrypt == IntPtr.Zero)
            _SB_kSecAttrCanDecrypt = dlsym(libSecHandle(), "kSecAttrCanDecrypt")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCanDecrypt);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrCanDerive()
        {
            if (_SB_kSecAttrCanDerive == IntPtr.Zero)
            _SB_kSecAttrCanDerive = dlsym(libSecHandle(), "kSecAttrCanDerive")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCanDerive);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrCanSign()
        {
            if (_SB_kSecAttrCanSign == IntPtr.Zero)
            _SB_kSecAttrCanSign = dlsym(libSecHandle(), "kSecAttrCanSign")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCanSign);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrCanVerify()
        {
            if (_SB_kSecAttrCanVerify == IntPtr.Zero)
            _SB_kSecAttrCanVerify = dlsym(libSecHandle(), "kSecAttrCanVerify")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCanVerify);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrCanWrap()
        {
            if (_SB_kSecAttrCanWrap == IntPtr.Zero)
            _SB_kSecAttrCanWrap = dlsym(libSecHandle(), "kSecAttrCanWrap")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCanWrap);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrCanUnwrap()
        {
            if (_SB_kSecAttrCanUnwrap == IntPtr.Zero)
            _SB_kSecAttrCanUnwrap = dlsym(libSecHandle(), "kSecAttrCanUnwrap")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCanUnwrap);    
        }
        
        /// <summary>
        /// Takes a CFBoolean that says whether a created key or item is stored in a keychain.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrIsPermanent()
        {
            if (_SB_kSecAttrIsPermanent == IntPtr.Zero)
            _SB_kSecAttrIsPermanent = dlsym(libSecHandle(), "kSecAttrIsPermanent")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrIsPermanent);    
        }
        
        /// <summary>
        /// The attributes from here through SB_kSecAttrPublicKeyHash() hold the identifying values
        /// of a certificate, such as its type, encoding, label, subject, issuer and serial number,
        /// and can serve as search keys.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrCertificateType()
        {
            if (_SB_kSecAttrCertificateType == IntPtr.Zero)
            _SB_kSecAttrCertificateType = dlsym(libSecHandle(), "kSecAttrCertificateType")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCertificateType);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrCertificateEncoding()
        {
            if (_SB_kSecAttrCertificateEncoding == IntPtr.Zero)
            _SB_kSecAttrCertificateEncoding = dlsym(libSecHandle(), "kSecAttrCertificateEncoding")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrCertificateEncoding);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrLabel()
        {
            if (_SB_kSecAttrLabel == IntPtr.Zero)
            _SB_kSecAttrLabel = dlsym(libSecHandle(), "kSecAttrLabel")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrLabel);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrSubject()
        {
            if (_SB_kSecAttrSubject == IntPtr.Zero)
            _SB_kSecAttrSubject = dlsym(libSecHandle(), "kSecAttrSubject")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrSubject);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrIssuer()
        {
            if (_SB_kSecAttrIssuer == IntPtr.Zero)
            _SB_kSecAttrIssuer = dlsym(libSecHandle(), "kSecAttrIssuer")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrIssuer);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrSerialNumber()
        {
            if (_SB_kSecAttrSerialNumber == IntPtr.Zero)
            _SB_kSecAttrSerialNumber = dlsym(libSecHandle(), "kSecAttrSerialNumber")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrSerialNumber);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrSubjectKeyID()
        {
            if (_SB_kSecAttrSubjectKeyID == IntPtr.Zero)
            _SB_kSecAttrSubjectKeyID = dlsym(libSecHandle(), "kSecAttrSubjectKeyID")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrSubjectKeyID);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrPublicKeyHash()
        {
            if (_SB_kSecAttrPublicKeyHash == IntPtr.Zero)
            _SB_kSecAttrPublicKeyHash = dlsym(libSecHandle(), "kSecAttrPublicKeyHash")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrPublicKeyHash);    
        }
        
        /// <summary>
        /// The application label and application tag attributes are used to mark a key and to find
        /// it again.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrApplicationLabel()
        {
            if (_SB_kSecAttrApplicationLabel == IntPtr.Zero)
            _SB_kSecAttrApplicationLabel = dlsym(libSecHandle(), "kSecAttrApplicationLabel")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrApplicationLabel);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrApplicationTag()
        {
            if (_SB_kSecAttrApplicationTag == IntPtr.Zero)
            _SB_kSecAttrApplicationTag = dlsym(libSecHandle(), "kSecAttrApplicationTag")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrApplicationTag);    
        }
        
        /// <summary>
        /// The size attributes take CFNumber values given in bits.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrKeySizeInBits()
        {
            if (_SB_kSecAttrKeySizeInBits == IntPtr.Zero)
            _SB_kSecAttrKeySizeInBits = dlsym(libSecHandle(), "kSecAttrKeySizeInBits")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeySizeInBits);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrEffectiveKeySize()
        {
            if (_SB_kSecAttrEffectiveKeySize == IntPtr.Zero)
            _SB_kSecAttrEffectiveKeySize = dlsym(libSecHandle(), "kSecAttrEffectiveKeySize")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrEffectiveKeySize);    
        }
        
        /// <summary>
        /// The kSecPropertyType values appear in the property dictionaries returned by
        /// SB_SecTrustCopyProperties.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecPropertyTypeTitle()
        {
            if (_SB_kSecPropertyTypeTitle == IntPtr.Zero)
            _SB_kSecPropertyTypeTitle = dlsym(libSecHandle(), "kSecPropertyTypeTitle")
            ;
            return Marshal.ReadIntPtr(_SB_kSecPropertyTypeTitle);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecPropertyTypeError()
        {
            if (_SB_kSecPropertyTypeError == IntPtr.Zero)
            _SB_kSecPropertyTypeError = dlsym(libSecHandle(), "kSecPropertyTypeError")
            ;
            return Marshal.ReadIntPtr(_SB_kSecPropertyTypeError);    
        }
        
        /// <summary>
        /// The kSecTrust keys from here on read the dictionary from SB_SecTrustCopyResult:
        /// evaluation date, extended-validation data, organization name, result value and
        /// revocation details.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecTrustEvaluationDate()
        {
            if (_SB_kSecTrustEvaluationDate == IntPtr.Zero)
            _SB_kSecTrustEvaluationDate = dlsym(libSecHandle(), "kSecTrustEvaluationDate")
            ;
            return Marshal.ReadIntPtr(_SB_kSecTrustEvaluationDate);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecTrustExtendedValidation()
        {
            if (_SB_kSecTrustExtendedValidation == IntPtr.Zero)
            _SB_kSecTrustExtendedValidation = dlsym(libSecHandle(), "kSecTrustExtendedValidation")
            ;
            return Marshal.ReadIntPtr(_SB_kSecTrustExtendedValidation);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecTrustOrganizationName()
        {
            if (_SB_kSecTrustOrganizationName == IntPtr.Zero)
            _SB_kSecTrustOrganizationName = dlsym(libSecHandle(), "kSecTrustOrganizationName")
            ;
            return Marshal.ReadIntPtr(_SB_kSecTrustOrganizationName);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecTrustResultValue()
        {
            if (_SB_kSecTrustResultValue == IntPtr.Zero)
            _SB_kSecTrustResultValue = dlsym(libSecHandle(), "kSecTrustResultValue")
            ;
            return Marshal.ReadIntPtr(_SB_kSecTrustResultValue);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecTrustRevocationChecked()
        {
            if (_SB_kSecTrustRevocationChecked == IntPtr.Zero)
            _SB_kSecTrustRevocationChecked = dlsym(libSecHandle(), "kSecTrustRevocationChecked")
            ;
            return Marshal.ReadIntPtr(_SB_kSecTrustRevocationChecked);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecTrustRevocationValidUntilDate()
        {
            if (_SB_kSecTrustRevocationValidUntilDate == IntPtr.Zero)
            _SB_kSecTrustRevocationValidUntilDate = dlsym(libSecHandle(), "kSecTrustRevocationValidUntilDate")
            ;
            return Marshal.ReadIntPtr(_SB_kSecTrustRevocationValidUntilDate);    
        }
        
        /// <summary>
        /// A key of the options dictionary for SB_SecPKCS12Import and SB_SecItemImport; it carries
        /// the password as a CFString, for example one from StringToCFString.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecImportExportPassphrase()
        {
            if (_SB_kSecImportExportPassphrase == IntPtr.Zero)
            _SB_kSecImportExportPassphrase = dlsym(libSecHandle(), "kSecImportExportPassphrase")
            ;
            return Marshal.ReadIntPtr(_SB_kSecImportExportPassphrase);    
        }
        
        /// <summary>
        /// The kSecImportItem keys read each dictionary in the array that SB_SecPKCS12Import
        /// returns.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecImportItemLabel()
        {
            if (_SB_kSecImportItemLabel == IntPtr.Zero)
            _SB_kSecImportItemLabel = dlsym(libSecHandle(), "kSecImportItemLabel")
            ;
            return Marshal.ReadIntPtr(_SB_kSecImportItemLabel);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecImportItemKeyID()
        {
            if (_SB_kSecImportItemKeyID == IntPtr.Zero)
            _SB_kSecImportItemKeyID = dlsym(libSecHandle(), "kSecImportItemKeyID")
            ;
            return Marshal.ReadIntPtr(_SB_kSecImportItemKeyID);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecImportItemTrust()
        {
            if (_SB_kSecImportItemTrust == IntPtr.Zero)
            _SB_kSecImportItemTrust = dlsym(libSecHandle(), "kSecImportItemTrust")
            ;
            return Marshal.ReadIntPtr(_SB_kSecImportItemTrust);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecImportItemCertChain()
        {
            if (_SB_kSecImportItemCertChain == IntPtr.Zero)
            _SB_kSecImportItemCertChain = dlsym(libSecHandle(), "kSecImportItemCertChain")
            ;
            return Marshal.ReadIntPtr(_SB_kSecImportItemCertChain);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecImportItemIdentity()
        {
            if (_SB_kSecImportItemIdentity == IntPtr.Zero)
            _SB_kSecImportItemIdentity = dlsym(libSecHandle(), "kSecImportItemIdentity")
            ;
            return Marshal.ReadIntPtr(_SB_kSecImportItemIdentity);    
        }
        
        /// <summary>
        /// These import and export option keys pick the destination keychain and the access object
        /// for imported items.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecImportExportKeychain()
        {
            if (_SB_kSecImportExportKeychain == IntPtr.Zero)
            _SB_kSecImportExportKeychain = dlsym(libSecHandle(), "kSecImportExportKeychain")
            ;
            return Marshal.ReadIntPtr(_SB_kSecImportExportKeychain);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecImportExportAccess()
        {
            if (_SB_kSecImportExportAccess == IntPtr.Zero)
            _SB_kSecImportExportAccess = dlsym(libSecHandle(), "kSecImportExportAccess")
            ;
            return Marshal.ReadIntPtr(_SB_kSecImportExportAccess);    
        }
        
        /// <summary>
        /// Names the keychain that an item operation targets.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecUseKeychain()
        {
            if (_SB_kSecUseKeychain == IntPtr.Zero)
            _SB_kSecUseKeychain = dlsym(libSecHandle(), "kSecUseKeychain")
            ;
            return Marshal.ReadIntPtr(_SB_kSecUseKeychain);    
        }
        
        /// <summary>
        /// More values for SB_kSecAttrKeyType(), covering DSA, the symmetric ciphers and ECDSA.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeDSA()
        {
            if (_SB_kSecAttrKeyTypeDSA == IntPtr.Zero)
            _SB_kSecAttrKeyTypeDSA = dlsym(libSecHandle(), "kSecAttrKeyTypeDSA")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeDSA);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeAES()
        {
            if (_SB_kSecAttrKeyTypeAES == IntPtr.Zero)
            _SB_kSecAttrKeyTypeAES = dlsym(libSecHandle(), "kSecAttrKeyTypeAES")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeAES);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeDES()
        {
            if (_SB_kSecAttrKeyTypeDES == IntPtr.Zero)
            _SB_kSecAttrKeyTypeDES = dlsym(libSecHandle(), "kSecAttrKeyTypeDES")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeDES);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyType3DES()
        {
            if (_SB_kSecAttrKeyType3DES == IntPtr.Zero)
            _SB_kSecAttrKeyType3DES = dlsym(libSecHandle(), "kSecAttrKeyType3DES")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyType3DES);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeRC4()
        {
            if (_SB_kSecAttrKeyTypeRC4 == IntPtr.Zero)
            _SB_kSecAttrKeyTypeRC4 = dlsym(libSecHandle(), "kSecAttrKeyTypeRC4")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeRC4);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeRC2()
        {
            if (_SB_kSecAttrKeyTypeRC2 == IntPtr.Zero)
            _SB_kSecAttrKeyTypeRC2 = dlsym(libSecHandle(), "kSecAttrKeyTypeRC2")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeRC2);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeCAST()
        {
            if (_SB_kSecAttrKeyTypeCAST == IntPtr.Zero)
            _SB_kSecAttrKeyTypeCAST = dlsym(libSecHandle(), "kSecAttrKeyTypeCAST")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeCAST);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrKeyTypeECDSA()
        {
            if (_SB_kSecAttrKeyTypeECDSA == IntPtr.Zero)
            _SB_kSecAttrKeyTypeECDSA = dlsym(libSecHandle(), "kSecAttrKeyTypeECDSA")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrKeyTypeECDSA);    
        }
        
        /// <summary>
        /// Key protection flags with CFBoolean values: whether key material is sensitive and
        /// whether it can be exported.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrIsSensitive()
        {
            if (_SB_kSecAttrIsSensitive == IntPtr.Zero)
            _SB_kSecAttrIsSensitive = dlsym(libSecHandle(), "kSecAttrIsSensitive")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrIsSensitive);    
        }
        
        public static /* dllvar */ IntPtr SB_kSecAttrIsExtractable()
        {
            if (_SB_kSecAttrIsExtractable == IntPtr.Zero)
            _SB_kSecAttrIsExtractable = dlsym(libSecHandle(), "kSecAttrIsExtractable")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrIsExtractable);    
        }
        
        /// <summary>
        /// Takes an access object, such as one made by SB_SecAccessCreate.
        /// </summary>
        public static /* dllvar */ IntPtr SB_kSecAttrAccess()
        {
            if (_SB_kSecAttrAccess == IntPtr.Zero)
            _SB_kSecAttrAccess = dlsym(libSecHandle(), "kSecAttrAccess")
            ;
            return Marshal.ReadIntPtr(_SB_kSecAttrAccess);    
        }
        
        /// <summary> Converts delimited string into CFString object </summary>
        public static IntPtr SB_CFSTR(string str)
        {
            // The bytes end with a zero, which __CFStringMakeConstantString needs to find the end
            // of the text; for "key" that is 4 bytes, k, e, y and 0.
            byte[] str2 = ConvertToSecString(str);
            byte[] tmpStr2 = null;
            tmpStr2 = str2;
            IntPtr buffer = IntPtr.Zero;
            // ConvertToSecString returns at least one byte in both of its branches, so the size
            // here is never zero; for empty input it is the single terminator.
            int bufferSize = (tmpStr2 != null ? ((System.Array) tmpStr2).Length : 0);
            // The text is copied into unmanaged memory because the native call takes a raw pointer
            // and a managed array can move.
            buffer = Marshal.AllocHGlobal(bufferSize);
            Marshal.Copy(str2, 0, buffer, bufferSize);
            IntPtr tmpRes = SB___CFStringMakeConstantString(buffer);
            // Only the returned pointer leaves this method; the temporary buffer is freed here.
            Marshal.FreeHGlobal(buffer);
            return tmpRes;
        }

        /// <summary>Releases a CoreFoundation object</summary>
        public static void FreeCF(IntPtr cfObj)
        {
            // A zero reference is skipped because CFRelease must not receive NULL. The caller's
            // variable keeps its value, so it should not be released a second time.
            if (cfObj != IntPtr.Zero)
                SB_CFRelease(cfObj);
        }

        /// <summary>Releases a CoreFoundation object and clears the reference</summary>
        public static void FreeAndNilCF(ref IntPtr cfObj)
        {
            if (cfObj != IntPtr.Zero)
                SB_CFRelease(cfObj);
            // Clearing the variable makes a repeated FreeAndNilCF on it do nothing, which guards
            // against releasing the same object twice.
            cfObj = IntPtr.Zero;
        }

        /// <summary>Converts CFStringRef into System.String</summary>
        public static string CFStringToString(IntPtr cfstr)
        {
            SB_CFRange rangeStruct = new SB_CFRange();
            int len;
            string Result = "";

            // The length counts UTF-16 code units; for "abc" it is 3, and the buffer below takes 6
            // bytes.
            len = SB_CFStringGetLength(cfstr);
            // An empty string returns without allocating. cfstr is never released here, so
            // ownership stays with the caller.
            if (len == 0)
                return Result;
            // The range covers the whole string, from location 0 through len code units.
            rangeStruct.location = 0;
            rangeStruct.length = len;
            // Two bytes per code unit, matching the UniChar output of SB_CFStringGetCharacters.
            IntPtr ws = Marshal.AllocHGlobal(len * 2);
            SB_CFStringGetCharacters(cfstr, rangeStruct, ws);
            // PtrToStringUni reads exactly len characters, so the buffer needs no terminator.
            Result = Marshal.PtrToStringUni(ws, len);
            Marshal.FreeHGlobal(ws);
            return Result;

        }

        /// <summary>Converts System.String into CFStringRef</summary>
        public static IntPtr StringToCFString(string str)
        {
            IntPtr tmpRes = IntPtr.Zero;

            int length = 0;

            // For non-empty input this branch creates a new CFString, which the caller owns and
            // releases with FreeCF; empty input goes through SB_CFSTR instead.
            if (!SBStrUtils.__Global.StringIsEmpty(str))
            {
                length = str.Length;
                // StringToHGlobalUni writes UTF-16 plus a terminator. Passing length, the managed
                // Length, leaves the terminator out, so "hi" yields a two-character CFString.
                IntPtr ws = Marshal.StringToHGlobalUni(str);
                tmpRes = SB_CFStringCreateWithCharacters(SB_kCFAllocatorDefault(), ws, length);
                // The temporary UTF-16 buffer is freed as soon as the CFString has been created
                // from it.
                Marshal.FreeHGlobal(ws);
            }
            else
                tmpRes = SB_CFSTR(str);

            return tmpRes;

        }

        /// <summary>Returns the string value for OSStatus value</summary>
        public static string GetOSStatusString(int status)
        {
            IntPtr str;

            // maps non-CF error codes here
            switch (status)
            {
                // Codes are matched exactly. A code missing from this first switch, which has no
                // default, falls through to the second one.
                case -26270:
                    return "The certificate chain was not trusted due to a policy not accepting it";
                case -26276:
                    return "An internal error occured in the Security framework";
                case -26265:
                    return "This certificate could not be decoded";
                case -26271:
                    return "The operation you requested is not supported by this key";
                case -26273:
                    return "The padding you requested is not supported";
                case -26274:
                    return "The provided key material was not valid";
                case -26268:
                    return "An unsupported algorithm was encountered";
            }

            // This group covers the dictionary and query errors reported by item functions such as
            // SB_SecItemCopyMatching and SB_SecItemAdd, plus three message codes. Its default
            // hands any other value to the Security framework.
            switch (status)
            {
                case -34000:
                    return "A string key in dictionary is not one of the supported keys";

                case -34001:
                    return "A key in a dictionary is neither a CFStringRef nor a CFNumberRef";

                case -34002:
                    return "A value in a dictionary is an invalid (or unsupported) CF type";

                case -34003:
                    return "No kSecItemClass key was specified in a dictionary";

                case -34004:
                    return "The caller passed one or more kSecMatch keys to a function which does not support matches";

                case -34005:
                    return "The caller passed in a kSecUseItemList key to a function which does not support it";

                case -34006:
                    return "The caller passed in a kSecUseKeychain key to a function which does not support it";

                case -34007:
                    return "The caller passed in a kSecUseKeychainList key to a function which does not support it";

                case -34008:
                    return "The caller passed in a kSecReturnData key to a function which does not support it";

                case -34009:
                    return "The caller passed in a kSecReturnAttributes key to a function which does not support it";

                case -34010:
                    return "The caller passed in a kSecReturnRef or kSecReturnPersistentRef key to a function which does not support it";

                case -34012:
                    return "The caller passed in a kSecValueRef key to a function which does not support it";

                case -34013:
                    return "The caller passed in a kSecValuePersistentRef key to a function which does not support it";

                case -34014:
                    return "The caller passed asked for something to be returned but did not pass in a result pointer";

                case -34015:
                    return "The caller passed in a kSecMatchLimit key to a call which does not support limits";

                case -34016:
                    return "The caller passed in a query which contained too many keys";

                case -34017:
                    return "This operation is incomplete, until the callback is invoked (not an error)";

                case -34018:
                    return "Internal error when a required entitlement is not present";

                case -34019:
                    return
                        "Error returned if keychain database needs a schema migration but the device is locked, clients should wait for a device unlock notification and retry the command";

                case -25327:
                    return "Signature invalid on MP message";

                case -25328:
                    return "Message is too old to use";

                case -25329:
                    return "Key ID is too new to use! Message from the future?";
                default:
                    str = IntPtr.Zero ;

                    // For a code neither switch lists, such as a keychain error from
                    // SB_SecKeychainUnlock, the framework supplies the message as a new CFString.
                    str = SB_SecCopyErrorMessageString(status, IntPtr.Zero);
                    string Result = CFStringToString(str);

                    // Released after conversion because the message string is a Copy-rule result
                    // owned by this method; the variable is zeroed as well.
                    FreeAndNilCF(ref str);

                    return Result;
            }
        }

        /// <summary>Returns the string description for CFErrorRef object</summary>
        public static string GetCFErrorDescriptionString(IntPtr err)
        {
            // The copied description is converted with CFStringToString; err is not released here,
            // so the caller still owns it.
            IntPtr str = SB_CFErrorCopyDescription(err);

            return CFStringToString(str);
        }

        /// <summary>Converts a delimited string into a string value that could be use with Security functions</summary>
        public static byte[] ConvertToSecString(string str)
        {
            long len;
            byte[] Result = null;
            // Non-empty input becomes its UTF-8 bytes plus one trailing zero, so a native C string
            // reader stops at the right place. For "ab" the result is the three bytes 61 62 00 in
            // hex.
            if (!SBStrUtils.__Global.StringIsEmpty(str))
            {
                Result = SBStrUtils.__Global.StrToUTF8(str);
                len = Result != null ? ((System.Array) Result).Length : 0;
                // len is a long, so it is cast back to int for the resize; the checked context
                // throws OverflowException rather than wrapping if len + 1 does not fit.
                SBUtils.__Global.SetLength(ref Result, checked((int) len + 1));
                // The new last slot, at index len, is set to zero explicitly.
                Result[len] = 0;
            }
            else
            {
                // Empty input still yields a one-byte array holding only the terminator, so
                // callers get a C string and never a null array.
                SBUtils.__Global.SetLength(ref Result, 1);

                Result[0] = 0;
            }
            return Result;
        }

        /// <summary>Loads and get security shared library </summary>
        public static IntPtr libSecHandle()
        {
            // The handle is opened on first use and kept in the public static field. If dlopen
            // returns zero the field stays zero, and the next call tries again.
            if (_libSecHandle == IntPtr.Zero) {
                // Mode 1 is passed to dlopen. The path is the same one the Security DllImports
                // use, so both reach the same framework binary.
                _libSecHandle = dlopen("/System/Library/Frameworks/Security.framework/Security", (1)) ;
            }

            return _libSecHandle;
        }

        /// <summary>Loads and get core foundation shared library </summary>
        public static IntPtr libCFHandle()
        {
            // The same lazy pattern as libSecHandle(), for CoreFoundation; the accessors for CF
            // constants and callback structures depend on it.
            if (_libCFHandle == IntPtr.Zero) {
                _libCFHandle = dlopen("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", (1)) ;
            }

            return _libCFHandle;
        }
        /// <summary>
        /// Each private field caches the address dlsym returned for the symbol its accessor names,
        /// and zero means not resolved yet. Only the address is cached; the object accessors read
        /// the value behind it again on every call.
        /// </summary>
        private static IntPtr _SB_kCFNull = IntPtr.Zero;
        private static IntPtr _SB_kSecClass = IntPtr.Zero;
        private static IntPtr _SB_kSecClassCertificate = IntPtr.Zero;
        private static IntPtr _SB_kSecClassKey = IntPtr.Zero;
        private static IntPtr _SB_kSecClassIdentity = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchSearchList = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchLimit = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchLimitAll = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchLimitOne = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchItemList = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchTrustedOnly = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchValidOnDate = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchSubjectContains = IntPtr.Zero;
        private static IntPtr _SB_kSecMatchIssuers = IntPtr.Zero;
        private static IntPtr _SB_kSecReturnRef = IntPtr.Zero;
        private static IntPtr _SB_kSecReturnData = IntPtr.Zero;
        private static IntPtr _SB_kSecReturnAttributes = IntPtr.Zero;
        private static IntPtr _SB_kSecReturnPersistentRef = IntPtr.Zero;
        private static IntPtr _SB_kSecUseItemList = IntPtr.Zero;
        private static IntPtr _SB_kSecValueData = IntPtr.Zero;
        private static IntPtr _SB_kSecValueRef = IntPtr.Zero;
        private static IntPtr _SB_kSecValuePersistentRef = IntPtr.Zero;
        /// <summary>
        /// These three cache the addresses of callback structures, which their accessors return as
        /// they are instead of dereferencing them.
        /// </summary>
        private static IntPtr _SB_kCFTypeDictionaryKeyCallBacks = IntPtr.Zero;
        private static IntPtr _SB_kCFTypeDictionaryValueCallBacks = IntPtr.Zero;
        private static IntPtr _SB_kCFTypeArrayCallBacks = IntPtr.Zero;
        private static IntPtr _SB_kCFAllocatorDefault = IntPtr.Zero;
        private static IntPtr _SB_kCFBooleanTrue = IntPtr.Zero;
        private static IntPtr _SB_kCFBooleanFalse = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyClass = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyClassPublic = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyClassPrivate = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyClassSymmetric = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyType = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeRSA = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeEC = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCanEncrypt = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCanDecrypt = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCanDerive = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCanSign = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCanVerify = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCanWrap = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCanUnwrap = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrIsPermanent = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCertificateType = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrCertificateEncoding = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrLabel = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrSubject = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrIssuer = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrSerialNumber = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrSubjectKeyID = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrPublicKeyHash = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrApplicationLabel = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrApplicationTag = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeySizeInBits = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrEffectiveKeySize = IntPtr.Zero;
        private static IntPtr _SB_kSecPropertyTypeTitle = IntPtr.Zero;
        private static IntPtr _SB_kSecPropertyTypeError = IntPtr.Zero;
        private static IntPtr _SB_kSecTrustEvaluationDate = IntPtr.Zero;
        private static IntPtr _SB_kSecTrustExtendedValidation = IntPtr.Zero;
        private static IntPtr _SB_kSecTrustOrganizationName = IntPtr.Zero;
        private static IntPtr _SB_kSecTrustResultValue = IntPtr.Zero;
        private static IntPtr _SB_kSecTrustRevocationChecked = IntPtr.Zero;
        private static IntPtr _SB_kSecTrustRevocationValidUntilDate = IntPtr.Zero;
        private static IntPtr _SB_kSecImportExportPassphrase = IntPtr.Zero;
        private static IntPtr _SB_kSecImportItemLabel = IntPtr.Zero;
        private static IntPtr _SB_kSecImportItemKeyID = IntPtr.Zero;
        private static IntPtr _SB_kSecImportItemTrust = IntPtr.Zero;
        private static IntPtr _SB_kSecImportItemCertChain = IntPtr.Zero;
        private static IntPtr _SB_kSecImportItemIdentity = IntPtr.Zero;
        private static IntPtr _SB_kSecImportExportKeychain = IntPtr.Zero;
        private static IntPtr _SB_kSecImportExportAccess = IntPtr.Zero;
        private static IntPtr _SB_kSecUseKeychain = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeDSA = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeAES = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeDES = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyType3DES = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeRC4 = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeRC2 = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeCAST = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrKeyTypeECDSA = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrIsSensitive = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrIsExtractable = IntPtr.Zero;
        private static IntPtr _SB_kSecAttrAccess = IntPtr.Zero;

    /// <summary>
    /// Public handle caches filled by libSecHandle() and libCFHandle(); each stays zero until
    /// dlopen succeeds.
    /// </summary>
    public static IntPtr _libSecHandle = IntPtr.Zero;

    public static IntPtr _libCFHandle = IntPtr.Zero;

    /// <summary>
    /// A public static pointer that starts as IntPtr.Zero; no method in this class assigns it.
    /// </summary>
    public static IntPtr SB_kAuthorizationEmptyEnvironment = IntPtr.Zero;
    }
}
